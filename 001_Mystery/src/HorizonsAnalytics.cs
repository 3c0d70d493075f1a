using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;
using System;

public class HorizonsAnalytics : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
    }

    /// <summary>
    /// Exceptions are only logged, so a failed send never reaches the caller.
    /// </summary>
    public static void CustomEvent(string eventName, IDictionary<string, object> eventData)
    {
        //this is where we're sending the data to Unity. if there is a failure, it'll tell me some stuff
        try {
            Analytics.CustomEvent(eventName, eventData);
        }
        catch (Exception ex) { Debug.LogError(ex.Message); }
    }

    public static void Ev(string eventName, string paramValue)
    {
        //helper function for when the event only has a single param that I want to set quickly and easily
            Dictionary<string, object> eventData = new Dictionary<string, object>();
        // The single value is always sent under the key "param".
        eventData.Add("param", paramValue);
        CustomEvent(eventName, eventData);
    }
}
