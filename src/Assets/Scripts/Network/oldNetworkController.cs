/*
 * Base for the older request controllers, one auto-loaded singleton per derived type. BeginRequest
 * remembers the URL, field name, JSON and delay for retries, then starts BeginRequestCo. That
 * coroutine waits the delay, posts a form or makes a plain GET, and waits for completion or a
 * timeout. The reply is then routed: errors and timeouts go to OnError, a "/task/check" path to a
 * follow-up poll, a task status reply to OnResult or another poll, and anything else straight to
 * OnResult. OnError raises a flag that Update turns into a Retry dialog once a loading scene is
 * showing.
 */
using System.Collections;
using UnityEngine;
using Data;

namespace Network
{
	/// <summary>
	/// 新通信用コントローラー
	/// </summary>
	public class oldNetworkController<Type> : AutoloadSingleton<Type> where Type : oldNetworkController<Type> {
		
		/// <summary>
		/// Holds the last payload passed to SetResult and stays empty until a derived class stores
		/// one.
		/// </summary>
		public static string Result { get { return Instance.result_; } }
		protected string result_ = string.Empty;

		protected void SetResult(string result)
		{
			this.result_ = result;
		}
		
		protected bool isConnecting = false;
		public static bool IsConnecting{
			get { return Instance.isConnecting; }
		}
		
		protected static float timeout = 10f;
		
		protected float currentRequestTime = 0f;
		
		private IEnumerator currentCoroutine;
		
		protected bool openErrorDialog = false;
		protected string errorMessage = "";

        protected string requestUrl = "";
        protected string requestFieldName = "";
        protected string requestJson = "";
        protected float requestDelay = 0.0f;
		
		protected OKDialogController tempDialog;
		
		/// <summary>
		/// Used for task polling. Only the URL and delay are recorded, and the stored field name
		/// and JSON keep their values from the earlier request.
		/// </summary>
		public void BeginRequest(string url, float delay)
		{
			this.requestUrl = url;
            this.requestDelay = delay;
			
			currentCoroutine = BeginRequestCo(url, string.Empty, string.Empty, delay);
			currentRequestTime = 0f;
			
			StartCoroutine(currentCoroutine);
		}
		
		public void BeginRequest(string url, string fieldName, string json, float delay)
		{
			this.requestUrl = url;
            this.requestJson = json;
            this.requestFieldName = fieldName;
            this.requestDelay = delay;
			
			currentCoroutine = BeginRequestCo(url, fieldName, json, delay);
			currentRequestTime = 0f;
			
			StartCoroutine(currentCoroutine);
		}
		
		/// <summary>
		/// Resets the timer and drops the reference only. StopCoroutine is not called, so a
		/// coroutine that is still running continues.
		/// </summary>
		protected void EndRequestCoroutine()
		{
			currentRequestTime = 0;
			if(currentCoroutine != null) {
				currentCoroutine = null;
			}
		}
		
		protected IEnumerator BeginRequestCo (string url, string fieldName, string json, float delay, float timeOut = 10f)
		{
			string input = string.Format("Begin network request.\nURL:{0}\nFieldName:{1}\nPost:{2}\nDelay:{3}", url, fieldName, json, delay);
			Common.Debug.Log(input);
			
			if(delay > 0) {
				yield return new WaitForSeconds(delay);
			}
			
			isConnecting = true;
			
			WWW www = null;
			// A form is posted only when both the field name and the JSON are non-empty. Otherwise
			// a plain GET is made.
			if(fieldName != string.Empty && json != string.Empty) {
				WWWForm form = new WWWForm();
				form.AddField(fieldName, json);
				www = new WWW(url, form);
			} else {
				www = new WWW(url);
			}

			yield return StartCoroutine(ResponceCheckForTimeOutWWW(www, timeOut));
			
			isConnecting = false;
			
			if(!string.IsNullOrEmpty(www.error)) {
				OnError(www.error);
			}
			else if(!www.isDone) {
				// Reached when the wait loop gave up on its timeout while the request was still
				// pending.
				OnError("Server timeout");
			}
			// aws task問い合わせ
			else if(www.text.StartsWith("/task/check")) {
				// The server answered with a task path instead of data, so that path is requested
				// on the server one second later.
				BeginRequest(Common.Define.ServerURL + www.text, 1f);
			}
			// aws task問い合わせ結果
			else if(www.url.StartsWith(Common.Define.ServerURL + "/task/check")) {
				if(GetTaskStatus(www.text) == "complete") {
					string message = GetTaskMessage(www.text);
					OnResult(message);
					
					EndRequestCoroutine();
				}
				else {
					// While the task is not complete, the same status URL is polled again every
					// second until it is.
					BeginRequest(www.url, 1f);
				}
			}
			else {
				OnResult(www.text);
				
				EndRequestCoroutine();
			}
		}
		
