// Stands in for UnityEngine.Debug and LogType: logs go to standard output and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		static void Write(LogType type, object message, string stackTrace)
		{
			string condition = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? condition : type + ": " + condition);
			if (type == LogType.Exception && stackTrace.Length > 0)
			{
				Console.WriteLine(stackTrace.Split('\n')[0].TrimEnd());	// where it was thrown, as the player's log shows it
			}
			Application.RaiseLogMessage(condition, stackTrace, type);
		}

		public static void Log(object message) { Write(LogType.Log, message, ""); }
		public static void Log(object message, Object context) { Write(LogType.Log, message, ""); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), ""); }
		public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args), ""); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, ""); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, ""); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), ""); }
		public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), ""); }
		public static void LogError(object message) { Write(LogType.Error, message, ""); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, ""); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), ""); }
		public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args), ""); }
		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		}
	}
}
