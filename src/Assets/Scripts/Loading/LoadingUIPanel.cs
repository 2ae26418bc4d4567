/*
 * Drives the loading panel's widgets for LoadingController: label, progress bar, tips panel with
 * its own bar, OK dialog, and a character animated frame by frame from a sprite sheet in Update.
 */
using UnityEngine;

public class LoadingUIPanel : MonoBehaviour
{
  public UILabel loadingLabel;
  public GameObject progressRoot;
  public UILabel progressLabel;
  public UISprite progressBar;

  public TipsController tipsPanel;
  public UISprite tipsProgressBar;

  public OKDialogController okDialog;

  #region private members

  private const int LoadingAnimGridX = 4;
  private const int LoadingAnimGridY = 3;
  public int loadingAnimFPS = 24;

  protected float progressAmount = 0.0f;

  // for chara
  public UITexture charaSprite;

  protected float currentAnimTime = 0f;
  protected int currentAnimID = 0;

  #endregion

  protected string progressDetail = string.Empty;

  void OnEnable()
  {
    // The dialog starts hidden each time the panel is enabled, so ShowDialog's active check begins
    // from a closed dialog.
    okDialog.gameObject.SetActive(false);
  }
  #region キャラ周り

  public void ShowCharacter()
  {
    HideTips();
    charaSprite.gameObject.SetActive(true);
  }

  public void HideCharacter()
  {
    charaSprite.gameObject.SetActive(false);
  }
  #endregion

  #region プログレス表示周り

  public void SetLabel(string text)
  {
    this.loadingLabel.text = text;
  }

  public void ShowProgress()
  {
    progressRoot.SetActive(true);
  }
 
  public void HideProgress()
  {
    progressRoot.SetActive(false);
  }

  

  public void SetProgress(string detail, float progress)
  {
    this.progressLabel.text = detail;
    this.progressBar.fillAmount = progress;
    Common.Debug.Log("SetProg:"+detail+progress.ToString());
  }

  public void SetTipsProgress(float progress)
  {
    tipsProgressBar.fillAmount = progress;
  }

  void OnGUI()
  {
    gameObject.GetComponent<UIPanel>().Update();
  }

  #endregion

  #region ダイアログ表示周り
  public void ShowDialog(string title, string message, string buttonLabel, OKDialogController.OnPressOKDelegate callback = null)
  {
    // A request made while the dialog is already open is ignored, leaving the first message and
    // handler in place.
    if (!okDialog.gameObject.activeSelf)
    {
      okDialog.gameObject.SetActive(true);

      // ダイアログに文字列を設定

      okDialog.SetMessage(title, message);
      okDialog.SetButtonLabel(buttonLabel);
      if (callback != null)
      {
        okDialog.AttachOKEvent(callback);
      }
    }
  }

  public void HideDialog()
  {
    okDialog.gameObject.SetActive(false);
  }

  #endregion

  #region Tips

  /// <summary>
  /// HideTips turns only the tips panel off; the label and progress objects hidden here stay
  /// hidden.
  /// </summary>
  public void ShowTips()
  {
    HideCharacter();
    tipsPanel.gameObject.SetActive(true);
    // Hide some objects
    loadingLabel.gameObject.SetActive(false);
    progressLabel.gameObject.SetActive(false);
    progressBar.gameObject.SetActive(false);
  }


  public void HideTips()
  {
    tipsPanel.gameObject.SetActive(false);
  }

  #endregion

  void Update()
  {
    UpdateAnim();
  }

  /// キャライメージの時間同期アップデート
  protected void UpdateAnim()
  {
    // The sheet holds 4 x 3 = 12 frames, and the loop advances several frames after a long
    // deltaTime. Example at 24 FPS from zero: a 0.1 s frame steps twice and carries about 0.017 s
    // forward. Frame 5 is column 1, row 1, giving uvRect (0.25, 0.5, 0.25, 0.25); rows count down
    // from the top of the texture.
    float frameRate = 1.0f / this.loadingAnimFPS;

    currentAnimTime += Time.deltaTime;
    while (currentAnimTime > frameRate)
    {
      currentAnimID = (currentAnimID + 1) % (LoadingAnimGridX * LoadingAnimGridY);

      currentAnimTime -= frameRate;

      int iCol = currentAnimID % LoadingAnimGridX;
      int iRow = currentAnimID / LoadingAnimGridX;
      charaSprite.uvRect = new Rect(0.25f * iCol, 0.75f - 0.25f * iRow, 0.25f, 0.25f);
    }
  }
}
