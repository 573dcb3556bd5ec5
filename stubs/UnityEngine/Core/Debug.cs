// Stand-in for UnityEngine (engine core): Debug logging to the console with Application.logMessageReceived. Not the real engine.
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        // Set false to keep the console quiet (messages are still raised to listeners).
        public static bool WriteToConsole = true;

        public static void Log(object message) => Emit(LogType.Log, message);
        /// <summary>
        /// The context argument of every overload is ignored here. In Unity it links the console
        /// entry to that object, which the editor then highlights.
        /// </summary>
        public static void Log(object message, Object context) => Emit(LogType.Log, message);
        public static void LogWarning(object message) => Emit(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Emit(LogType.Warning, message);
        public static void LogError(object message) => Emit(LogType.Error, message);
        public static void LogError(object message, Object context) => Emit(LogType.Error, message);
        public static void LogFormat(string format, params object[] args) => Emit(LogType.Log, Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Emit(LogType.Log, Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Emit(LogType.Warning, Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Emit(LogType.Warning, Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Emit(LogType.Error, Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Emit(LogType.Error, Format(format, args));
        public static void LogException(Exception exception) => Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
        public static void LogException(Exception exception, Object context) => LogException(exception);

        /// <summary>
        /// All DrawLine and DrawRay overloads do nothing here, whereas Unity draws the line in the
        /// Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }

        static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0) return format;
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        static void Emit(LogType type, object message) => Emit(type, message == null ? "Null" : message.ToString(), Application.HasLogListeners ? Environment.StackTrace : "");

        static void Emit(LogType type, string text, string stackTrace)
        {
            if (WriteToConsole)
            {
                string prefix = type == LogType.Log ? "" : "[" + type + "] ";
                if (type == LogType.Exception) Console.Out.WriteLine(prefix + text + Environment.NewLine + stackTrace);
                else Console.Out.WriteLine(prefix + text);
            }
            Application.RaiseLog(text, stackTrace, type);
        }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(message + (userMessage == null ? "" : " " + userMessage)) { }
    }

    /// <summary>
    /// Unity marks these methods [Conditional("UNITY_ASSERTIONS")], so the compiler drops the calls
    /// outside development builds. In this stub they always run.
    /// </summary>
    public static class Assert
    {
        public static bool raiseExceptions = true;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            // Unity reports a failed assertion with Debug.LogAssertion (LogType.Assert). This stub
            // logs it as LogType.Error, so a listener that filters on Assert never sees it.
            Debug.LogError(message + " " + userMessage);
        }

        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value) => IsNull(value, null);
        public static void IsNull(object value, string message) { if (!(value == null || value is Object o && !o)) Fail("Value was not Null", message); }
        public static void IsNotNull(object value) => IsNotNull(value, null);
        public static void IsNotNull(object value, string message) { if (value == null || value is Object o && !o) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        public static void AreEqual<T>(T expected, T actual, string message) { if (!Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " But was: " + actual, message); }
        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message) { if (Equals(expected, actual)) Fail("Values are equal: " + actual, message); }
    }
}