		/// <summary>
		/// Walks the JSON tokens and returns the first string value that follows a "Status"
		/// property name, e.g. "complete" for {"Status":"complete"}. Returns empty when no such
		/// string appears.
		/// </summary>
		protected string GetTaskStatus(string json)
		{
			LitJson.JsonReader reader = new LitJson.JsonReader(json);
			bool getStatus = false;
			while(reader.Read()) {
				if(reader.Token == LitJson.JsonToken.PropertyName) {
					if(reader.Value.ToString() == "Status") {
						getStatus = true;
					}
				}
				else if(reader.Token == LitJson.JsonToken.String) {
					if(getStatus) {
						return reader.Value.ToString();
					}
				}
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Cuts the object after "Message" out of the raw text without parsing. For
		/// {"Status":"complete","Message":{"a":1}} it skips "Message" and its closing quote, starts
		/// at the next "{" and stops before the last "}", giving {"a":1}.
		/// </summary>
		protected string GetTaskMessage(string json)
		{
			int start = json.IndexOf("Message");
			if (start != -1)
			{
				string substring = json.Substring(start + 8);
				int pointer = substring.IndexOf("{");
				substring = substring.Substring(pointer);
				int end = substring.LastIndexOf("}");
				substring = substring.Substring(0, end);
				return substring;
			}
			return string.Empty;
		}
		
		private IEnumerator ResponceCheckForTimeOutWWW(WWW www,float timeout){
			float requestTime = Time.time;
			while(!www.isDone){
				if(Time.time - requestTime < timeout){
					yield return null;
				}else{
					break;
				}
			}
			yield return null;
		}
		
		protected virtual void OnResult(string result)
		{
			Common.Debug.Log(result);
		}
		
		/// <summary>
		/// Records the message and raises openErrorDialog. The dialog itself is shown later by
		/// Update.
		/// </summary>
		protected virtual void OnError(string error)
		{
			Common.Debug.Log(error);
			this.openErrorDialog = true;
			this.errorMessage = error;
			
			EndRequestCoroutine();
		}
		
		private void Update()
		{
			// Waits until a loading scene is active and a LoadingUIController exists. Until then
			// the flag stays set and the check repeats every frame.
			if(this.openErrorDialog && oldLoadingController.IsLoadingScene) {
				var uiController = FindObjectOfType(typeof(LoadingUIController)) as LoadingUIController;
				if (uiController != null) {
					GameObject dialog = uiController.ShowOKDialog("Server Error", errorMessage);
					// tempDialog is set only once, so RetryRequest is subscribed a single time for
					// the life of this controller.
					if(tempDialog == null) {
						tempDialog = dialog.GetComponent<OKDialogController>();
						tempDialog.OnPressOKEvent += RetryRequest;
					}
					
					uiController.SetOKDialogButtonLabel("Retry");
					
					openErrorDialog = false;
				}
			}
		}
		
		// リトライ
		protected virtual void RetryRequest(OKDialogController sender)
		{
			// Does nothing when no request has been made yet. Otherwise the stored request goes
			// out again after one second and the dialog is hidden.
			if(requestUrl != string.Empty) {
				BeginRequest(requestUrl, requestFieldName, requestJson, 1.0f);
				
				LoadingUIController uiController = FindObjectOfType(typeof(LoadingUIController)) as LoadingUIController;
				uiController.HideOKDialog();
			}
		}
		
		public static void DestoryInstance()
		{
			Type type = AutoloadSingleton<Type>.Instance;
			// Destroying the singleton's GameObject also removes this component with it.
			Destroy(type.gameObject);
		}
	}
}
