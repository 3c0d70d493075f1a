// Stand-in for the Unity engine: Debug, Application and PlayerPrefs. The log goes to standard
// output and to Application.logMessageReceived; PlayerPrefs live in memory.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug {
        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context object is dropped; Unity uses it to point at that object in the Editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);

        static void Write(LogType type, object message) => Application.Log(message == null ? "Null" : message.ToString(), Environment.StackTrace, type);
    }

    public static class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static bool runInBackground { get; set; }
        public static bool isEditor => false;
        public static bool isPlaying => true;

        internal static void Log(string condition, string stackTrace, LogType type) {
            Console.WriteLine(type == LogType.Log ? condition : $"{type}: {condition}");
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void Clear() {
            logMessageReceived = null;
            runInBackground = false;
        }
    }

    public static class PlayerPrefs {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static void DeleteAll() => values.Clear();
        /// <summary>
        /// Save does nothing and every value is lost when the process ends, whereas Unity writes
        /// PlayerPrefs to storage that persists between runs.
        /// </summary>
        public static void Save() { }
    }
}
