// Stand-in for Google Firebase Analytics (Firebase.Analytics): each event is written with Debug.Log.
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string Name;
        internal readonly object Value;
        public Parameter(string parameterName, long parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
        public override string ToString() { return Name + "=" + Value; }
    }

    public static class FirebaseAnalytics
    {
        public const string ParameterLevel = "level";
        public const string EventLevelEnd = "level_end";

        /// <summary>
        /// Only writes to the Unity log; no event is sent.
        /// </summary>
        public static void LogEvent(string name)
        {
            Debug.Log("[FIREBASE] " + name);
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Debug.Log("[FIREBASE] " + name + " (" + string.Join(", ", (parameters ?? new Parameter[0]).Select(p => p.ToString())) + ")");
        }
    }
}
