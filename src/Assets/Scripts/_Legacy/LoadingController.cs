/*
 * Scene-transition singleton, found in the scene or built from a Resources prefab and kept across
 * loads. LoadLevel starts an asynchronous load with activation held and fades the overlay out;
 * each FadeOutUpdate ends by allowing the pending load to activate. Once a fade has finished,
 * Update either moves from an optional loading scene on to the target, or fades out when the
 * target reaches 0.9 progress, then fades in after it is done. loadingSound's volume follows the
 * overlay alpha.
 */
using System.Collections;
using UnityEngine;

public class oldLoadingController : MonoBehaviour
{
  public AudioSource loadingSound;
  public Color fadeColor = new Color(0, 0, 0, 1);
  protected float fadeTime = 0.5f;

  protected string loadingSceneName = string.Empty;
  protected string targetLevelName = string.Empty;
  protected bool autoSwitchLevel = true;
  protected bool autoFadeIn = true;

  #region private members

  protected Texture2D fadeTexture;
  protected float fadeCurrentTime;
  protected IEnumerator currentCoroutine;

  /// <summary>
  /// True once asyncOperation tracks the target scene rather than the loading scene; FadeInUpdate
  /// raises isDone only while it is set.
  /// </summary>
  protected bool loadingTarget;
  protected AsyncOperation asyncOperation;

  protected bool isDone;
  protected bool isLoadingScene;

  protected object sendingObject;

  protected static oldLoadingController instance;
  #endregion

  private static string MenuAssetRoot = "Menu/";

  public static bool IsDone
  {
    get { return Instance.isDone; }
  }

  public static bool IsLoadingScene
  {
    get { return Instance.isLoadingScene; }
  }

  /// <summary>
  /// Finds or creates the instance on first use. Returns null when no scene object exists and the
  /// prefab cannot be loaded or instantiated.
  /// </summary>
  public static oldLoadingController Instance
  {
    get
    {
      if (instance == null)
      {
        // シーン上のインスタンスを取得
        if (!GetInstance())
        {
          return null;
        }
      }
      return instance;
    }
  }

  protected void Awake()
  {
    // A second copy, such as one arriving with a new scene, destroys itself so only the first
    // instance remains.
    if (!CheckInstance())
    {
      Destroy(gameObject);
      return;
    }
    this.CreateFadeTexture();
    loadingSound.Stop();
    loadingSound.volume = 0f;
  }

  /// <summary>
  /// For a newly instantiated prefab, instance is not assigned here; that is left to the new
  /// object's Awake through CheckInstance.
  /// </summary>
  private static bool GetInstance()
  {
    if (instance == null)
    {
      instance = (oldLoadingController)FindObjectOfType(typeof(oldLoadingController));
      if (instance != null)
      {
        return true;
      }

      // シーン上存在しなければResourcesから Prefab を読み込み
      GameObject prefab = (GameObject)Resources.Load("Singletone/oldLoadingController");
      if (prefab == null)
      {
        Common.Debug.LogError("oldLoadingController prefab is not found.");
        return false;
      }

      // シーン上にインスタンス生成 
      GameObject object_ = Instantiate(prefab) as GameObject;
      if (object_ == null)
      {
        Common.Debug.LogError("oldLoadingController Instance could not instantiate.");
        return false;
      }
      DontDestroyOnLoad(object_);
    }

    return true;
  }

  protected bool CheckInstance()
  {
    if (instance == null)
    {
      instance = this;
      return true;
    }
    else if (Instance == this)
    {
      return true;
    }
    return false;
  }

  #region UI

  private void CreateFadeTexture()
  {
    fadeTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
    fadeTexture.SetPixel(0, 0, Color.white);
    fadeTexture.Apply();
  }

