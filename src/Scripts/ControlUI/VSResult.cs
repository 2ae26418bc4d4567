/*
 * Shows the versus battle result in a single pass at Start. It parses the result JSON and fills
 * the RP, BP, rank and optional EP labels. It then finds the rank before and after the battle from
 * the rank tables, draws progress toward the next rank, and shows a rank-up dialog when the two
 * ranks differ. OK logs in again and loads the Menu scene with "BackToVsMenu" as transfer data.
 */
using UnityEngine;
using Common;

public class VsResultUIController : MonoBehaviour
{
    public UISprite rankSprite_;
    public UILabel rankingLabel_;
    public UILabel expLabel_;
    public UISprite expBarSprite_;
    public UILabel rpLabel_;
    public UILabel bpLabel_;
    public UILabel epTextLabel_;
    public UILabel epLabel_;
    protected Data.UserLoginData loginData_;

    public UIPanel OKDialogPanel = null;
    protected bool isClosing = false;
    // Use this for initialization

	void Start()
	{
        NoahController.ShowBanner(0.1f);
        epTextLabel_.gameObject.SetActive(false);
        epLabel_.gameObject.SetActive(false);
        loginData_ = (Data.UserLoginData)LoadingController.GetTransferData();
        var jsonResult = Network.NetworkController<Network.VsBattleResult>.Result;
        var resultData = new Data.VsResult();
        Data.AwsJsonSerializer.Serialize(jsonResult, resultData);
        rpLabel_.text = "+ " + resultData.RPGot + " RP";
        bpLabel_.text = "+ " + resultData.BPGot + " BP";
        rankingLabel_.text = string.Format(LocalizeManager.GetLocalizeString("SysMsg_VSResultUI_Rank"), resultData.Ranking);
        // The EP labels stay hidden unless at least 1 EP was earned.
        if (resultData.EPGot >= 1)
        {       
            epTextLabel_.gameObject.SetActive(true);
            epLabel_.gameObject.SetActive(true);
            epLabel_.text = "+ " + resultData.EPGot + " EP"; 
        }
        // Points before the battle are the current rank points minus the points just gained.
        int beforeExp = (resultData.RankPoint - resultData.RPGot);
        int afterExp = resultData.RankPoint ;
        Table.VSRankTable[] rankTables = Table.TableManager.GetRankTables();
        Table.VSRankTable beforeTable = null;
        Table.VSRankTable afterTable = null;
        int beforeMaxVal = 0;
        int afterMaxVal = 0;
        // For each value, the loop keeps the table with the highest RankExp not above it and skips
        // rank "S". For example, with tables at 0, 100 and 300, RankPoint 320 and RPGot 40 give
        // before 280 (the table at 100) and after 320 (the table at 300).
        foreach (Table.VSRankTable tempTable in rankTables)
        {
            if (tempTable.RankName == "S") { continue; }
            if (tempTable.RankExp >= beforeMaxVal && tempTable.RankExp <= beforeExp)
           {
                beforeMaxVal = tempTable.RankExp;
                beforeTable = tempTable;
           }
            if (tempTable.RankExp >= afterMaxVal && tempTable.RankExp <= afterExp)
            {
                afterMaxVal = tempTable.RankExp;
                afterTable = tempTable;
            }

        }
        rankSprite_.spriteName = afterTable.RankName;


        Table.VSRankTable curRankTable = Table.TableManager.GetRankTable(afterTable.RankName);
        // With a next rank, the bar shows progress within the current span: a rank at 300, the
        // next at 600 and 320 points give "(20/300)" and a fill of 20/300. Without a next rank,
        // only the points past the rank start are shown and the bar is empty.
        if (curRankTable.NextRankName != null && curRankTable.NextRankName != string.Empty)
        {
            Table.VSRankTable nextRankTable = Table.TableManager.GetRankTable(curRankTable.NextRankName);
            int currentExp = resultData.RankPoint - curRankTable.RankExp;
            int nextExp = nextRankTable.RankExp - curRankTable.RankExp;
            expLabel_.text = string.Format("({0}/{1})", currentExp, nextExp);
            expBarSprite_.fillAmount = (float)currentExp / (float)nextExp;
        }
        else {
            int currentExp = resultData.RankPoint - curRankTable.RankExp;
            expLabel_.text = string.Format("({0})", currentExp);
            expBarSprite_.fillAmount = 0f;
        }
        // Different rank names before and after the battle mean a rank-up, which triggers an
        // effect, a dialog and an analytics event.
        if(beforeTable.RankName != afterTable.RankName)
        {
            TitleEffectManager.AddEffect("Unit_RankUp");
            ShowOKDialog("Information", string.Format(LocalizeManager.GetLocalizeString("SysMsg_VsResult_Rankup"), afterTable.RankName), "OK");
            AnalyticsTracker.VSRank(afterTable.RankName);
        }
        PlayerPrefs.SetInt("VsDataCheckedTime", 0);
        PlayerPrefs.Save();
	}

	// Update is called once per frame
	void Update () {
	}

    public void OnPressOK()
    {
        // isClosing keeps repeated presses from logging in and loading twice.
        if (this.isClosing) return;

        this.isClosing = true;
        NoahController.HideBanner();
        Network.LoginController.Login(this.loginData_, false, false);
        // The transfer value is set before the Menu scene load starts.
        LoadingController.SetTransferData("BackToVsMenu");
        LoadingController.LoadLevel("Menu");
    }

     // ユーザー向けダイアログ
    public OKDialogController ShowOKDialog(string title, string message,
               string button = "OK")
    {
        // Reuses the one OK panel; callers attach their handlers to the returned controller.
        UIPanel panel = this.OKDialogPanel;
        panel.gameObject.SetActive(true);
        OKDialogController dialogController =
            panel.GetComponent<OKDialogController>();
        dialogController.SetMessage(title, message);
        dialogController.SetButtonLabel(button);
        return dialogController;
    }

    //</summary>
    // 戦闘結果をつぶやく．
    //</summary>
    public void ShareBattle()
    {
        // Shares a localized versus message together with the win capture saved under the
        // persistent data path.
        Sound.SoundManager.PlaySE("GS_Select_Positive");
        string screenShot = UnityEngine.Application.persistentDataPath + "/" + Define.BattleWinCaptureFileName;

        SocialConnector.Share(LocalizeManager.GetLocalizeString("SysMsg_VsResult_Tweet"),
            "http://www.studio.example/products/game/", screenShot);
    }
}
