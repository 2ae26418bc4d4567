/*
 * Wraps UnityEngine.Debug so that logging depends on the environment set in Common.Define. Plain
 * logs and warnings print only in the Deveropment and Testing environments, while errors and
 * exceptions print in the editor or in any non-Production environment. Each method checks its
 * level, then a filter, then passes the same arguments to Unity. The filter methods return true
 * for every input, so the level check alone decides. Assert reports failures through
 * DebugInfo.SendError instead of logging them.
 */
using UnityEngine;

namespace Common
{
	public class Debug
	{
		private	GameObject	exception	= null;

		/// <summary>
		/// Because of the Conditional attribute, calls to Assert and the evaluation of their
		/// arguments are removed entirely from builds without the DEBUG symbol.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Assert(bool condition, string message)
		{
			if (condition == false)
			{
				DebugInfo.SendError(message);
			}
		}
		protected static bool IsLogEnabled()
		{
			// Any environment not listed here, Production included, silences Log and LogWarning.
			switch (Common.Define.Environment)
			{
			case Common.Define.EnvironmentType.Deveropment:
			case Common.Define.EnvironmentType.Testing:
				return	true;
			}
			return	false;
		}
		protected static bool IsErrorEnabled()
		{
			// The editor always shows errors, even when Environment is Production.
			if (Application.isEditor	||	Common.Define.Environment != Common.Define.EnvironmentType.Production)
			{
				return	true;
			}
			return	false;
		}
		/// <summary>
		/// This is the hook for dropping messages, but every overload returns true, so no message
		/// is dropped.
		/// </summary>
		protected static bool checkFilter(object message)
		{
			return	true;
		}
		public static bool checkFilter(object message, Object context)
		{
			return	true;
		}
		public static bool checkFilterFormat(string format, params object[] args)
		{
			return	true;
		}
		public static bool checkFilterFormat(Object context, string format, params object[] args)
		{
			return	true;
		}
		public static void Log(object message)
		{
			if (IsLogEnabled() &&	checkFilter(message))
			{
				UnityEngine.Debug.Log(message);
			}
		}
		public static void Log(object message, Object context)
		{
			if (IsLogEnabled() &&	checkFilter(message, context))
			{
				UnityEngine.Debug.Log(message, context);
			}
		}
		public static void LogFormat(string format, params object[] args)
		{
			if (IsLogEnabled() &&	checkFilterFormat(format, args))
			{
				UnityEngine.Debug.LogFormat(format, args);
			}
		}
		public static void LogFormat(Object context, string format, params object[] args)
		{
			if (IsLogEnabled() &&	checkFilterFormat(context, format, args))
			{
				UnityEngine.Debug.LogFormat(context, format, args);
			}
		}
		public static void LogWarning(object message)
		{
			if (IsLogEnabled() &&	checkFilter(message))
			{
				UnityEngine.Debug.LogWarning(message);
			}
		}
		public static void LogWarning(object message, Object context)
		{
			if (IsLogEnabled() &&	checkFilter(message, context))
			{
				UnityEngine.Debug.LogWarning(message, context);
			}
		}
		public static void LogWarningFormat(string format, params object[] args)
		{
			if (IsLogEnabled() &&	checkFilterFormat(format, args))
			{
				UnityEngine.Debug.LogWarningFormat(format, args);
			}
		}
		public static void LogWarningFormat(Object context, string format, params object[] args)
		{
			if (IsLogEnabled() &&	checkFilterFormat(context, format, args))
			{
				UnityEngine.Debug.LogWarningFormat(context, format, args);
			}
		}
		public static void LogError(object message)
		{
			if (IsErrorEnabled() &&	checkFilter(message))
			{
				UnityEngine.Debug.LogError(message);
			}
		}
		public static void LogError(object message, Object context)
		{
			if (IsErrorEnabled() &&	checkFilter(message, context))
			{
				UnityEngine.Debug.LogError(message, context);
			}
		}
		public static void LogErrorFormat(string format, params object[] args)
		{
			if (IsErrorEnabled() &&	checkFilterFormat(format, args))
			{
				UnityEngine.Debug.LogErrorFormat(format, args);
			}
		}
		public static void LogErrorFormat(Object context, string format, params object[] args)
		{
			if (IsErrorEnabled() &&	checkFilterFormat(context, format, args))
			{
				UnityEngine.Debug.LogErrorFormat(context, format, args);
			}
		}
		public static void LogException(System.Exception exception)
		{
			// Exceptions follow the error rule, not the log rule.
			if (IsErrorEnabled() &&	checkFilter(exception.ToString()))
			{
				UnityEngine.Debug.LogException(exception);
			}
		}
		public static void LogException(System.Exception exception, Object context)
		{
			if (IsErrorEnabled() &&	checkFilter(exception.ToString(), context))
			{
				UnityEngine.Debug.LogException(exception, context);
			}
		}
	}
}
