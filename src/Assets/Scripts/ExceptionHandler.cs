/*
 * Catches error and exception log messages from Unity and posts them as JSON to
 * Define.SendExceptionURL, at most once every ten seconds. OnEnable hooks the log callback and
 * resets the throttle. OnMessage builds an ExceptionMessage holding Unity's stack, a freshly
 * captured stack, the device name and the build version, then starts the SendException coroutine.
 * That coroutine clears isSending nine seconds after the request completes. SendError feeds a
 * hand-made message through the same path with an empty Unity stack.
 */
using System;
using System.Collections;
using System.Diagnostics;

using LitJson;
using UnityEngine;

using Common;

public class ExceptionHandler : AutoloadSingleton<ExceptionHandler>
{
    public class ExceptionMessage
    {
        public string Condition;
        public string StackTrace;
        public string SystemStackTrace;
        public string DeviceName;
        public string VersionName;
    }

    /// <summary>
    /// Must be assigned before the first error arrives, because OnMessage reads BuildVersionStr
    /// from it.
    /// </summary>
    public BuildVersion buildVersion;

    /// <summary>
    /// Holds the ticks of the last send. Starting at -1 makes the first elapsed time huge, so the
    /// first error is always sent.
    /// </summary>
    protected long sendLogLastTime;
    protected bool isSending;

    protected string debugStr = string.Empty;

    public static bool IsSending
    {
        get { return AutoloadSingleton<ExceptionHandler>.Instance.isSending; }
    }

    public static string DebugStr
    {
        get { return AutoloadSingleton<ExceptionHandler>.Instance.debugStr; }
    }

    public static void Activate()
    {
        AutoloadSingleton<ExceptionHandler>.Instance.activate();
    }

    public void activate()
    {
    }

    void OnEnable()
    {
        Application.logMessageReceived += OnMessage;
        // Keeps the handler alive across scene loads so the log hook stays registered.
        DontDestroyOnLoad(this);

        sendLogLastTime = -1L;
        isSending = false;

        debugStr = string.Empty;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= OnMessage;
    }

    public static void SendError(string msg)
    {
        AutoloadSingleton<ExceptionHandler>.Instance.OnMessage(msg, string.Empty, LogType.Error);
    }

    public void OnMessage(string condition, string stackTrace, LogType type)
    {
        // There are 10,000,000 ticks per second, so the ten-second check below means more than
        // 100,000,000 ticks since the last send.
        long ticks = DateTime.Now.Ticks - sendLogLastTime;
        var now = new TimeSpan(ticks);

        if (type == LogType.Exception || type == LogType.Error)
        {
            if (now.TotalSeconds > 10)
            {
                isSending = true;

                debugStr = type.ToString() + " : " + condition;

                // Passing true includes file and line information where available. This trace
                // shows where OnMessage was called, which matters when the Unity stackTrace is
                // empty, as it is for SendError.
                var systemTrace = new StackTrace(true);

                var message = new ExceptionMessage();
                message.Condition = condition;
                message.StackTrace = stackTrace;
                message.SystemStackTrace = systemTrace.ToString();

                message.DeviceName = UnityEngine.SystemInfo.deviceName;
                message.VersionName = buildVersion.BuildVersionStr;

                StartCoroutine(SendException(message));

                // Errors arriving within ten seconds of this point are dropped, not queued.
                sendLogLastTime = DateTime.Now.Ticks;
            }
        }
    }

    public IEnumerator SendException(ExceptionMessage message)
    {
        string json = JsonMapper.ToJson(message);

        var form = new WWWForm();
        form.AddField("ExceptionMessage", json);

        Common.Debug.Log("SendException: URL:" + Define.SendExceptionURL + "Field:ExceptionMessage Post:" + json);

        var www = new WWW(Define.SendExceptionURL, form);
        yield return www;

        // Keeps isSending true for nine seconds after the request returns.
        yield return new WaitForSeconds(9f);
        isSending = false;
    }
}
