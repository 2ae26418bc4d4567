/*
 * Wraps the Noah SDK singleton for the game. Init stores this component as the shared static
 * instance and hooks the connect callback. The static entry points (Commit, SetUserID, ShowBanner,
 * HideBanner, OpenOffer, Delete) then forward to Noah.Instance, mostly through short coroutine
 * delays. Each SDK reply is a Hashtable whose "result" entry is parsed to an int and mapped by
 * Noah.ConvertResultState; UNCONNECT, and for some calls FAILURE, triggers a bounded retry tracked
 * by a per-operation counter. A successful connect chains into a commit and, when rewards are
 * pending, the reward view; static methods return early or a fallback value until Init has run.
 */
using UnityEngine;
using System.Collections;
using NoahUnity;
using Common;
using Debug = Common.Debug;

// Noahの挙動を制御するスクリプトです
[RequireComponent (typeof(NoahHandler))]
public class NoahController : MonoBehaviour {
    /// <summary>
    /// Set only in Init. While it is null every static method returns early or a fallback, because
    /// the coroutines and retry counters live on this component.
    /// </summary>
    protected static NoahController instance;

    /// <summary>
    /// バナーが開かれているか
    /// </summary>
    protected bool isBannerOpened = false;

    /// <summary>
    /// 接続リトライ回数
    /// </summary>
    protected int retryCount = 0;

    /// <summary>
    /// Commitのリトライ回数
    /// </summary>
    protected int commitRetryCount = 0;

    /// <summary>
    /// バナー表示のリトライ回数
    /// </summary>
    protected int bannerRetryCount = 0;

    /// <summary>
    /// ユーザーのID
    /// </summary>
    protected int userId = -1;

    /// <summary>
    /// ユーザーID登録のリトライ回数
    /// </summary>
    protected int guidRetryCount = 0;

    /// <summary>
    /// 特典表示のリトライ回数
    /// </summary>
    protected int rewardRetryCount = 0;

    /// <summary>
    /// Noahからのコールバック取得
    /// </summary>
    public void Init () {
        // 初期化
        retryCount = 0;
        // Init must be called before any static method has an effect. It also resets the connect
        // retry budget.
        instance = this;
        isBannerOpened = false;

        // コールバック設定
        Noah.Instance.connectCallback = OnNoahConnect;
    }

    // Use this for initialization
    void Start () {
        
    }
    
    // Update is called once per frame
    void Update () {
    }
    