  void OnGUI()
  {
    if (fadeColor.a <= 0)
    {
      return;
    }

    GUI.color = fadeColor;
    GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), fadeTexture);
  }

  /// <summary>
  /// With a loading scene, that scene activates at the end of the first fade-out, and once it is
  /// done the target load starts behind a fade-in. After that, 0.9 progress sets loadingTarget and
  /// fades out, and the end of the fade-out lets the target activate. Once it is done with
  /// autoFadeIn set, the overlay fades in and asyncOperation is cleared, which stops further work
  /// here.
  /// </summary>
  void Update()
  {
    if (asyncOperation != null)
    {
      if (fadeCurrentTime >= fadeTime)
      {
        if (loadingSceneName.Length > 0)
        {
          if (asyncOperation.isDone)
          {
            FadeIn();

            isLoadingScene = true;
            loadingSceneName = string.Empty;
            asyncOperation = Application.LoadLevelAsync(targetLevelName);
            asyncOperation.allowSceneActivation = false;
          }
        }
        else
        {
          // For a direct load, loadingTarget is already true after the first fade-out, so this
          // waits for isDone instead of fading out again.
          if (loadingTarget && asyncOperation.isDone)
          {
            if (autoFadeIn)
            {
              FadeIn();
              asyncOperation = null;
            }
          }
          else if (asyncOperation.progress >= 0.9f && autoSwitchLevel)
          {
            if (!loadingTarget)
            {
              loadingTarget = true;
              FadeOut();
            }
          }
        }
      }
    }
  }

  #region フェード周り

  //-------------------------------

  /// フェードイン
  protected void FadeIn()
  {
    fadeCurrentTime = 0;
    fadeColor.a = 1;
    // The sound starts at full volume and fades to silent along with the cover.
    loadingSound.Play();
    currentCoroutine = FadeInUpdate();
    StartCoroutine(currentCoroutine);
  }

  /// フェードイン
  protected IEnumerator FadeInUpdate()
  {
    while ((fadeTime > 0) && (fadeCurrentTime < fadeTime))
    {
      fadeCurrentTime += Time.deltaTime;
      fadeColor.a = 1 - fadeCurrentTime / fadeTime;
      loadingSound.volume = fadeColor.a;
      yield return null;
    }
    fadeColor.a = 0;

    // Raised only for the fade-in that reveals the target scene, not the one over the loading
    // scene.
    if (loadingTarget)
    {
      isDone = true;
    }
  }

  //-------------------------------

  /// フェードアウト
  protected void FadeOut()
  {
    fadeCurrentTime = 0;
    fadeColor.a = 0;
    currentCoroutine = FadeOutUpdate();
    StartCoroutine(currentCoroutine);
  }

  /// フェードアウト
  protected IEnumerator FadeOutUpdate()
  {
    while ((fadeTime > 0) && (fadeCurrentTime < fadeTime))
    {
      fadeCurrentTime += Time.deltaTime;
      fadeColor.a = fadeCurrentTime / fadeTime;
      loadingSound.volume = fadeColor.a;
      yield return null;
    }

    fadeColor.a = 1;
    loadingSound.Stop();

    // Every FadeOut call happens with asyncOperation set, so each completed fade-out releases the
    // pending load.
    asyncOperation.allowSceneActivation = true;

  }

  #endregion

  #region Load

  /// 遷移
  public static void LoadLevel(string lavelName, bool autoFadeIn, float time = 0.5f)
  {
    // Direct load, with no loading scene and with automatic switching.
    LoadLevel(string.Empty, lavelName, true, autoFadeIn, time);
  }

  /// ローディングUIを経由した遷移
  public static void LoadLevel(string loadingScene, string lavelName, bool autoSwitchLevel, bool autoFadeIn, float time = 0.5f)
  {
    Instance.isDone = false;

    Instance.loadingSceneName = loadingScene;
    Instance.targetLevelName = lavelName;
    Instance.autoSwitchLevel = autoSwitchLevel;
    instance.autoFadeIn = autoFadeIn;
    Instance.fadeTime = time;

    // A non-empty loadingScene is loaded first; Update starts the target load later.
    if (Instance.loadingSceneName.Length > 0)
    {
      Instance.asyncOperation = Application.LoadLevelAsync(Instance.loadingSceneName);
      Instance.loadingTarget = false;
    }
    else
    {
      Instance.asyncOperation = Application.LoadLevelAsync(Instance.targetLevelName);
      Instance.loadingTarget = true;
    }

    Instance.asyncOperation.allowSceneActivation = false;

    Instance.FadeOut();
  }

  /// レベル遷移の許可（バックグラウンド切り替え時に遷移しないため）
  public static void AllowSwitchLevel()
  {
    Instance.autoSwitchLevel = true;
  }

  /// レベル遷移は成功しているならフェードインを許可
  public static void AllowFadeIn()
  {
    Instance.autoFadeIn = true;
  }

  #endregion

  #region データ送受信処理

  /// Loading画面遷移中に送受信用オブジェクトの設定・取得
  public static void SetTransferData(object obj)
  {
    Instance.sendingObject = obj;
  }

  public static object GetTransferData()
  {
    return Instance.sendingObject;
  }

  #endregion

  #endregion
}
