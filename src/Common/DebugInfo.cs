/*
 * Singleton debug component that creates a translucent background texture on start, stores the
 * latest on-screen log message and its duration, and forwards errors to ExceptionHandler.
 */
using UnityEngine;

public class DebugInfo : AutoloadSingleton<DebugInfo>
{
	protected	Texture2D bgTexture;

	protected	float lastCollect        = 0;
	protected	float lastCollectNum     = 0;
	protected	float delta              = 0;
	protected	float lastDeltaTime      = 0;
	protected	int   allocRate           = 0;
	protected	int   lastAllocMemory     = 0;
	protected	int   allocMem            = 0;
	protected	int   collectAlloc        = 0;
	protected	int   peakAlloc           = 0;

	protected float			logDuration		= 0;
	protected float			lastAllocSet	= -9999;
	protected string		logMessage		= string.Empty;

	private void Start()
	{
		bgTexture	= new Texture2D(1, 1, TextureFormat.ARGB32, false);
		// One black pixel at 30% alpha.
		bgTexture.SetPixel(0, 0, new Color(0, 0, 0, 0.3f));
		bgTexture.Apply();
	}
	private void Update()
	{
	}

	void OnGUI()
	{
	}

	// ログを1画面で流す
	public static void SendLog(string message, float duration)
	{
		// Overwrites any previous message, so only the latest message and duration are kept.
		AutoloadSingleton<DebugInfo>.Instance.logMessage	= message;
		AutoloadSingleton<DebugInfo>.Instance.logDuration	= duration;
	}
	// エラー処理を記録する
	public static void SendError(string message)
	{
		// Assert in Common.Debug reaches ExceptionHandler through this call.
		ExceptionHandler.SendError(message);
	}
}
