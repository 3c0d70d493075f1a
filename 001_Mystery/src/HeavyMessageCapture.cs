/*
 * Records every named float message raised by a HeavyInterface, keeping each receiver's last value
 * and all its values in arrival order. It subscribes in Start. historyIndex maps a receiver name
 * to its entry's position in history, so repeat messages update the existing entry instead of
 * adding a new one.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class HeavyMessageCapture : MonoBehaviour
{
    public HeavyInterface hvy;
    public bool listening = true;
    public bool filterNumerical = true;
    public List<HeavyMessageHistory> history = new List<HeavyMessageHistory>();
    private Dictionary<string, int> historyIndex = new Dictionary<string, int>();

    private void Start()
    {
        hvy.OnMessageReceived += OnHeavyMessage;
    }

    private void Update()
    {

    }

    private void OnHeavyMessage(string name, float value)
    {
        if(!listening)
            return;

        // Names beginning with a digit are skipped while filterNumerical is on.
        if( Regex.IsMatch( name, @"^\d" ) && filterNumerical ) // ignore sfx
            return;

        int hindex = -1;

        if(historyIndex.ContainsKey(name))
        {
            hindex = historyIndex[ name ];
            HeavyMessageHistory thisHistory = history[hindex];
            thisHistory.lastValue = value;
            thisHistory.history.Add( value );
            history[hindex] = thisHistory;
        }else
        {
            HeavyMessageHistory h = new HeavyMessageHistory();
            h.name = name;
            h.lastValue = value;
            h.history = new List<float>();
            h.history.Add(value);
            history.Add( h );
            // The new entry is the last one in history. The stored indices stay valid only as long
            // as history is appended to and never reordered or shortened.
            historyIndex.Add( name, (history.Count - 1) );
        }

    }

}
