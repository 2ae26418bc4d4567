/*
 * Runs the title screen and starts the login. Start clears caches, loaded bundles and a one-time
 * download cache, picks a screen resolution, sets panel visibility by environment and loads the
 * saved login data. A UserID of -1 means the device has no account yet. Tapping the title plays a
 * sound and then calls StartLogin after a short delay. StartLogin either creates a new user or
 * logs in the existing one, then loads the Menu scene. The user-key dialog transfers an account
 * from the server by writing the returned ID and device key to PlayerPrefs, where the next login
 * reads them.
 */
using Common;
using Data;
using Network;
using Sound;
using System;
using System.IO;
using UnityEngine;

namespace Menu
{
  public class TitleController : MonoBehaviour
  {
    /// <summary>
    /// Filled by LoadLoginData in Start and replaced by DeleteUserData. UserID -1 in it sends
    /// StartLogin down the new-user path.
    /// </summary>
    protected UserLoginData loginData;
    public UILabel userIDLabel;
    public ProlougeController prolouge;
    public UILabel serverUrlLabel;
    public UILabel versionLabel;
    public UIPanel debugPanel;
    public UIPanel testUserPanel;
    /// <summary>
    /// Set once StartLogin has begun the scene load. Together with waiting, it makes OnTapTitle
    /// ignore further taps.
    /// </summary>
    protected bool waitForServer;
    private Animator animator;
    public GameObject pressStart;
    public GameObject subMenuObj;
    public Animator subMenuAnimator;
    public GameObject themeBgm;
    public GameObject[] soundEffect;
    protected GameObject themeBgmIns;
    public GameObject noahPrefab;
    /// <summary>
    /// Set at the end of Start so the theme BGM starts from the first Update rather than inside
    /// Start.
    /// </summary>
    protected bool willPlayBGM;
    protected bool waiting;
    public UISprite userIDDialog;
    public UILabel userIDValLabel;
    public UISprite debugServerUrlDialog;
    public UILabel debugServerUrlLabel;
    public UISprite userKeyDialog;
    public UILabel userKeyValLabel;
    public UIPanel uiGuard;
    public UIPanel okDialog;
    public YesNoDialogController yesnoDialog;

    public void OnEndAnimation(string next = "")
    {
    }

    private void Awake()
    {
      // With vSync off, the targetFrameRate of 60 set in Start decides the frame rate.
      QualitySettings.vSyncCount = 0;
      LocalizeManager.InitLocalization();
    }

    private void Update()
    {
      // PlayBgm runs only once, because the flag is cleared right after and only Start sets it.
      if (!this.willPlayBGM)
        return;
      this.PlayBgm();
      this.willPlayBGM = false;
    }

    private void Start()
    {
      Application.targetFrameRate = 60;
      if (this.prolouge != null)
        this.prolouge.gameObject.SetActive(false);
      // One-time cleanup guarded by a PlayerPrefs flag. The download cache and AssetLoader's file
      // list are cleared only on a launch that lacks the flag, which is then set so later launches
      // skip this.
      if (PlayerPrefs.GetInt("Asset_1.3_Removed", 0) == 0)
      {
        Caching.CleanCache();
        AssetLoader.ClearFileList();
        PlayerPrefs.SetInt("Asset_1.3_Removed", 1);
      }
      // The Noah object is created and initialised only if no object with that name exists, so a
      // later Start does not make a duplicate.
      if (GameObject.Find("Noah") == null)
      {
        GameObject noah = UnityEngine.Object.Instantiate<GameObject>(this.noahPrefab);
        noah.name = "Noah";
        noah.GetComponent<NoahController>().Init();
      }
      NoahController.ShowBanner(0.1f);
      UnityEngine.Debug.Log("NoahDebug:" + (object) NoahController.GetDebugMode());
      ExceptionHandler.Activate();
      // Drops the loading singleton, the unit, unit icon and item icon caches, and the loaded
      // asset bundles, so the title starts with these empty.
      AutoloadSingleton<LoadingController>.DestoryInstance();
      CacheManager<Chara.UnitCache, GameObject>.RemoveAll();
      CacheManager<Chara.UnitIconCache, Texture>.RemoveAll();
      CacheManager<Item.ItemIconCache, Texture>.RemoveAll();
      AssetLoader.UnloadAsserBundles();
      AnalyticsTracker.TrackAppview("Title");
      // Downscales to the saved height, capped at 1280. A 1080x1920 screen with the default 1280
      // gives scale 1280/1920 ≈ 0.667 and a 720x1280 fullscreen resolution. A saved height at or
      // above the screen height gives a scale of 1 or more and no change.
      int resolutionHeight = PlayerPrefs.GetInt("ScreenResolutionHeight", 1280);
      float scale = (float) resolutionHeight / Screen.height;
      if ((double) scale * Screen.height > 1280.0)
        scale = 1280f / Screen.height;
      if ((double) scale < 1.0)
        Screen.SetResolution((int) ((double) Screen.width * scale), (int) ((double) Screen.height * scale), true);
      Input.multiTouchEnabled = false;
      // The debug panel is shown only in development builds, while the test-user panel is
      // activated in both branches.
      if (Define.Environment == Define.EnvironmentType.Deveropment)
      {
        this.debugPanel.gameObject.SetActive(true);
        this.testUserPanel.gameObject.SetActive(true);
      }
      else
      {
        this.debugPanel.gameObject.SetActive(false);
        this.testUserPanel.gameObject.SetActive(true);
      }
      this.waitForServer = false;
      this.waiting = false;
      // Login data must be loaded before the following lines, which read and write its UserData.
      this.LoadLoginData();
      this.loginData.UserData.VersionName = GlobalConfig.BuildVersionStr;
      // A known user ID is passed to the table manager, analytics and NoahController before any
      // login starts.
      if (this.loginData.UserData.UserID != -1)
      {
        Table.TableManager.SetUserID(this.loginData.UserData.UserID);
        AnalyticsTracker.SetUserID(this.loginData.UserData.UserID);
        NoahController.SetUserID(this.loginData.UserData.UserID);
      }
      this.loginData.UserData.DebugFixDate = string.Empty;
      this.willPlayBGM = true;
      this.UpdateUI();
    }

