/*
 * Wraps an AppMarketHelper on the same GameObject for billing and license checks. Each public
 * request validates its input, may store a callback, and forwards to the helper. The helper
 * answers later through the AppMarketHelperCallback methods at the bottom. Each of those wraps its
 * data in a Result subclass and hands it to the one stored callback. With a single callback slot,
 * overlapping requests deliver every result to whichever callback was stored last. Start must run
 * before any request, because it fetches the helper and the purchase payload.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Billing管理
/// </summary>
[RequireComponent(typeof(AppMarketHelper))]
public class RakutenStoreManager : MonoBehaviour, AppMarketHelperCallback {
	// PlayerPrefs内で利用する時に使用するKey
	private const string KEY_PAYLOAD = "payload";

	/// <summary>
	/// Checked by ValidatePubKey before SetUp, InitBilling and InitLicense. A failed check returns
	/// without any callback.
	/// </summary>
	public string Base64PubKey = ""; //楽天マーケットデベロッパコンソールで取得した公開鍵
	private AppMarketHelper mIabHelper;
	/// <summary>
	/// The payload sent with every purchase and subscription request. Start reads it from
	/// PlayerPrefs under KEY_PAYLOAD, or makes a new GUID when absent, which this class never
	/// stores.
	/// </summary>
	private string mPayload;

	/// <summary>
	/// Set in Awake, so if several instances exist, the last one to wake wins.
	/// </summary>
	public static RakutenStoreManager Instance { get; private set; }
	public AppMarketHelper Iab { get { return this.mIabHelper; } }
	/// <summary>
	/// Becomes true at the end of Start even when the helper was not found.
	/// </summary>
	public bool IsReady { get; private set; }

	/// <summary>
	/// The single pending callback. Overloads taking a callback replace it, overloads without one
	/// leave the old one receiving results, and nothing clears it after a result.
	/// </summary>
	private System.Action<Result> callbackTemp;

	// 各メソッド結果のコールバックのパラメータ
	public class Error
	{
		/// <summary>
		/// エラー発生時のアクション名
		/// </summary>
		public string action;

		public string msg;

		/// <summary>
		/// コンストラクタ
		/// パラメータ初期化
		/// </summary>
		/// <param>
		/// action_ rakuten store sdkから受け取れるエラー発生時のアクション名
		/// msg_ rakuten store sdkから受け取れるエラー発生時のメッセージ
		/// </param>
		public Error( string action_, string msg_ )
		{
			this.action = action_;
			this.msg = msg_;
		}

	};

	/// <summary>
	/// An Error is set only for error events. HasError and GetErrorMsg are virtual so IAB results
	/// can also consult their IabResult.
	/// </summary>
	public class Result
	{
		public Error error;

		/// <summary>
		/// コンストラクタ
		/// エラー発生時のパラメータを初期化
		/// </summary>
		public Result()
		{
			error = null;
		}

		/// <summary>
		/// コンストラクタ
		/// エラー発生時のパラメータを初期化
		/// </summary>
		/// <param name="e">
		/// e rakuten store sdkから受け取れるエラー発生時のクラス(解析用)
		/// </param>
		public Result( Error e )
		{
			this.error = e;
		}

		/// <summary>
		/// エラー発生時のパラメータをチェック
		/// </summary>
		public virtual bool HasError()
		{
			// 発生エラーパラメータのNULL判定
			return ( this.error != null );
		}

		/// <summary>
		/// エラー発生時のエラーメッセージを取得
		/// </summary>
		public virtual string GetErrorMsg()
		{
			// アクション名とメッセージを改行で連結して戻り値に渡しています
			string strne = this.error.action + Environment.NewLine;
			// Requires a non-null error, so check HasError first. Action "buy" with msg "timeout"
			// gives "buy", a newline, then "timeout".
			strne += this.error.msg;
			return strne;
		}

	}

	/// <summary>
	/// The implicit base constructor leaves error null, so HasError here is decided by
	/// IabResult.IsFailure unless error is assigned later.
	/// </summary>
	public class ResultIab : Result{
		public IabResult iabResult;

		public ResultIab( IabResult r )
		{
			this.iabResult = r;
		}
		override public bool HasError()
		{
			if ( error != null ) {
				return true;
			}
			if ( this.iabResult.IsFailure() ) {
				return true;
			}
			return false;
		}
		override public string GetErrorMsg()
		{
			// Joins any Error text and a newline, then IabResult.Message.
			string strne = string.Empty;
			if ( error != null ) {
				strne += base.GetErrorMsg() + Environment.NewLine;
			}
			strne += this.iabResult.Message;
			return strne;
		}
	}

	public class ResultSkuDetails : ResultIab
	{
		public Dictionary<string, IabSkuDetails> details;
		public ResultSkuDetails( IabResult r, Dictionary<string, IabSkuDetails> d ) : base(r)
		{
			this.details = d;
		}
	}

	/// <summary>
	/// Shared by purchase, subscription purchase and consume results.
	/// </summary>
	public class ResultPurchase : ResultIab
	{
		public IabPurchase iabPurchase;
		public ResultPurchase( IabResult r, IabPurchase p) : base(r)
		{
			this.iabPurchase = p;
		}
	}

	public class ResultInventory : ResultIab
	{
		public IabInventory iabInventory;
		public ResultInventory( IabResult r, IabInventory i) : base(r)
		{
			this.iabInventory = i;
		}
	}

	/// <summary>
	/// Does not override HasError, which stays false. Callers must read isSucceed and isLicensed
	/// instead.
	/// </summary>
	public class ResultLicenseCheck : Result
	{
		public bool isSucceed;
		public bool isLicensed;
		public ResultLicenseCheck( bool succeed, bool licensed )
		{
			this.isSucceed = succeed;
			this.isLicensed = licensed;
		}
	}

	private void Awake()
	{
		Instance = this;
	}

	public void Start()
	{
		mIabHelper = this.gameObject.GetComponent<AppMarketHelper> ();

		if ( PlayerPrefs.HasKey( KEY_PAYLOAD ) ) {
			mPayload = PlayerPrefs.GetString( KEY_PAYLOAD );
		}
		else {
			mPayload = Guid.NewGuid().ToString();
		}

		// A missing helper is only logged. Later requests would then fail on the null Iab
		// reference.
		if ( mIabHelper == null ) {
			Debug.LogError( "IabHelper not found" );
		}
		IsReady = true;
	}

	// Update is called once per frame
	void Update () {
	}
		

	/// <summary>
	/// NPKEYの文字確認
	/// </summary>
	bool ValidatePubKey() {
		Debug.Log( "ValidatePubKey" );
		// Accepts one or more ASCII letters, digits, underscores, '+' or '/', since ECMAScript
		// mode makes \w ASCII-only. Any other character, such as whitespace, fails.
		if ( Base64PubKey.Length == 0 ) {
			Debug.Log( "Base64PubKey is empty." );
			return false;
		}
		if ( !Regex.Match( Base64PubKey, "^[\\w\\+/]+$", RegexOptions.ECMAScript ).Success ) {
			Debug.Log( "Base64PubKey is invalid." );
			return false;
		}
		return true;
	}

	/// <summary>
	/// 商品IDの文字列チェック
	/// </summary>
	/// <returns><c>true</c>, if item identifier was validated, <c>false</c> otherwise.</returns>
	/// <param name="itemId">Item identifier.</param>
	bool ValidateItemId( string itemId )
	{
		Debug.Log( "ValidateItemId" );
		// Ids may only hold ASCII letters, digits, underscores and hyphens: "coin_100-a" passes
		// and "coin.100" fails. A null id throws at the Length check.
		if ( itemId.Length == 0 ) {
			Debug.Log( "ItemId is empty." );
			return false;
		}
		if ( !Regex.Match( itemId, "^[\\w\\-]+$", RegexOptions.ECMAScript ).Success ) {
			Debug.Log( "ItemId is invalid." );
			return false;
		}
		return true;
	}

	/// <summary>
	/// NPKEY検証、公開鍵を取得
	/// </summary>
	public void SetUp(System.Action<Result> callback)
	{
		callbackTemp = callback;
		SetUp();
	}

	/// <summary>
	/// NPKEY検証、公開鍵を取得
	/// </summary>
	public void SetUp()
	{
		Debug.Log( "OnClickSetUp" );
		// On a bad key this returns without calling the helper, so the callback stored by the
		// overload never runs.
		if( !ValidatePubKey() ) {
			return; 
		}
		this.Iab.SetUp( this, this.Base64PubKey ); //初期セットアップ
	}
		
	/// <summary>
	/// Billing初期化
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void InitBilling(System.Action<Result> callback)
	{
		callbackTemp = callback;
		InitBilling();
	}

	/// <summary>
	/// Billing初期化
	/// </summary>
	public void InitBilling()
	{
		Debug.Log( "OnClickInitBilling" );
		if( !ValidatePubKey() ) {
			return; 
		}
		this.Iab.InitBilling();
	}


	/// <summary>
	/// 認証キー初期化
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void InitLicense(System.Action<Result> callback)
	{
		callbackTemp = callback;
		InitLicense();
	}

	/// <summary>
	/// 認証キー初期化
	/// </summary>
	public void InitLicense()
	{
		Debug.Log( "OnClickInitLicense" );
		if( !ValidatePubKey() ) {
			return; 
		}
		this.Iab.InitLicense( "ServerManagedPolicy" );
	}



	/// <summary>
	/// 在庫取得
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void QueryInventory( System.Action<Result> callback)
	{
		callbackTemp = callback;
		QueryInventory();
	}

	/// <summary>
	/// 在庫取得
	/// </summary>
	public void QueryInventory()
	{
		Debug.Log( "OnClickQueryInventory" );
		// Not validated. The answer arrives in OnIabQueryInventoryFinished.
		this.Iab.QueryInventory();
	}


	/// <summary>
	/// Sku 配列から商品情報取得
	/// </summary>
	/// <param name="itemIds">Item identifier.</param>
	/// <param name="callback">Callback.</param>
	public void QuerySKUDetails(string[] itemIds, System.Action<Result> callback)
	{
		callbackTemp = callback;
		QuerySKUDetails(itemIds);
	}

	/// <summary>
	/// Sku 配列から商品情報取得
	/// </summary>
	/// <param name="itemIds">Item identifier.</param>
	public void QuerySKUDetails(string[] itemIds)
	{
		Debug.Log( "OnClickQuerySKUDetails" );

		// The array is passed unchecked, unlike single-item requests.
		this.Iab.QuerySkuDetails( itemIds);
	}

	/// <summary>
	/// 購入処理
	/// </summary>
	/// <param name="itemId">Item identifier.</param>
	/// <param name="callback">Callback.</param>
	public void LaunchPurchaseFlow(string itemId, System.Action<Result> callback){
		callbackTemp = callback;
		LaunchPurchaseFlow(itemId);
	}
		
	/// <summary>
	/// 購入処理
	/// </summary>
	/// <param name="itemId">Item identifier.</param>
	public void LaunchPurchaseFlow(string itemId)
	{
		Debug.Log( "OnClickLaunchPurchaseFlow" );
		if( !ValidateItemId( itemId ) ) {
			return;
		}
		// Every purchase in a run carries the same mPayload.
		this.Iab.LaunchPurchaseFlow( itemId, mPayload );
	}
		
	/// <summary>
	/// サブスキプション購入処理
	/// </summary>
	/// <param name="itemId">Item identifier.</param>
	/// <param name="callback">Callback.</param>
	public void LaunchSubscriptionPurchaseFlow(string itemId, System.Action<Result> callback){
		callbackTemp = callback;
		LaunchSubscriptionPurchaseFlow(itemId);
	}


	/// <summary>
	/// サブスキプション購入処理
	/// </summary>
	/// <param name="itemId">Item identifier.</param>
	public void LaunchSubscriptionPurchaseFlow(string itemId)
	{
		Debug.Log( "OnClickLaunchSubscriptionPurchaseFlow" );
		if( !ValidateItemId( itemId ) ) {
			return;
		}
		this.Iab.LaunchSubscriptionPurchaseFlow( itemId, mPayload);
	}

	/// <summary>
	/// Consume
	/// </summary>
	/// <param name="itemId">Item identifier.</param>
	/// <param name="callback">Callback.</param>
	public void Consume(string itemId, System.Action<Result> callback){
		callbackTemp = callback;
		Consume(itemId);
	}

	/// <summary>
	/// Consume
	/// </summary>
	/// <param name="itemId">Item identifier.</param>
	public void Consume(string itemId)
	{
		Debug.Log( "OnClickConsume" );

		if( !ValidateItemId( itemId ) ) {
			return;
		}

		this.Iab.Consume( itemId );
	}

	public void CheckLicense(System.Action<Result> callback){
		callbackTemp = callback;
		CheckLicense();
	}

	public void CheckLicense()
	{
		Debug.Log( "OnClickCheckLicense" );
		this.Iab.CheckLicense();
	}

// 各イベントの結果
	public void OnAppMarketSetupFinished() {
		// Setup success and license-init success both reach the callback as a plain Result with no
		// error.
		Debug.Log ("OnAppMarketSetupFinished");
		if(callbackTemp != null){
			callbackTemp(new Result());
		}
	}

	public void OnAppMarketError(string action,string message) {
		Debug.Log( "OnAppMarketError " + action + ", " + message);
		if(callbackTemp != null){
			// SDK errors become a Result holding an Error, so HasError is true and GetErrorMsg
			// gives action and message.
			callbackTemp(new Result(new Error(action, message)));
		}
	}

	public void OnInitBIllingFinished( IabResult result ) {
		Debug.Log( "OnInitBIllingFinished " + result );
		if(callbackTemp != null){
			callbackTemp(new ResultIab(result));
		}
	}

	public void OnIabQuerySkuDetailsFinished( IabResult result, Dictionary<string, IabSkuDetails> skuDetailsDictionary ) {
		Debug.Log( "OnAppMarketSetupFinished " + result + ", " + skuDetailsDictionary );
		if(callbackTemp != null){
			callbackTemp(new ResultSkuDetails(result, skuDetailsDictionary));
		}
	}

	public void OnInitLicenseFinished() {
		Debug.Log( "OnInitLicenseFinished" );
		if(callbackTemp != null){
			callbackTemp(new Result());
		}
	}

	public void OnLicenseCheckFinished( bool isSucceed, bool isLicensed ) {
		Debug.Log( "OnLicenseCheckFinished " + isSucceed + ", " + isLicensed );
		if(callbackTemp != null){
			// HasError is false here even when isSucceed is false, so the flags carry the outcome.
			callbackTemp(new ResultLicenseCheck(isSucceed, isLicensed));
		}
	}

	public void OnIabQueryInventoryFinished( IabResult result, IabInventory inventory ) {
		Debug.Log( "OnIabQueryInventoryFinished " + result + ", " + inventory );
		if(callbackTemp != null){
			callbackTemp(new ResultInventory(result, inventory));
		}
	}

	public void OnIabPurchaseFinished( IabResult result, IabPurchase purchase ) {
		Debug.Log( "OnIabPurchaseFinished " + result + ", " + purchase );
		if(callbackTemp != null){
			// Purchases, subscriptions and consumption all yield a ResultPurchase, so the callback
			// cannot tell them apart by type.
			callbackTemp(new ResultPurchase(result, purchase));
		}
	}

	public void OnIabSubscriptionPurchaseFinished( IabResult result, IabPurchase purchase ) {
		Debug.Log( "OnIabSubscriptionPurchaseFinished " + result + ", " + purchase );
		if(callbackTemp != null){
			callbackTemp(new ResultPurchase(result, purchase));
		}
	}

	public void OnIabConsumeFinished( IabResult result, IabPurchase purchase ) {
		Debug.Log( "OnIabConsumeFinished " + result + ", " + purchase );
		if(callbackTemp != null){
			callbackTemp(new ResultPurchase(result, purchase));
		}
	}

	public void OnIabError( string action, string message ) {
		Debug.Log( "OnIabError " + action + ", " + message );
		if(callbackTemp != null){
			// Same shape as OnAppMarketError, so both kinds of error look alike to the callback.
			callbackTemp(new Result(new Error(action, message)));
		}
	}
}
