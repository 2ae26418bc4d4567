// Stands in for UnityEngine.QualitySettings, SystemInfo and AndroidJavaClass: plain values of a device that is not Android.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public static class SystemInfo
	{
		public static string deviceName { get; set; } = "StandInDevice";
	}

	public class AndroidJavaClass
	{
		public AndroidJavaClass(string className)
		{
		}

		// Not on Android: every static field reads as the type's default.
		public T GetStatic<T>(string fieldName)
		{
			return default(T);
		}
	}
}