    /// <summary>
    /// ポーズ状態が解除された時の処理
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
        // Only the resume branch (pauseStatus false) does work; going into pause leaves every
        // field as it is.
        if(pauseStatus){
        } else {
            // バナーを開きたいなら
            if(isBannerOpened){
                // ShowBanner sets isBannerOpened again and resets bannerRetryCount, so a banner
                // that was open before the pause comes back with a fresh budget of ten retries.
                ShowBanner(0.1f);        // ポーズ解除からバナー表示するので少し待つ
            } else {
                HideBanner();           // コールしておかないと画像が残る
            }
            // noah利用時のユーザーID登録を行う
            if(userId != -1) {
                // userId stays -1 until SetUserID is first called, so only a registered ID is sent
                // again on resume.
                SetUserID(userId);
            }

            // 接続リトライカウントを初期化
            retryCount = 0;
        }
    }
    
    /// ----------------------------------------------------------------------
    /// 接続関連のメソッド
    /// ----------------------------------------------------------------------

    /// <summary>
    /// noah接続時に呼ばれます。
    /// </summary>
    void OnNoahConnect(System.Collections.Hashtable hashTable) {
        // ハッシュテーブルが取得できなかった時の対策
        if(hashTable == null) {
            // A null reply is ignored and schedules no retry.
            return;
        }

        bool isRetry = false;
        
        // 接続の結果取得
        string result = hashTable["result"].ToString();
        // The integer result code is mapped to Noah.ResultState. Only UNCONNECT and FAILURE mark
        // the call for retry; every other state ends the attempt.
        switch(Noah.ConvertResultState(int.Parse(result))) {
        case Noah.ResultState.UNCONNECT:
            Debug.Log("OnNoahConnect:Unconnected");
            isRetry = true;
            break;
        case Noah.ResultState.FAILURE:
            // 接続失敗
            Debug.Log("OnNoahConnect:Failure");
            isRetry = true;
            break;
        case Noah.ResultState.SUCCESS:
            // 接続成功時
            Debug.Log("OnNoahConnect:Success");
            // commit
            NoahController.Commit();

            // 特典判定
            if(Noah.Instance.GetRewardNum() > 0){
                // Opens the reward view 0.1 s later, but only when the SDK reports at least one
                // pending reward.
                CheckReward(0.1f);
            }

            break;
        default:
            break;
        }

        // リトライ判定
        if(isRetry && retryCount<3){
            // retryCount starts at 0 and is reset in Init and on resume, so a run of failures
            // triggers at most three reconnects (at counts 0, 1, 2). Connect is given null for its
            // callback argument, while Init has assigned OnNoahConnect to connectCallback.
            Debug.Log("OnNoahConnect:Retry");
            Noah.Instance.Connect(NoahHandler.consumer_key, NoahHandler.secret_key, NoahHandler.action_id, null);
            retryCount++;
        }
    }

    /// ----------------------------------------------------------------------
    /// Commit関連のメソッド
    /// ----------------------------------------------------------------------

    /// <summary>
    /// noahの送信を行います
    /// </summary>
    public static void Commit() {
        if(instance == null){
            return;
        }
        // Each public Commit starts a fresh retry budget. Retries from OnCommit call CommitM
        // directly, so the count keeps growing across them.
        instance.commitRetryCount = 0;
        instance.CommitM();
    }

    protected void CommitM() {
        // The send is deferred 0.1 s by a coroutine on this component, which is why Commit needs a
        // live instance.
        StartCoroutine(CommitDelay(0.1f));
    }

    protected IEnumerator CommitDelay(float sec){
        yield return new WaitForSeconds(sec);
        
        // データ送信
        Noah.Instance.Commit(NoahHandler.action_id, OnCommit);
    }

    /// <summary>
    /// noahの送信が完了したときに呼ばれます。
    /// </summary>
    protected void OnCommit(System.Collections.Hashtable hashTable) {
        if(hashTable == null){
            return;
        }
        
        // 結果の表示
        string result = hashTable["result"].ToString();
        // action_id is used only in the log lines below.
        string actionId = hashTable["action_id"].ToString();

        bool isRetry = false;
        switch(Noah.ConvertResultState(int.Parse(result))) {
        case Noah.ResultState.UNCONNECT:
            // 未接続状態ならリトライ
            Debug.Log("OnNoahCommit:Unconnected actionId:"+actionId);
            isRetry = true;
            break;
        case Noah.ResultState.FAILURE:
            // 接続失敗
            Debug.Log("OnNoahCommit:Failure actionId:"+actionId);
            isRetry = true;
            break;
        case Noah.ResultState.SUCCESS:
            Debug.Log("OnNoahCommit:Success actionId:"+actionId);
            break;
        // COMMITOVER is logged but, like SUCCESS, not retried.
        case Noah.ResultState.COMMITOVER:
            Debug.Log("OnNoahCommit:CommitOver actionId:"+actionId);
            break;
        default:
            break;
        }

        // Allows two retries after the first send: failures at counts 0 and 1 resend, and at count
        // 2 the chain stops, so one public Commit makes at most three sends.
        if(isRetry && commitRetryCount<2){
            CommitM();
            commitRetryCount++;
        }
    }

    /// ----------------------------------------------------------------------
    /// ユーザーID登録に関するメソッド
    /// ----------------------------------------------------------------------

    /// <summary>
    /// noahにユーザーidを送信する
    /// ユーザーと環境で1度だけ行う
    /// </summary>
    public static void SetUserID(int userId_) {
        if(instance == null){
            return;
        }
        // The ID is kept so that OnApplicationPause can send it again after resume and retries
        // send the same value.
        instance.userId = userId_;
        instance.guidRetryCount = 0;
        instance.StartCoroutine(instance.SetUserIDDelay(userId_, 0.1f));
    }
    
    protected IEnumerator SetUserIDDelay(int userId_, float sec){
        yield return new WaitForSeconds(sec);
        // Sends the stored userId as a decimal string, and the reply goes to OnSetGUID on the
        // shared instance.
        Noah.Instance.SetGUID(userId.ToString(), instance.OnSetGUID);
    }
    
    /// <summary>
    /// noahIDの送信結果が受け取れる
    /// </summary>
    protected void OnSetGUID(System.Collections.Hashtable hash) {
        if(hash == null){
            return;
        }

        // 結果の表示
        string result = hash["result"].ToString();
        
        switch(Noah.ConvertResultState(int.Parse(result))) {
        case Noah.ResultState.UNCONNECT:
            // 未接続状態ならリトライ
            Debug.Log("OnSetGUID:Unconnected");
            // Only UNCONNECT is retried, up to three more times after 0.1 s each; FAILURE is only
            // logged.
            if(guidRetryCount<3){
                StartCoroutine(SetUserIDDelay(userId, 0.1f));
                guidRetryCount++;
            }
            break;
        case Noah.ResultState.FAILURE:
            // 接続失敗
            Debug.Log("OnSetGUID:Failure");
            break;
        case Noah.ResultState.SUCCESS:
            // 接続成功
            Debug.Log("OnSetGUID:Success");
            break;
        }
    }
    
    /// ----------------------------------------------------------------------
    /// 広告表示に関するメソッド
    /// ----------------------------------------------------------------------
    
    /// <summary>
    /// 画面のインチ数を取得する
    /// </summary>
    protected float GetInch(){
        // The pixel sizes are divided by dots per inch to get inches. For example, 1080x1920 at
        // 320 dpi gives 3.375 and 6.0 inches, and a diagonal of about 6.88.
        float x = Screen.width/Screen.dpi;
        float y = Screen.height/Screen.dpi;
        return Mathf.Sqrt(x*x+y*y); // インチ = sqrt(横^2+縦^2)
    }

    /// <summary>
    /// デバッグ実行状態の取得
    /// </summary>
    public static string GetDebugMode(){
        if(instance == null){
            return "No instance";
        }
        return Noah.Instance.GetDebugMode().ToString();
    }

    /// <summary>
    /// 広告バナーを表示する
    /// </summary>
    public static void ShowBanner(float sec = 0f){
        if(instance == null){ return; }
        // isBannerOpened records the request, not a confirmed display. OnApplicationPause uses it
        // to choose between showing the banner again and closing it.
        instance.isBannerOpened = true;
        instance.bannerRetryCount = 0;
        instance.ShowBannerM(sec);
    }

    public void ShowBannerM(float sec = 0f){
        // The coroutine is started by method name so that HideBanner's
        // StopCoroutine("ShowBannerDelay") can cancel a pending delayed show. Unity stops a
        // coroutine by string only when it was started by string.
        StartCoroutine("ShowBannerDelay", sec);
    }

    /// <summary>
    /// 広告バナーを終了する
    /// </summary>
    public static void HideBanner(){
        if(instance == null){ return; }
        instance.isBannerOpened = false;
        // Cancels any show still waiting out its delay before closing, so a show that is still
        // pending does not reopen the banner after a hide.
        instance.StopCoroutine("ShowBannerDelay");
        Noah.Instance.CloseBanner();
    }

    /// <summary>
    /// 広告バナーを表示する
    /// </summary>
    protected IEnumerator ShowBannerDelay(float sec){
        Debug.Log("ShowBannerDelay");
        yield return new WaitForSeconds(sec);

        Noah.Instance.SetOfferWebViewOrientation(Noah.Orientation.PORTRAIT);
        // The default is the 320x50 banner. Screens whose GetInch diagonal exceeds 6.5, such as
        // the 6.88-inch example, get 600x100.
        Noah.BannerSize size = Noah.BannerSize.SC_320_50;
        if(instance.GetInch() > 6.5f){
            size = Noah.BannerSize.SC_600_100;
        }
        // (size, left, top, callback)
        Noah.Instance.ShowBannerView(size,0,0, OnShowBanner);
    }

    /// <summary>
    /// バナー表示の結果通知
    /// </summary>
    protected void OnShowBanner(System.Collections.Hashtable hash){
        if(hash == null){ return; }

        // 結果の表示
        string result = hash["result"].ToString();
        
        bool isRetry = false;
        switch(Noah.ConvertResultState(int.Parse(result))) {
        case Noah.ResultState.UNCONNECT:
            // 未接続状態ならリトライ
            UnityEngine.Debug.Log("OnShowBanner:Unconnected");
            isRetry = true;
            break;
        case Noah.ResultState.FAILURE:
            // 接続失敗
            UnityEngine.Debug.Log("OnShowBanner:Failure");
            isRetry = true;
            break;
        case Noah.ResultState.SUCCESS:
            // 接続成功
            UnityEngine.Debug.Log("OnShowBanner:Success");
            break;
        case Noah.ResultState.OK:
            // OK
            UnityEngine.Debug.Log("OnShowBanner:Ok");
            break;
        case Noah.ResultState.CLOSE:
            // CLOSE
            UnityEngine.Debug.Log("OnShowBanner:Close");
            break;
        case Noah.ResultState.CHANGE:
            // CHANGE
            UnityEngine.Debug.Log("OnShowBanner:Change");
            break;
        default:
            break;
        }

        // Banner shows get the largest retry budget: up to ten retries at 0.1 s on UNCONNECT or
        // FAILURE. OK, CLOSE and CHANGE are only logged.
        if(isRetry && bannerRetryCount<10){
            ShowBannerM(0.1f);
            bannerRetryCount++;
        }
    }

    /// <summary>
    /// oファーを表示するか判定する
    /// </summary>
    public static bool IsOfferActivated() {
        if(instance == null){
            return false;
        }
        return Noah.Instance.GetOfferFlag();
    }

    /// <summary>
    /// オファーページを開く
    /// </summary>
    public static void OpenOffer(int userId){
        if(instance == null){ return; }

        Noah.Instance.SetOfferWebViewOrientation(Noah.Orientation.PORTRAIT);

        // The userId argument is sent as a string and is separate from the stored userId field.
        // The callback is null, so no result is handled here.
        Noah.Instance.OfferGlobalOrientation(userId.ToString(), null);
    }
    
    /// ----------------------------------------------------------------------
    /// 特典メソッド
    /// ----------------------------------------------------------------------

    protected void CheckReward(float delay = 0f){
        // Resets the reward retry budget before the first delayed show. It is called from
        // OnNoahConnect after a successful connect.
        instance.rewardRetryCount = 0;
        instance.StartCoroutine(instance.ShowRewardViewDelay(delay));
    }

    protected IEnumerator ShowRewardViewDelay(float sec){
        yield return new WaitForSeconds(sec);
        Debug.Log("ShowRewardView");

        Noah.Instance.ShowRewardView(0,0, OnShowRewardView);
    }

    private void OnShowRewardView(System.Collections.Hashtable hashTable)
    {
        if(hashTable == null){ return; }
        
        string result = hashTable["result"].ToString();
        Noah.ResultState retState = Noah.ConvertResultState(int.Parse(result));
        switch(retState)
        {
        case Noah.ResultState.UNCONNECT:
            // Only UNCONNECT retries, at most three times. Every result falls through to the log
            // line below.
            if(rewardRetryCount<3){
                StartCoroutine(ShowRewardViewDelay(0.1f));
                rewardRetryCount++;
            }
            break;
        case Noah.ResultState.FAILURE:
            break;
        case Noah.ResultState.SUCCESS:
            break;
        default:
            break;
        }

        Debug.Log("OnShowRewardView:" + result);
    }

    public static void Delete(){
        if(instance == null){
            return;
        }
        Debug.Log("Delete noah deta");
        // Asks the SDK to delete its data. OnDelete only logs the state it reports.
        Noah.Instance.Delete(instance.OnDelete);
    }

    private void OnDelete(System.Collections.Hashtable hashTable)
    {
        if(hashTable == null){ return; }
         
        string result = hashTable["result"].ToString();
        switch(Noah.ConvertResultState(int.Parse(result))){
        case Noah.ResultState.UNCONNECT:
            break;
        case Noah.ResultState.FAILURE:
            break;
        case Noah.ResultState.SUCCESS:
            break;
        default:
            break;
        }
        Debug.Log("OnDelete\n"+Noah.ConvertResultState(int.Parse(result)));
    }
}