    /// <summary>
    /// Tries sources in order and stops at the first that works: the encrypted file, its "_back"
    /// copy, the SavedUserID PlayerPrefs entry written by an account transfer, then the plain file.
    /// Decryption errors are only logged so the next source is tried. If no source is found, UserID
    /// is -1.
    /// </summary>
    protected void LoadLoginData()
    {
      this.loginData = new UserLoginData(null, null);
      this.loginData.UserData = new UserData(null, null);
      if (File.Exists(Define.UserDataPathCrypto))
      {
        try
        {
          this.loginData.LoadWithDecrypt(Define.UserDataPathCrypto, Define.UserDataCryptKey);
          return;
        }
        catch (Exception ex)
        {
          Common.Debug.LogError(ex.Message);
        }
      }
      string backupPath = Define.UserDataPathCrypto + "_back";
      if (File.Exists(backupPath))
      {
        try
        {
          this.loginData.LoadWithDecrypt(backupPath, Define.UserDataCryptKey);
          return;
        }
        catch (Exception ex)
        {
          Common.Debug.LogError(ex.Message);
        }
      }
      int savedUserID = PlayerPrefs.GetInt("SavedUserID", -1);
      if (savedUserID != -1)
        this.loginData.UserData.UserID = savedUserID;
      else if (File.Exists(Define.UserDataPath))
        this.loginData.Load(Define.UserDataPath);
      else
        this.loginData.UserData.UserID = -1;
    }

    protected void UpdateUI()
    {
      string environmentName = string.Empty;
      // Production shows no suffix, while the other listed environments append a short tag after
      // the user ID.
      if (Define.Environment != Define.EnvironmentType.Production)
      {
        if (Define.Environment == Define.EnvironmentType.Deveropment)
          environmentName = "Dev";
        else if (Define.Environment == Define.EnvironmentType.Testing)
          environmentName = "Test";
        else if (Define.Environment == Define.EnvironmentType.Staging)
          environmentName = "Stg";
      }
      this.userIDLabel.text = "UserID:" + this.loginData.UserData.UserID.ToString() + " " + environmentName;
      // BuildVersionStr needs at least three dot-separated parts, or indexing versionParts throws.
      // Parts a, b, c with build number N show "Ver. a.b.c (N)".
      string[] versionParts = GlobalConfig.BuildVersionStr.Split(".".ToCharArray());
      this.versionLabel.text = string.Format("Ver. {0}.{1}.{2} ({3})", versionParts[0], versionParts[1], versionParts[2], Define.BuildNumber);
      // The URL label is optional; without it the method ends after the version label.
      if (this.serverUrlLabel == null)
        return;
      this.serverUrlLabel.text = "URL:" + Define.ServerURL;
    }

    public void OnTapTitle()
    {
      // In the testing environment a device without a user ID must first get one through the
      // user-key dialog, so the tap only shows an error.
      if (Define.Environment == Define.EnvironmentType.Testing && this.loginData.UserData.UserID == -1)
      {
        this.ShowOKDialog("Error", string.Format("UserKeyを入力して下さい{0}Please enter UserKey to get your UserID", Environment.NewLine));
      }
      else
      {
        NoahController.HideBanner();
        // Ignores taps while a login is pending. waiting is set just below and never cleared in
        // this class, and waitForServer is set once StartLogin runs.
        if (this.waitForServer || this.waiting)
          return;
        this.waiting = true;
        this.PlaySe(1);
        // StartLogin is invoked by name 0.4 s after the sound effect, so renaming that method
        // breaks this call.
        this.Invoke("StartLogin", 0.4f);
      }
    }

