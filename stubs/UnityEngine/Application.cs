// Stands in for UnityEngine.Application (all but scene loading), RuntimePlatform and SystemLanguage.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum SystemLanguage
	{
		English = 10,
		Japanese = 22
	}

	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler != null)
				handler(condition, stackTrace, type);
		}

		// A file in the data folder (EngineHost.DataFolder, the host's setting), created on first use.
		internal static string DataFile(string name)
		{
			return Path.Combine(persistentDataPath, name);
		}

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.Japanese;
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(EngineHost.DataFolder);
				return EngineHost.DataFolder;
			}
		}

		// The player's own data folder; the host may point it elsewhere.
		public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");

		// URLs the game asked to open, in order (nothing is opened); cleared by EngineHost.Reset.
		public static readonly List<string> OpenedURLs = new List<string>();

		static Application()
		{
			EngineHost.Resetting += OpenedURLs.Clear;
		}

		public static void OpenURL(string url)
		{
			OpenedURLs.Add(url);
		}

		// Writes a blank PNG of the screen's size; a relative name lands in persistentDataPath as on a phone.
		public static void CaptureScreenshot(string filename)
		{
			string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
			File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
		}
	}
}
