// Stand-in for the Unity Analytics service: a custom event is logged through Debug.Log and
// sent nowhere.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics {

    public enum AnalyticsResult { Ok }

    public static class Analytics {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
            string data = eventData == null ? "" : string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
            Debug.Log($"Analytics event {customEventName} {{{data}}}");
            return AnalyticsResult.Ok;
        }
    }
}