    public void StartLogin()
    {
      NoahController.HideBanner();
      // For a device with no account, a new user is created. Its callback saves the data encrypted
      // before logging in, and passes true for the last argument only when a prolouge object is
      // assigned.
      if (this.loginData.UserData.UserID == -1)
      {
        if (this.prolouge != null)
          this.prolouge.gameObject.SetActive(true);
        NewUserCreate.Create(this.loginData, data =>
        {
          data.SaveWithEncrypt(Define.UserDataPathCrypto, Define.UserDataCryptKey);
          LoginController.Login(data, true, this.prolouge != null);
          AutoloadSingleton<NewUserCreate>.DestoryInstance();
        });
        LoadingController.SetTransferData("NewUserLogin");
        AnalyticsTracker.StartPerfCounter("NewUserLogin");
      }
      else
      {
        // After an account transfer the device key is held only in PlayerPrefs, so it fills an
        // empty DeviceKey before logging in.
        if (this.loginData.UserData.DeviceKey == string.Empty)
          this.loginData.UserData.DeviceKey = PlayerPrefs.GetString("TransferredUserDeviceKey", string.Empty);
        LoginController.Login(this.loginData, true, false);
        // If an encrypted battle file exists, the transfer data for the next scene marks the login
        // as a battle continuation.
        LoadingController.SetTransferData(File.Exists(Define.BattleDataPathCrypto) ? "ContinueBattle" : "FirstLogin");
        AnalyticsTracker.StartPerfCounter("TitleLogin");
      }
      // Both paths end by loading the Menu scene with an asset check and marking the login as
      // pending.
      LoadingController.LoadLevel("Menu", LoadingController.LoadingOption.LoginWithAssetCheck);
      LoadingController.SetLabel("Logging in...");
      this.waitForServer = true;
    }

    public void OnAnimationStartEnd()
    {
    }

    private void PlayBgm()
    {
      SoundManager.SetVolumeFromPref();
      this.themeBgmIns = UnityEngine.Object.Instantiate<GameObject>(this.themeBgm);
      this.themeBgmIns.GetComponent<BGMController>().PlaySound(0.0f, 0.0f, 0.0f);
    }

    private void StopBgm(float fadeTime = 0.0f)
    {
      // Stops with the given fade and destroys the instance 0.1 s after the fade ends. The field
      // is cleared at once, so a second call does nothing.
      if (this.themeBgmIns == null)
        return;
      this.themeBgmIns.GetComponent<BGMController>().StopSound(0.0f, fadeTime);
      UnityEngine.Object.Destroy(this.themeBgmIns, fadeTime + 0.1f);
      this.themeBgmIns = null;
    }

    private void PlaySe(int index)
    {
      // index must be within soundEffect; OnTapTitle uses index 1.
      SoundManager.PlaySE(this.soundEffect[index]);
    }

    /// <summary>
    /// Recursively deletes the local data folder, then resets the in-memory login data to an
    /// account-less state. UserID becomes -1 and is also written to SavedUserID, and the version
    /// name is set again as Start does.
    /// </summary>
    public void DeleteUserData()
    {
      if (Directory.Exists(Define.LocalDetaFolder))
        Directory.Delete(Define.LocalDetaFolder, true);
      DebugInfo.SendLog("Deleted User data.", 3f);
      this.loginData = new UserLoginData(null, null);
      this.loginData.UserData = new UserData(null, null);
      this.loginData.UserData.UserID = -1;
      PlayerPrefs.SetInt("SavedUserID", -1);
      this.loginData.UserData.VersionName = GlobalConfig.BuildVersionStr;
      this.UpdateUI();
    }

    public void DeleteNoah()
    {
    }

    public void ShowUserIDDialog()
    {
    }

    public void HideUserIDDialog()
    {
    }

    public void ChangeUserID()
    {
    }

    public void ShowServerURLDialog()
    {
    }

    public void HideServerURLDialog()
    {
    }

    public void ChangeServerURL()
    {
    }

    public void ShowUserKeyDialog()
    {
      this.userKeyDialog.gameObject.SetActive(true);
    }

    public void HideUserKeyDialog()
    {
      this.userKeyDialog.gameObject.SetActive(false);
    }

