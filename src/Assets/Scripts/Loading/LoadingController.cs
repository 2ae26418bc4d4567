/*
 * Runs scene transitions through a persistent singleton that owns a full-screen fade overlay and
 * an optional loading panel. LoadLevel records the settings, may start an asynchronous load that
 * is held back from activation, and starts a fade. Update then steps Phase forward, but only after
 * the running fade has finished, so each stage waits for its fade. FadeIn and FadeOut share
 * fadeCurrentTime and fadeColor with OnGUI, which draws the overlay. The static UI helpers reach
 * the spawned LoadingUIPanel through uiPanelInstance and do nothing while no panel exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loading画面への遷移を行うコントローラ
/// </summary>
public class LoadingController : AutoloadSingleton<LoadingController>
{
  /// <summary>
  /// Prefab instantiated under "UI Root" by ShowLoadingScreen. uiPanelInstance holds the live copy,
  /// or null once HideLoadingScene has destroyed it.
  /// </summary>
  public GameObject uiPanelObject;
  protected GameObject uiPanelInstance;
  /// <summary>
  /// Overlay tint read by OnGUI. Alpha starts at 0, so nothing is drawn until a fade runs.
  /// LoadLevel copies only the RGB from the option and leaves alpha to the fade coroutines.
  /// </summary>
  public Color fadeColor = new Color(0, 0, 0, 0);

  protected string targetLevelName = string.Empty;
  protected bool autoLoadLevel = true;
  protected bool autoSwitchLevel = true;
  protected bool autoFadeIn = true;
  /// <summary>
  /// Length of each fade in seconds, and also the threshold Update compares fadeCurrentTime
  /// against. With 0 the fade loops never run and the gate opens at once.
  /// </summary>
  protected float fadeTime = 0.5f;

  public OKDialogController okDialog;

  //-------------------------------


  protected Texture2D fadeTexture;
  /// <summary>
  /// LoadLevel resets this to false, which sends SwitchScene on to StartScene rather than
  /// InitScene.
  /// </summary>
  protected bool showDestination = false;
  protected float fadeCurrentTime;
  /// <summary>
  /// Kept so a new fade can stop the running one; otherwise two coroutines would both write
  /// fadeColor.a and fadeCurrentTime.
  /// </summary>
  protected IEnumerator currentCoroutine;
  /// <summary>
  /// Pending scene load, created with allowSceneActivation off. Null means the load has not been
  /// started yet, which selects the second branch in Update.
  /// </summary>
  protected AsyncOperation asyncOperation;


  protected PhaseType Phase;
  protected FadeType fadeType;
  protected object sendingObject;
  /// <summary>
  /// LoadLevel sets this to false. Update sets it to true in the Done phase, one finished fade-in
  /// after the new scene became active.
  /// </summary>
  public static bool IsDone { get; private set; }

  /// <summary>
  /// True only while Phase is Loading, from the loading-screen fade-in until the switch fade-out
  /// begins.
  /// </summary>
  public static bool IsLoadingScene
  {
    get
    {
      return AutoloadSingleton<LoadingController>.Instance.Phase== PhaseType.Loading;
    }
  }

  protected enum PhaseType
  {
    BeginLoad, // LoadLevelAsync発行まで(Fadeoutを含む)
    PreLoad, // LoadLevelAsync発行処理
    Loading, // LoadLevelAsync待ち
    SwitchScene, // イメージを隠してLevel移行
    InitScene, // 新しいSceneの初期化
    StartScene, // Fadein
    Done, // 準備完了
  }

  protected enum FadeType
  {
    None = 0,
    FadeIn,
    FadeOut,
  }

  /// <summary>
  /// Settings passed to LoadLevel. A null option there becomes Default, which loads at once but
  /// waits for AllowSwitchLevel before activating the scene.
  /// </summary>
  public class LoadingOption
  {
    public bool AutoLoadLevel = true;
    public bool AutoSwitchLevel = false;
    public bool AutoFadeIn = true;
    public bool SkipFadeOutOnEnter = false;
    public bool CheckAsset = false; // AssetCheckを強制する。ResourceService関係がついかされたため活きていない

    public float FadeDuration = 0.2f;
    public Color FadeColorOnEnter = Color.black;

    public static LoadingOption Default
    {
      get
      {
        return new LoadingOption();
      }
    }

    /// <summary>
    /// Loads and switches scenes with no further calls needed.
    /// </summary>
    public static LoadingOption AutoLoad
    {
      get
      {
        var opt = new LoadingOption();
        opt.AutoSwitchLevel = true;
        return opt;
      }
    }

    /// <summary>
    /// Defers starting the load until AllowLoadLevel is called, then switches automatically.
    /// </summary>
    public static LoadingOption LoginWithAssetCheck
    {
      get
      {
        var opt = new LoadingOption();
        opt.AutoLoadLevel = false;
        opt.AutoSwitchLevel = true;
        return opt;
      }
    }
  }



  /// <summary>
  /// Name of the scene that was active when the latest LoadLevel ran. Back loads it, or loads
  /// "Title" while it is still empty.
  /// </summary>
  protected static string prevSceneName = string.Empty;
  public static void ForceFadeOut()
  {
    Instance.FadeOut();
  }
  public static void ForceFadeIn()
  {
    Instance.FadeIn();
  }
  public static void Back()
  {
    if(string.IsNullOrEmpty(prevSceneName))
    {
      SceneManager.LoadScene("Title");
    }
    else
    {
      SceneManager.LoadScene (prevSceneName);
    }
  }

  void Start()
  {
    fadeType = FadeType.None;
    this.CreateFadeTexture();
  }

  #region UI
  /// <summary>
  /// Stretches the 1x1 white texture over the screen, tinted by fadeColor, so alpha 1 gives a solid
  /// cover. Drawing is skipped when alpha is exactly 0.
  /// </summary>
  void OnGUI()
  {
    if (fadeColor.a == 0)
    {
      return;
    }
    GUI.color = fadeColor;
    GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), fadeTexture);
  }

  /// <summary>
  /// Nothing advances until fadeCurrentTime reaches fadeTime. With a load running: BeginLoad shows
  /// the panel and fades in. Loading waits for progress 0.9, where Unity holds a load whose
  /// activation is off, then fades out. SwitchScene lets the scene activate. StartScene waits for
  /// isDone, removes the panel and fades in. Done raises IsDone. Without a load, BeginLoad moves to
  /// PreLoad, which waits for AllowLoadLevel.
  /// </summary>
  void Update()
  {

    // フェード完了後に通す処理
    if (fadeCurrentTime >= fadeTime)
    {
      // asyncOperations中
      if (asyncOperation != null)
      {
        switch (Phase)
        {
          case PhaseType.BeginLoad:
            ShowLoadingScreen();
            this.FadeIn();
            if (this.autoLoadLevel)
            {
              Phase = PhaseType.Loading;
            }
            break;
          case PhaseType.Loading:
            if (asyncOperation.progress >= 0.9f && this.autoSwitchLevel)
            {
              // Color.clear zeroes RGB as well as alpha, so this fade-out goes to black whatever
              // FadeColorOnEnter was.
              this.fadeColor = Color.clear;
              FadeOut();
              Phase = PhaseType.SwitchScene;
            }
            break;
          case PhaseType.SwitchScene:
            // Lets the held scene finish loading. Activation was off so the loading screen could
            // stay up until this fade-out covered it.
            asyncOperation.allowSceneActivation = true;
            if (showDestination)
            {
              Phase = PhaseType.InitScene;
            }
            else
            {
              Phase = PhaseType.StartScene;
            }
            break;
          case PhaseType.InitScene:
            if (asyncOperation.isDone)
            {
              ShowLoadingScreen();
              this.FadeIn();
            }
            break;
          case PhaseType.StartScene:
            if (asyncOperation.isDone)
            {
              HideLoadingScene();
              this.FadeIn();
              Phase = PhaseType.Done;
            }
            break;
          case PhaseType.Done:
            // Phase stays Done, so this runs every frame, and IsDone stays true until the next
            // LoadLevel.
            IsDone = true;
            break;
        }
      }
      else // = if (asyncOperations == null)
      {
        switch (Phase)
        {
          case PhaseType.BeginLoad:
            ShowLoadingScreen();
            this.FadeIn();
            // Only reached when LoadLevel was told not to load, so the load is postponed to
            // PreLoad.
            if (!this.autoLoadLevel)
            {
              Phase = PhaseType.PreLoad;
            }
            break;
          case PhaseType.PreLoad:
            if (this.autoLoadLevel)
            {
              // Same setup as in LoadLevel. Activation stays off so the Loading phase decides when
              // to switch.
              AutoloadSingleton<LoadingController>.Instance.asyncOperation = Application.LoadLevelAsync(AutoloadSingleton<LoadingController>.Instance.targetLevelName);
              AutoloadSingleton<LoadingController>.Instance.asyncOperation.allowSceneActivation = false;
              Phase = PhaseType.Loading;
            }
            break;
        }
      }
    }
  }

  #region Load

  /// 遷移
  public static void LoadLevel (string lavelName, bool autoLoadLevel, bool autoSwitchLevel, bool autoFadeIn, float time = 0.5f)
  {
    // Turns the flags into a LoadingOption; FadeColorOnEnter keeps its black default.
    LoadingOption opt = new LoadingOption();
    opt.AutoLoadLevel = autoLoadLevel;
    opt.AutoSwitchLevel = autoSwitchLevel;
    opt.AutoFadeIn = autoFadeIn;
    opt.FadeDuration = time;
    LoadLevel(lavelName, opt);
  }

  public static void LoadLevel (string lavelName, LoadingOption option = null)
  {
    option = option ?? LoadingOption.Default;
    IsDone = false;
    // Recorded before anything changes, so Back can return to the scene that started this load.
    prevSceneName = SceneManager.GetActiveScene().name;

    // Resets any panel left over from a previous load: progress hidden, label back to
    // "Loading...", dialog closed.
    HideDownloadUI();
    HideDialog();

    // select sw_sequence
    AutoloadSingleton<LoadingController>.Instance.Phase = PhaseType.BeginLoad;

    AutoloadSingleton<LoadingController>.Instance.targetLevelName = lavelName;
    AutoloadSingleton<LoadingController>.Instance.autoLoadLevel = option.AutoLoadLevel;
    AutoloadSingleton<LoadingController>.Instance.autoSwitchLevel = option.AutoSwitchLevel;
    AutoloadSingleton<LoadingController>.Instance.autoFadeIn = option.AutoFadeIn;
    AutoloadSingleton<LoadingController>.Instance.fadeTime = option.FadeDuration;
    AutoloadSingleton<LoadingController>.Instance.showDestination = false;
    AutoloadSingleton<LoadingController>.Instance.fadeColor.r = option.FadeColorOnEnter.r;
    AutoloadSingleton<LoadingController>.Instance.fadeColor.g = option.FadeColorOnEnter.g;
    AutoloadSingleton<LoadingController>.Instance.fadeColor.b = option.FadeColorOnEnter.b;

    // Cleared first, so with AutoLoadLevel false Update takes the no-load branch and waits in
    // PreLoad.
    AutoloadSingleton<LoadingController>.Instance.asyncOperation = null;
    if (option.AutoLoadLevel) {
      AutoloadSingleton<LoadingController>.Instance.asyncOperation = Application.LoadLevelAsync(AutoloadSingleton<LoadingController>.Instance.targetLevelName);
      AutoloadSingleton<LoadingController>.Instance.asyncOperation.allowSceneActivation = false;
    }

    // Normal entry fades the overlay up to the chosen colour. Example: FadeDuration 0.2 gives
    // alpha about 0.5 after 0.1 s, and BeginLoad runs once alpha reaches 1.
    if (!option.SkipFadeOutOnEnter) {
      AutoloadSingleton<LoadingController>.Instance.FadeOut();
    } else {
      AutoloadSingleton<LoadingController>.Instance.FadeIn();
      ShowLoadingScreen();
      // The panel is shown under a fading-in overlay instead of a fade-out. Setting
      // fadeCurrentTime to fadeTime ends that fade-in coroutine on its next step and opens the
      // Update gate on the next frame.
      AutoloadSingleton<LoadingController>.Instance.fadeCurrentTime = AutoloadSingleton<LoadingController>.Instance.fadeTime;
    }
  }
  #endregion

  #endregion

  //-------------------------------


  //-------------------------------

  private void CreateFadeTexture()
  {
    // A white pixel lets GUI.color alone decide the overlay colour.
    fadeTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
    fadeTexture.SetPixel(0, 0, Color.white);
    fadeTexture.Apply();
  }

  //-------------------------------
  #region フェード周り

  protected void FadeIn()
  {
    // Starts fully covered and clears fadeCurrentTime, which closes the Update gate until this
    // fade ends.
    fadeCurrentTime = 0;
    fadeColor.a = 1;
    if (currentCoroutine != null)
    {
      StopCoroutine(currentCoroutine);
    }
    currentCoroutine = FadeInUpdate();
    StartCoroutine(currentCoroutine);
  }

  /// <summary>
  /// Lowers alpha linearly; with fadeTime 0.5, alpha is 0.6 after 0.2 s. The final assignment
  /// leaves alpha at exactly 0, even when the last step overshoots or fadeTime is 0.
  /// </summary>
  protected IEnumerator FadeInUpdate()
  {
    while ((fadeTime > 0) && (fadeCurrentTime < fadeTime))
    {
      fadeCurrentTime += Time.deltaTime;
      fadeColor.a = 1 - fadeCurrentTime / fadeTime;
      yield return null;
    }
    fadeColor.a = 0;
  }

  protected void FadeOut()
  {
    fadeCurrentTime = 0;
    fadeColor.a = 0;
    if (currentCoroutine != null)
    {
      StopCoroutine(currentCoroutine);
    }
    currentCoroutine = FadeOutUpdate();
    StartCoroutine(currentCoroutine);
  }

  /// <summary>
  /// Mirror of FadeInUpdate: raises alpha from 0 and finishes at exactly 1.
  /// </summary>
  protected IEnumerator FadeOutUpdate()
  {
    while ((fadeTime > 0) && (fadeCurrentTime < fadeTime))
    {
      fadeCurrentTime += Time.deltaTime;
      fadeColor.a = fadeCurrentTime / fadeTime;
      yield return null;
    }
    fadeColor.a = 1;
  }
  #endregion
	#region UI controll

  /// <summary>
  /// Replaces any LoadingUIPanel under "UI Root" with a fresh copy of uiPanelObject, showing the
  /// character and hiding progress. Without a UI Root nothing changes, and uiPanelInstance keeps
  /// its previous value.
  /// </summary>
  protected static void ShowLoadingScreen()
  {
    var root = GameObject.Find("UI Root");
    if (root != null)
    {
      var ui = root.GetComponentInChildren<LoadingUIPanel>();
      if (ui != null)
      {
        NGUITools.Destroy(ui.gameObject);
        AutoloadSingleton<LoadingController>.Instance.uiPanelInstance = null;

      }

      AutoloadSingleton<LoadingController>.Instance.uiPanelInstance = NGUITools.AddChild(root, AutoloadSingleton<LoadingController>.Instance.uiPanelObject);
      ui = AutoloadSingleton<LoadingController>.Instance.uiPanelInstance.GetComponent<LoadingUIPanel>();
      ui.ShowCharacter();
      ui.HideProgress();
    }
  }

  /// <summary>
  /// Destroys the panel found under UI Root and clears uiPanelInstance, which turns the static UI
  /// helpers into no-ops.
  /// </summary>
  protected static void HideLoadingScene()
  {
    var root = GameObject.Find("UI Root");
    if (root != null)
    {
      LoadingUIPanel ui = root.GetComponentInChildren<LoadingUIPanel>();
      if (ui != null)
      {
        NGUITools.Destroy(ui.gameObject);
        AutoloadSingleton<LoadingController>.Instance.uiPanelInstance = null;
      }
    }
  }

  /// ロード中メッセージを書き換える
  public static void SetLabel(string text)
  {
    if (AutoloadSingleton<LoadingController>.Instance.uiPanelInstance != null)
    {
      LoadingUIPanel ui = AutoloadSingleton<LoadingController>.Instance.uiPanelInstance.GetComponent<LoadingUIPanel>();
      ui.SetLabel(text);
    }
  }

  /// <summary>
  /// Shows the progress bar and overrides the label with "Downloading...". HideDownloadUI later
  /// restores "Loading...".
  /// </summary>
  public static void SetDownloadProgress(string detail, float progress)
  {
    if (AutoloadSingleton<LoadingController>.Instance.uiPanelInstance != null)
    {
      LoadingUIPanel ui = AutoloadSingleton<LoadingController>.Instance.uiPanelInstance.GetComponent<LoadingUIPanel>();
      ui.ShowProgress();
      ui.SetLabel("Downloading...");
      ui.SetProgress(detail, progress);
    }
  }

  public static void SetPreloadProgress(float progress)
  {
    if (AutoloadSingleton<LoadingController>.Instance.uiPanelInstance != null)
    {
      LoadingUIPanel ui = AutoloadSingleton<LoadingController>.Instance.uiPanelInstance.GetComponent<LoadingUIPanel>();
      ui.SetTipsProgress(progress);
    }
  }

  public static void HideDownloadUI()
  {
    if (AutoloadSingleton<LoadingController>.Instance.uiPanelInstance != null)
    {
      LoadingUIPanel ui = AutoloadSingleton<LoadingController>.Instance.uiPanelInstance.GetComponent<LoadingUIPanel>();
      ui.HideProgress();
      ui.SetLabel("Loading...");
    }
  }

  public static void ShowTips()
  {
    if (AutoloadSingleton<LoadingController>.Instance.uiPanelInstance != null)
    {
      LoadingUIPanel ui = AutoloadSingleton<LoadingController>.Instance.uiPanelInstance.GetComponent<LoadingUIPanel>();
      ui.ShowTips();
    }
  }

  /// <summary>
  /// Goes through ShowCharacter, which also hides the tips panel.
  /// </summary>
  public static void HideTips()
  {
    if (AutoloadSingleton<LoadingController>.Instance.uiPanelInstance != null)
    {
      LoadingUIPanel ui = AutoloadSingleton<LoadingController>.Instance.uiPanelInstance.GetComponent<LoadingUIPanel>();
      ui.ShowCharacter();
    }
  }



  #region ダイアログ
  /// <summary>
  /// Returns false and shows nothing while no panel exists. The callback is wrapped in a lambda
  /// that is never null, so the panel always attaches an OK handler, which ignores the press when
  /// callback is null.
  /// </summary>
  public static bool ShowDialog(string title, string message, string buttonLabel, OKDialogController.OnPressOKDelegate callback = null)
  {
    if (AutoloadSingleton<LoadingController>.Instance.uiPanelInstance != null)
    {
      LoadingUIPanel ui = AutoloadSingleton<LoadingController>.Instance.uiPanelInstance.GetComponent<LoadingUIPanel>();
      // ダイアログとボタンイベントをデリゲート経由で紐づける
      ui.ShowDialog(title, message, buttonLabel, (sender) => { if (callback != null) { callback(sender); } });

      return true;
    }
    return false;
  }

  protected static void HideDialog()
  {
    if (AutoloadSingleton<LoadingController>.Instance.uiPanelInstance != null)
    {
      LoadingUIPanel ui = AutoloadSingleton<LoadingController>.Instance.uiPanelInstance.GetComponent<LoadingUIPanel>();
      ui.HideDialog();
    }
  }
  #endregion

  #endregion

  #region Option

  /// レベルループの自動化
  public static void AllowLoadLevel()
  {
    // Releases the PreLoad phase, which starts the load on the next frame after the current fade.
    AutoloadSingleton<LoadingController>.Instance.autoLoadLevel = true;
  }

  /// レベルループの自動化
  public static void AllowSwitchLevel()
  {
    // Lets the Loading phase fade out and activate the scene once progress reaches 0.9.
    AutoloadSingleton<LoadingController>.Instance.autoSwitchLevel = true;
  }

  /// レベル遷移は成功していれば次のレベルでフェードインを許可
  public static void AllowFadeIn(float duration = -1f)
  {
    AutoloadSingleton<LoadingController>.Instance.autoFadeIn = true;

    // A negative duration, the default, keeps the current fadeTime; 0 makes fades end at once.
    if (duration >= 0f) {
      AutoloadSingleton<LoadingController>.Instance.fadeTime = duration;
    }
  }
  #endregion
  #region データ送受信処理
  /// Loading画面遷移中に送受信用オブジェクトの設定・取得
  public static void SetTransferData(object obj)
  {
    // Stored on the singleton and not cleared by LoadLevel, so the object survives the scene
    // change until it is replaced.
    AutoloadSingleton<LoadingController>.Instance.sendingObject = obj;
  }

  public static object GetTransferData()
  {
    return AutoloadSingleton<LoadingController>.Instance.sendingObject;
  }
  #endregion
}
