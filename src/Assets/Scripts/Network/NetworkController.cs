/*
 * Provides a generic base for components that post one encrypted form request at a time to the
 * game server, wait for the reply with a time limit, and report success or failure. A derived
 * request type calls BeginRequest. BeginRequest stores the URL, data, id and user so RetryRequest
 * can resend them later, then runs BeginRequestCo as a coroutine. That coroutine sends the
 * request, then either polls a server task through CheckTask or ends in OnResult, OnError or
 * OnTaskError. OnResult and OnError invoke the handlers and onEnd, then drop them. Update later
 * shows an error dialog whose button opens the store page, retries or goes back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Network
{
    /// <summary>
    /// The constraint makes Type the derived class itself, so static members such as Result, Status
    /// and Retry resolve to AutoloadSingleton&lt;Type&gt;.Instance of that derived class, and each
    /// request type has separate state.
    /// </summary>
    public class NetworkController<Type> : AutoloadSingleton<Type> , INetworkController where Type : NetworkController<Type>
    {
        #region Events
        public delegate void OnResultDelegate(NetworkController<Type> sender);
        public event OnResultDelegate OnResultEvent;

        public delegate void OnErrorDelegate(NetworkController<Type> sender);
        public event OnErrorDelegate OnErrorEvent;

        /// <summary>
        /// Track the one handler added through AttachResultEvent or AttachErrorEvent so that it can
        /// be removed again. Handlers added directly to the events are not tracked and are never
        /// detached here.
        /// </summary>
        protected OnResultDelegate activeResultDelegate = null;
        protected OnErrorDelegate activeErrorDelegate = null;

        /// <summary>
        /// A reply of "CPU busy" is retried while the pre-incremented counter stays below this
        /// limit. With the counter reset to zero, busy replies 1 to 4 are retried and the fifth
        /// raises the busy error.
        /// </summary>
        const int RetryLimitForCpuBusy = 5;


        /// <summary>
        /// Detaching first replaces any handler attached earlier this way, so at most one tracked
        /// result handler is registered.
        /// </summary>
        public void AttachResultEvent(OnResultDelegate e)
        {
            DetachResultEvent();
            OnResultEvent += e;
            activeResultDelegate = e;
        }
        public void DetachResultEvent()
        {
            if (activeResultDelegate != null)
            {
                OnResultEvent -= activeResultDelegate;
                activeResultDelegate = null;
            }
        }
        /// <summary>
        /// Same replace-then-add rule as AttachResultEvent, for the error event.
        /// </summary>
        public void AttachErrorEvent(OnErrorDelegate e)
        {
            DetachErrorEvent();
            OnErrorEvent += e;
            activeErrorDelegate = e;
        }
        public void DetachErrorEvent()
        {
            if (activeErrorDelegate != null)
            {
                OnErrorEvent -= activeErrorDelegate;
                activeErrorDelegate = null;
            }
        }

        /// <summary>
        /// Both return the raw body stored by SetResult; overrides can expose a parsed form
        /// instead.
        /// </summary>
        public virtual string GetResult() { return result_; }
        public virtual object GetResultObject() { return result_; }

        #endregion

        #region Properties

        public static string Result
        {
            get
            {
                return Instance.result_;
            }
        }
        protected void SetResult(string result)
        {
            result_ = result;
        }

        public static NetworkStatus Status
        {
            get
            {
                return Instance.networkStatus;
            }
        }

        /// <summary>
        /// Set from the X-STATUS-CODE response header. The previous value is kept when a reply has
        /// no such header.
        /// </summary>
        public int StatusCode { get; private set; }

        /// <summary>
        /// Update reads these flags to pick the dialog. IsVersionUpRequired is checked first, and
        /// it changes only when a transport error arrives with an X-STATUS-CODE header.
        /// </summary>
        public bool IsRetriable { get; private set; }
        public bool IsVersionUpRequired { get; private set; }

        public static string ErrorMsg
        {
            get
            {
                return Instance.errorMessage;
            }
        }

        public string result
        {
            get
            {
                return result_;
            }
        }

        public string error
        {
            get
            {
                return errorMessage;
            }
        }
        
        #endregion

        #region Field
        protected string result_ = string.Empty;
        protected NetworkStatus networkStatus = NetworkStatus.None;
        protected float currentRequestTime = 0f;
        protected static float timeout = 10f;
        private System.Collections.IEnumerator currentCoroutine;
        /// <summary>
        /// Invoked with this controller by OnResult or OnError and then set to null, so it fires
        /// for a single finished request.
        /// </summary>
        public System.Action<NetworkController<Type>> onEnd = null;
        /// <summary>
        /// Sent as the x-store-domain header; it stays "other" unless Init chooses a platform
        /// value.
        /// </summary>
        private string storeDomain = "other";
        /// <summary>
        /// Static in a generic class, so each derived request type has its own counter.
        /// BeginRequest resets it and RetryRequest leaves it alone, so automatic retries keep
        /// counting.
        /// </summary>
        protected static int retryCountForCpuBusy;
        /// <summary>
        /// Set by OnError and OnTaskError. Update checks it every frame and clears it once a dialog
        /// is accepted.
        /// </summary>
        protected bool openErrorDialog;
        protected string errorMessage;
        protected string requestId;
        protected int requestUserId;
        protected string requestUrl;
        protected string requestData;
        /// <summary>
        /// Sent as IsFirstRequest and x-is-first-request. It is true after BeginRequest, false
        /// after a timeout so that a retry reports 0, and true again after OnTaskError.
        /// </summary>
        protected bool isFirstRequest;
        protected OKDialogController tempDialog;

        #endregion

        #region Init / Function

        /// <summary>
        /// Chooses the store domain by platform: iOS, Android whose Build.MANUFACTURER is "Amazon",
        /// other Android, and the default for everything else.
        /// </summary>
        private void Init()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                storeDomain = "ios";
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass clazz = new AndroidJavaClass("android.os.Build");
                string MANUFACTURER = clazz.GetStatic<string>("MANUFACTURER");
                string MODEL = clazz.GetStatic<string>("MODEL");

                if (MANUFACTURER == "Amazon")
                {
                    storeDomain = "knd";
                }
                else
                {
                    storeDomain = "and";
                }
            }
        }
		
		/// <summary>
		/// Destroying the GameObject also stops this component's coroutines. Any exception thrown
		/// by Destroy is ignored. NetworkManager.EndCurrent calls this.
		/// </summary>
		public void End()
		{
            try
            {
                Destroy(gameObject);
            }
            catch (System.Exception)
            {
            }
		}
        #endregion


        #region Web Access
		
		/// <summary>
		/// Builds "time-user-random": for user 42 the result is T-42-n, where T is the Unix time in
		/// milliseconds and n comes from Random.Range(1000, 9999). With int arguments the maximum
		/// is excluded, so n ranges from 1000 to 9998.
		/// </summary>
		protected string GetRequestID( int userId )
		{
			long dt = Util.Time.GetUnixTimeMilliseconds( System.DateTime.Now );
			return string.Format( "{0}-{1}-{2}" , dt , userId , Random.Range( 1000 , 9999 ) );
		}
		
        /// <summary>
        /// Makes a fresh request id, then hands off to the full overload.
        /// </summary>
        public void BeginRequest(int userId , string url, string data, float delay = 0f)
		{
			requestId=GetRequestID( userId );
			requestUserId = userId;
			BeginRequest( userId , url,data,requestId,delay );
		}
		
        /// <summary>
        /// Stores url, data, id and user for RetryRequest and CheckTask, clears the pending-dialog
        /// flag and resets the busy counter. It then starts the coroutine and registers this
        /// controller with NetworkManager so EndCurrent can reach it.
        /// </summary>
        public void BeginRequest(int userId , string url, string data, string id, float delay)
        {
			requestUserId = userId;
			requestUrl  = url;
			requestData = data;
			requestId   = id;
			openErrorDialog = false;
            isFirstRequest = true;

            retryCountForCpuBusy = 0;

            currentCoroutine = BeginRequestCo(url, data, id, delay, requestUserId );
			currentRequestTime = 0f;
            StartCoroutine(currentCoroutine);

            NetworkManager.AddController(this);
        }

        /// <summary>
        /// Only drops the stored reference and resets the timer; StopCoroutine is not called.
        /// </summary>
        protected void EndRequestCoroutine()
        {
            currentRequestTime = 0f;
            if (currentCoroutine != null)
            {
                currentCoroutine = null;
            }
        }

		/// <summary>
		/// Static entry point that resends the last stored request on this type's singleton.
		/// </summary>
		public static void Retry(float delay = 0f)
		{
			Type instance = AutoloadSingleton<Type>.Instance;
			instance.RetryRequest(delay);
		}

		/// <summary>
		/// Resends the stored URL, data and id. isFirstRequest and the busy counter keep their
		/// current values, so a retry after a timeout is sent with IsFirstRequest 0.
		/// </summary>
		protected void RetryRequest(float delay)
		{
			if (requestUrl != string.Empty)
			{
				currentCoroutine = BeginRequestCo(requestUrl,requestData,requestId,delay,requestUserId);
				currentRequestTime = 0f;
				StartCoroutine(currentCoroutine);
			}
		}

        /// <summary>
        /// Polls a server task by sending only the stored user id, for example { "UserID":42 }, to
        /// the given check URL under the stored request id. requestUrl and requestData are left
        /// unchanged, so a later RetryRequest still resends the original request.
        /// </summary>
        public void CheckTask(string url,float delay)
        {
            string req = string.Format("{{ \"UserID\":{0} }}", requestUserId);
          
            currentCoroutine = BeginRequestCo(url, req, requestId, delay, requestUserId);
            currentRequestTime = 0f;
            StartCoroutine(currentCoroutine);
        }

        /// <summary>
        /// Runs one exchange: optional delay, form and header building, an encrypted POST, a wait
        /// of up to timeOut seconds, then handling of the reply. Every path ends in OnResult,
        /// OnError or OnTaskError, or starts another request through CheckTask or RetryRequest.
        /// Callers in this class all use the 20-second default.
        /// </summary>
        protected IEnumerator BeginRequestCo(string url, string data, string id, float delay,int userId=-1, float timeOut = 20f )
        {
            // The status stays None during the delay and becomes Connecting just before the
            // request is built.
            networkStatus = NetworkStatus.None;

            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            networkStatus = NetworkStatus.Connecting;
            
            WWW www = null;
			WWWForm form = new WWWForm();
			// Data is added only when it is not empty, while RequestID and IsFirstRequest are
			// always sent.
			if (data != string.Empty)
			{
				form.AddField("Data", data);
			}
			form.AddField("RequestID", id );
			form.AddField("IsFirstRequest", ( isFirstRequest == true ) ? "1" : "0");


            string appVer = string.Empty;
            form.AddField("AppVersion", GlobalConfig.BuildVersionStr);
            appVer = GlobalConfig.BuildVersionStr;
			
			// One request code is sent as the x-request-code header and as the RequestCode form
			// field, and it is also the first argument to the body encryption. It is computed from
			// the id followed by the user id digits, for example "T-42-5831" and 42 give
			// "T-42-583142", together with the data.
			string requestCode = Util.Digest.GetRequestHash(id+userId.ToString(),data );
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add("x-app-version", GlobalConfig.BuildVersionStr );
			headers.Add("x-request-id",  id );
			headers.Add("x-user-id",     userId.ToString() );
			headers.Add("x-is-first-request", ( isFirstRequest == true ) ? "1" : "0");
			headers.Add("x-store-domain", storeDomain );
			headers.Add("x-request-code", requestCode );
            // Any LocalizationLang other than "English" is sent as ja.
            headers.Add("x-language", Common.LocalizeManager.LocalizationLang == "English" ? "en" : "ja");
			form.AddField("RequestCode",requestCode );
			headers.Add("x-secure-encoded", "1" );
			// Form headers are copied last, so they overwrite custom headers that have the same
			// name.
			foreach( KeyValuePair<string,string> entry in form.headers )
			{
					headers[System.Convert.ToString(entry.Key)] = System.Convert.ToString(entry.Value);
			}
			
			string appLog = string.Format
                (
                "Begin network request.\nURL:{0} ID:{1} Delay:{2}\nData={3}&AppVersion={4}&RequestID={5}&IsFirstRequest={6}",
				url,
                id,
                delay,
                data,
                appVer,
                id,
                (isFirstRequest == true) ? "1" : "0"
                );

            Common.Debug.Log(appLog);
			// The form bytes are read as UTF-8 text, encrypted with the request code and user id,
			// and encoded back to UTF-8 bytes. Passing a body makes WWW send a POST.
			www = new WWW(url,System.Text.Encoding.UTF8.GetBytes( Util.NetworkCrypter.Encrypt(requestCode,userId.ToString(),System.Text.Encoding.UTF8.GetString(form.data)) ),headers );

            // Returns when the download finishes or the time limit passes, so isDone below tells a
            // timeout apart from a completed reply.
            yield return StartCoroutine(ResponceCheckForTimeOutWWW(www, timeOut));
           

            // On timeout the request is marked retriable and isFirstRequest is cleared, so the
            // Retry dialog resends it flagged as a repeat.
            if (!www.isDone)
            {
				isFirstRequest = false;
				IsRetriable = true;
                OnError("Server timeout",Common.LocalizeManager.GetLocalizeString("SysMsg_NetworkController_Timeout"));
            }
            else
            {
                string responseBody=www.text;
                // The X-RESPONSE-CODE header is the key argument for decryption, which runs only
                // when X-SECURE-ENCODED is exactly "1".
                string responseCode= www.responseHeaders.ContainsKey("X-RESPONSE-CODE") ? www.responseHeaders["X-RESPONSE-CODE"] : string.Empty;
                if( www.responseHeaders.ContainsKey("X-SECURE-ENCODED") && www.responseHeaders["X-SECURE-ENCODED"] == "1"){
                    responseBody = Util.NetworkCrypter.Decrypt(responseCode,userId.ToString(),responseBody);
                    Common.Debug.Log(responseBody);
                }
                

                // For a transport error with no response headers, a localized failure-and-retry
                // text is used. Otherwise X-STATUS-CODE, if present, decides the flags. For
                // example, 426 requests a version update, 503 stays retriable, and 500 is neither,
                // which leads to the Back dialog.
                if ( !string.IsNullOrEmpty(www.error))
                {
					IsRetriable = true;
                    if (www.responseHeaders.Count == 0 )
                    {
                        OnError(Common.LocalizeManager.GetLocalizeString("SysMsg_NetworkController_Faild") + System.Environment.NewLine + System.Environment.NewLine + Common.LocalizeManager.GetLocalizeString("SysMsg_NetworkController_Retry"), string.Empty );
                    }
                    else
                    {
                        if (www.responseHeaders.ContainsKey("X-STATUS-CODE"))
                        {
                            StatusCode = int.Parse(www.responseHeaders["X-STATUS-CODE"]);
                            if (StatusCode == 426)
                            {
                                IsVersionUpRequired = true;
                            }
                            else
                            {
                                IsVersionUpRequired = false;
                            }
                            if (StatusCode == 503)
                            {
                                IsRetriable = true;
                            }
                            else
                            {
                                IsRetriable = false;
                            }
                        }
                        OnError(www.error, responseBody);
                    }
                }
                else if (responseBody.StartsWith("/task/check"))
                {
                    string redirectUrl = Common.Define.ServerURL + responseBody;
                    CheckTask(redirectUrl, 1f);                    
                }
                else if (www.url.StartsWith(Common.Define.ServerURL + "/task/check"))
                {
                    if (GetTaskStatus(responseBody) == "complete")
                    {
                        string msg = GetTaskMessage(responseBody);
                        OnResult(msg); 
                    }
                    else if (GetTaskStatus(responseBody) == "incomplete")
                    {
                        OnTaskError("worker incomplete", www.url);                         
                    }
                    else
                    {
                        CheckTask(www.url,1f);
                    }
                }
                else if (!www.responseHeaders.ContainsKey("X-STATUS-CODE"))
                {
                    IsRetriable = true;
                    OnError("Server error", responseBody);
                }
                else
                {
                    // Only 200 counts as success. A 503 whose body is exactly "CPU busy" retries
                    // after 0.1 s until the limit is reached. A 503 with any other body is a
                    // retriable error, and every other code is a non-retriable error.
                    StatusCode = int.Parse(www.responseHeaders["X-STATUS-CODE"]);
                    if (StatusCode == 200)
                    {
                        OnResult(responseBody);
                    }
                    else
                    {
                        bool isServerCpuBusy = false;

                        if (StatusCode == 503)
                        {
                            if (responseBody == "CPU busy")
                            {
                                Common.Debug.Log("CPU busy");
                                isServerCpuBusy = true;
                            }
                            IsRetriable = true;
                        }
						else
						{
                            IsRetriable = false;
						}

                        if (isServerCpuBusy)
                        {
                            if (++retryCountForCpuBusy < RetryLimitForCpuBusy)
                            {
                                RetryRequest(0.1f);
                            }
                            else
                            {
                                OnError(Common.LocalizeManager.GetLocalizeString("SysMsg_NetworkController_Busy") + System.Environment.NewLine + System.Environment.NewLine + Common.LocalizeManager.GetLocalizeString("SysMsg_NetworkController_Retry"), string.Empty );
                            }

                        }
                        else
                        {
                            OnError("Server error:" + StatusCode.ToString(), responseBody);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Streams the JSON tokens and returns the first string value that appears after a property
        /// named Status, so {"Status":"complete"} gives "complete". It returns an empty string when
        /// no such value exists.
        /// </summary>
        protected string GetTaskStatus(string json)
        {
            LitJson.JsonReader info = new LitJson.JsonReader(json);
            bool isStatus = false;

            while (info.Read())
            {
                if (info.Token == LitJson.JsonToken.PropertyName)
                {
                    if (info.Value.ToString() == "Status")
                    {
                        isStatus = true;
                    }
                }
                else if (info.Token == LitJson.JsonToken.String)
                {
                    if (isStatus)
                    {
                        return info.Value.ToString();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Takes the text from the first "{" after the first "Message", skipping one character
        /// after the word, up to but not including the last "}". For
        /// {"Status":"complete","Message":{"A":1}} the rest is :{"A":1}}, then {"A":1}}, and the
        /// result is {"A":1}, because the dropped brace is the outer one.
        /// </summary>
        protected string GetTaskMessage(string json)
        {
            
            int num = json.IndexOf("Message");
            if (num != -1)
            {
                string firstRemoved = json.Substring(num + "Message".Length + 1);

                int msgStart = firstRemoved.IndexOf("{");
                firstRemoved = firstRemoved.Substring(msgStart);

                int msgEnd = firstRemoved.LastIndexOf("}");
                firstRemoved = firstRemoved.Substring(0, msgEnd);

                return firstRemoved;
            }
            return string.Empty;
        }

        /// <summary>
        /// Yields once per frame until the download finishes or timeout seconds of Time.time have
        /// passed, then yields one more frame. Time.time is scaled game time.
        /// </summary>
        private IEnumerator ResponceCheckForTimeOutWWW(WWW www,float timeout )
        {
            float requestTime = Time.time;
            while (!www.isDone)
            {
                if (Time.time - requestTime < timeout)
                {
                    yield return null;
                }
                else
                {
                    break;
                }
            }
            yield return null;
        }

        /// <summary>
        /// Stores the body and marks success, then raises OnResultEvent and after it onEnd. It then
        /// clears onEnd and detaches the tracked handlers, so the next request needs new handlers.
        /// An override that calls base first finds them already removed.
        /// </summary>
        protected virtual void OnResult(string result)
        {
			SetResult(result);
            networkStatus = NetworkStatus.Succeeded;
            Common.Debug.Log(result);

            EndRequestCoroutine();

            if (OnResultEvent != null)
            {
                OnResultEvent(this);
            }

            if (onEnd != null)
            {
                onEnd.Invoke(this);
            }
            onEnd = null;

            DetachResultEvent();
            DetachErrorEvent();
        }

        /// <summary>
        /// Joins error and text with a newline, for example "Server error:500" and then the body.
        /// It raises OnErrorEvent and onEnd and sets openErrorDialog, so Update shows a dialog on a
        /// later frame. result_ is left as it was.
        /// </summary>
        protected virtual void OnError(string error, string text)
        {
            string errorString = error + System.Environment.NewLine + text;
            Common.Debug.Log(errorString);

            openErrorDialog = true;
            errorMessage = errorString;
            networkStatus = NetworkStatus.Faild;

            if (OnErrorEvent != null)
            {
                OnErrorEvent(this);
            }

            if (onEnd != null)
            {
                onEnd.Invoke(this);
            }

            EndRequestCoroutine();

            onEnd = null;

            DetachResultEvent();
            DetachErrorEvent();
        }

        /// <summary>
        /// Prepares a new attempt by creating a new request id and setting isFirstRequest to true,
        /// then flags the error dialog. No event or onEnd is raised and networkStatus stays
        /// Connecting. A Retry from the dialog resends the original request under the new id.
        /// </summary>
        protected virtual void OnTaskError(string error, string text)
        {
            isFirstRequest = true;
            requestId = GetRequestID(requestUserId);
            string errorString = error + System.Environment.NewLine + text;
            Common.Debug.Log(errorString);
            openErrorDialog = true;
            errorMessage = errorString;

            EndRequestCoroutine();
        }

        /// <summary>
        /// While an error is pending, tries each frame to show one dialog: a store link when a
        /// version update is required, Retry (resend after one second) when retriable, and
        /// otherwise Back. The flag is cleared only when ShowDialog returns true, so a refused
        /// dialog is tried again on the next frame.
        /// </summary>
        protected virtual void Update()
        {
            if (openErrorDialog)
            {
				if (IsVersionUpRequired)
				{
					string title = "Server Error";
					string text = errorMessage;
					string ok = Common.LocalizeManager.GetLocalizeString("SysMsg_NetworkController_Store");
				
					if( LoadingController.ShowDialog( title , text , ok, delegate( OKDialogController sender )
					{
						Application.OpenURL( Common.Define.StorePageURL );
					}))
					{	
						openErrorDialog = false;
					}
				}
                else if (IsRetriable)
                {
					if( LoadingController.ShowDialog( "Server Error" , errorMessage , "Retry" , delegate( OKDialogController sender )
					{
						RetryRequest(1f);
					}))
					{	
						openErrorDialog = false;
					}
                }
				else
				{
					string title = "Server Error";
					string text = errorMessage;
					string ok = Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Back");
				
					if( LoadingController.ShowDialog( title , text , ok, delegate( OKDialogController sender )
					{
						LoadingController.ForceFadeOut();
						
						LoadingController.Back();
					}))
					{	
						openErrorDialog = false;
					}
				}
            }
        }


        #endregion
    }
}