    public void SetUserKey()
    {
      // One specific key text fades the BGM out and opens the credit scene instead of requesting a
      // transfer, and an empty key does nothing.
      if (this.userKeyValLabel.text == "kurumirashowmecredit")
      {
        this.StopBgm(0.5f);
        LoadingController.LoadLevel("Credit", LoadingController.LoadingOption.AutoLoad);
      }
      else
      {
        if (this.userKeyValLabel.text == string.Empty)
          return;
        this.ShowUIGuard(true);
        UserTransfer.Request(this.userKeyValLabel.text);
        // Each handler is declared null first so its lambda can remove itself on its first call,
        // which makes it run once.
        NetworkController<UserTransfer>.OnResultDelegate onResult = null;
        onResult = sender =>
        {
          AutoloadSingleton<UserTransfer>.Instance.OnResultEvent -= onResult;
          // The response is serialized into a fresh UserData, whose ID, name and level fill the
          // localized confirmation message.
          UserData ud = new UserData(null, null);
          AwsJsonSerializer.Serialize(NetworkController<UserTransfer>.Result, ud);
          this.ShowUIGuard(false);
          this.HideUserKeyDialog();
          this.ShowYesNoDialog("Confirm", string.Format(LocalizeManager.GetLocalizeString("SysMsg_Title_Migration"), ud.UserID, ud.UserName, ud.UserLevel), LocalizeManager.GetLocalizeString("UILabel_common_yes"), LocalizeManager.GetLocalizeString("UILabel_common_no"), obj =>
          {
            if (obj.Result != YesNoDialogController.ResultType.Yes)
              return;
            // Order matters here. DeleteUserData and DeleteAll wipe the local files and every
            // PlayerPrefs key, and only then are the transferred ID and device key written and
            // saved for LoadLoginData and StartLogin to read.
            this.DeleteUserData();
            PlayerPrefs.DeleteAll();
            this.loginData.UserData.UserID = ud.UserID;
            PlayerPrefs.SetInt("SavedUserID", ud.UserID);
            PlayerPrefs.SetString("TransferredUserDeviceKey", ud.DeviceKey);
            PlayerPrefs.Save();
            AnalyticsTracker.SetUserID(ud.UserID);
            NoahController.SetUserID(ud.UserID);
            this.UpdateUI();
          });
        };
        AutoloadSingleton<UserTransfer>.Instance.OnResultEvent += onResult;
        NetworkController<UserTransfer>.OnErrorDelegate onError = null;
        onError = sender =>
        {
          AutoloadSingleton<UserTransfer>.Instance.OnErrorEvent -= onError;
          // On failure the guard is removed and the server error is appended below the localized
          // failure text. The key dialog stays open for another try.
          this.ShowOKDialog("Error", LocalizeManager.GetLocalizeString("SysMsg_Title_MigrationFaild") + Environment.NewLine + NetworkController<UserTransfer>.ErrorMsg);
          this.ShowUIGuard(false);
        };
        AutoloadSingleton<UserTransfer>.Instance.OnErrorEvent += onError;
      }
    }

    public void ShowUIGuard(bool enable)
    {
      this.uiGuard.gameObject.SetActive(enable);
    }

    /// <summary>
    /// Reuses the single okDialog panel, so a new call overwrites the message of one still showing.
    /// The controller is returned to the caller.
    /// </summary>
    public OKDialogController ShowOKDialog(string title, string message)
    {
      this.okDialog.gameObject.SetActive(true);
      OKDialogController component = this.okDialog.GetComponent<OKDialogController>();
      component.SetMessage(title, message);
      return component;
    }

    public void CacheClear()
    {
      // Does nothing until Start has loaded login data.
      if (this.loginData == null)
        return;
      this.ShowYesNoDialog("Information", "一時ファイルを削除しますか？\r\n一時ファイルを削除することによって、データの不整合等による問題を解決出来る場合があります。", "はい", "いいえ", obj =>
      {
        if (obj.Result != YesNoDialogController.ResultType.Yes)
          return;
        // The user ID is kept before DeleteUserData resets it to -1 and restored in memory
        // afterwards, so the label still shows it. Unity's asset bundle cache is cleared as well.
        int userId = this.loginData.UserData.UserID;
        this.DeleteUserData();
        Caching.CleanCache();
        this.loginData.UserData.UserID = userId;
        this.UpdateUI();
      });
    }

    public void ShowYesNoDialog(string title, string message, string buttonR = "YES", string buttonL = "NO", Action<YesNoDialogController> callback = null)
    {
      this.yesnoDialog.gameObject.SetActive(true);
      this.yesnoDialog.SetMessage(title, message);
      this.yesnoDialog.SetButtonLabel(buttonR, buttonL);
      // The callback is assigned, not added, so it replaces whatever an earlier call set.
      this.yesnoDialog.OnPressEvent = callback;
    }

    public void OnPressStart()
    {
      // Swaps the press-start prompt for the sub-menu.
      this.pressStart.SetActive(false);
      this.subMenuObj.SetActive(true);
    }

    public void OnPressSupport()
    {
      Application.OpenURL("http://www.support-site.example/support/");
    }
  }
}
