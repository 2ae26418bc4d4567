// Stand-in for the SocialConnector plug-in (the platform share sheet): shares nothing, remembers the last share; the
// sheet takes the app to the background and the player comes back (OnApplicationPause true, then false).
public static class SocialConnector
{
	public static string LastText;
	public static string LastUrl;
	public static string LastImagePath;

	public static void Share(string text, string url = null, string imagePath = null)
	{
		LastText = text;
		LastUrl = url;
		LastImagePath = imagePath;
		UnityEngine.EngineHost.ApplicationPause(true);
		UnityEngine.EngineHost.ApplicationPause(false);
	}
}
