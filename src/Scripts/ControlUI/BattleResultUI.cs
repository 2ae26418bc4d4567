/*
 * Builds the battle result screen. It first checks the result request, then parses the result JSON
 * and replaces the session's user data with the returned data. It then queues presentations that
 * play one after another and advance with Next on an EventQueue: a reward dialog after a first
 * boss defeat, the gold count, the experience gauge with a pause at each rank-up, and a friend
 * follow prompt. While these are queued, the dropped units and materials are laid out in a grid.
 * Every prompt reuses one OK panel and one Yes/No panel, and pressing OK logs in again with the
 * updated login data and loads the Menu scene.
 */
using System;
using UnityEngine;
using Data;
using Network;
using Common;
using Util;

// 戦闘結果表示のUIコントローラ
public class BattleResultUIController : MonoBehaviour
{
	protected const int GridCellCount = 20;

	/// <summary>
	/// Session login data from the loading scene; BuildUI replaces its UserData with the result's,
	/// and OnPressOK passes it to Login.
	/// </summary>
	protected Data.UserLoginData loginData = null;
	protected Data.BattleResultData resultData = null;
	/// <summary>
	/// User data from before the battle. The gauge and friend steps read the old level, experience
	/// and friend from it after loginData has been overwritten.
	/// </summary>
	protected Data.UserData beforeUserData = null;

	// UIコンポーネント
	public UILabel goldValueLabel = null;
	public UIGrid unitsGrid = null;
	public GameObject protecter = null;
	public GameObject unitCell = null;
	public GameObject itemCell = null;
	public GameObject materialCell = null;
	public GameObject emptyCell = null;
	public UISprite expGauge = null;
	public UIPanel OKDialogPanel = null;
	public UIPanel YesNoDialogPanel = null;

	public GameObject rewardDialog = null;

	protected bool resultReady = false;
	protected bool willBuild = false;
	protected bool startFlag = false;
	protected bool isClosing = false;

	/// <summary>
	/// Initialized with the updated login data in BuildUI; the first boss recovery goes through it
	/// before its Save.
	/// </summary>
	protected Menu.UserDataController userDataController =
		new Menu.UserDataController();

	///////////////////////////////////////////////////////////////////////////
	// コントロール

	void Start()
	{
		NoahController.ShowBanner(0.1f);
		System.GC.Collect();
		Resources.UnloadUnusedAssets();

		// Whatever the loading scene handed over is cast to login data; with nothing handed over,
		// loginData stays null.
		object transferData = LoadingController.GetTransferData();
		if(transferData != null) {
			this.loginData = (Data.UserLoginData)transferData;
		}

		this.CheckResult();
	}

	// 戦闘結果の通信結果を確認する．
	protected void CheckResult()
	{
		// 戦闘結果通信結果の確認.
		if(BattleResult.Status == Network.NetworkStatus.Faild) {
			// On a failed request, Yes (labelled Retry) retries and rechecks, while No (labelled
			// Cancel) builds the screen from whatever result is stored.
			var dialogController = ShowYesNoDialog(
				"Error", BattleResult.ErrorMsg, "Retry", "Cancel");
			dialogController.AttachNoEvent(
				delegate(YesNoDialogController sender) {
					this.BuildUI();
				});
			dialogController.AttachYesEvent(
				delegate(YesNoDialogController sender) {
					// 通信エラー．
					NetworkController<Network.BattleResult>.Retry();
					// onEnd calls CheckResult again, so a second failure brings back the same
					// dialog.
					AutoloadSingleton<Network.BattleResult>.Instance.onEnd = 
						delegate(NetworkController<Network.BattleResult> front) {
						this.CheckResult();
					};
				});
		} else {
			this.BuildUI();
		}
	}

	protected void Update()
	{
	}

	// UIをBuildすることを宣言する．
	// BuildUIはパラレル処理なので，
	// startFlagを関係なくBuildUI()を連続して呼ぶと
	// 前の内容が反映されるので，
	// 呼び出し側ではUIBuildは
	// こちらのWillBuildメソッドを呼び出す．
	protected void WillBuild()
	{
		this.willBuild = true;
	}

	// 戦闘結果のUIを構築する．
	// 可変の要素が多いので，すべて手続きで記述する．
	protected void BuildUI()
	{
		// An empty result string ends the build here, before any data is swapped or any step is
		// queued.
		string jsonResult = BattleResult.Result;

		if(jsonResult == string.Empty) return;
		this.resultData = new Data.BattleResultData();
		// Fills resultData from the JSON text.
		Data.AwsJsonSerializer.Serialize(jsonResult, this.resultData);

		// Userdata update.
		this.beforeUserData = this.loginData.UserData;
		this.loginData.UserData = this.resultData.UserData;
		this.userDataController.Init(this.loginData);

		// Steps are pushed in the order they play, and each hands over by calling Next on the
		// queue. Start is called only at the end of BuildUI, after the grid cells are added.
		EventQueue eventQueue = new EventQueue();

		// A first boss defeat restores full party HP and resets SP, saves, and queues the reward
		// dialog ahead of the gold count.
		if (this.resultData.IsFirstBossDefeat) {
			this.userDataController.RecoverPartyFullHp();
			this.userDataController.ResetSP();
			this.userDataController.Save();

			eventQueue.PushEvent(delegate(EventQueue obj){
				rewardDialog.SetActive(true);
			});
		}
		
		// ゴールド表示のカウンター演出
		eventQueue.PushEvent(delegate(EventQueue obj){
			// With zero gold the label stays at 0 G and the queue moves on at once. Otherwise it
			// counts from 0 to the gold value over 0.3 seconds, with a sound on each change and
			// another at the end.
			UnityEngine.Debug.Log("Gold");
			Counter counter = Counter.AppendCounter(gameObject);
			this.goldValueLabel.text = "0 G";
			if(this.resultData.Gold == 0) {
				obj.Next();
				return;
			}
			counter.StartVal = 0f;
			counter.EndVal = this.resultData.Gold;
			counter.TransitionTime = 0.3f;
			counter.OnChange = 
				delegate(float val) {
				Sound.SoundManager.PlaySE("GS_Gold_Count");
				this.goldValueLabel.text = ((int)val).ToString() + " G";
			};
			counter.OnEnd =
				delegate(float val) {
				Sound.SoundManager.PlaySE("GS_Gold_Get");
				this.goldValueLabel.text = ((int)val).ToString() + " G";
				obj.Next();
			};
			counter.StartCount();
		});

		// ゲージ表示のカウンター演出
		// 経験値バーの見た目反映
		Table.UserRankData rankInfo = Table.TableManager.GetUserRankData(
			this.beforeUserData.UserLevel.ToString());
		// Rank rows are looked up by level as a string; for example, level 7 reads rows "7" and
		// "8". The gauge first shows the pre-battle experience against the old rank.
		Table.UserRankData nextRank = Table.TableManager.GetUserRankData(
			(this.beforeUserData.UserLevel + 1).ToString());
		if(rankInfo != null) {
			this.SetUserExp(rankInfo, this.beforeUserData.UserExp);
		}
		// When no row exists for the next level, the gauge is drawn with 0 and the rank step below
		// skips its animation.
		if(nextRank == null) {
			this.SetUserExp(rankInfo, 0f);
		}

		eventQueue.PushEvent(delegate(EventQueue obj){
			UnityEngine.Debug.Log("Rank");
			Counter counter = Counter.AppendCounter(gameObject);
			if(nextRank == null) {
				obj.Next();
				return;
			}
			Sound.SoundManager.PlaySE("GS_GaugeUp04s");
			// The gauge animates from the old total experience to the new total over 0.4 seconds.
			counter.StartVal = this.beforeUserData.UserExp;
			counter.EndVal = this.resultData.UserExp;
			counter.TransitionTime = 0.4f;
			counter.OnChange = 
				delegate(float val) {
				UnityEngine.Debug.Log(string.Format("{0}, {1}", val,
					rankInfo.GetTotalExp() + rankInfo.GetNextExp()));

				// A rank-up is detected when the level changed and the counted value passes the
				// end of the current rank, totalExp + nextExp. For example, with totalExp 100 and
				// nextExp 50, the pause fires once the value exceeds 150.
				if(this.beforeUserData.UserLevel != this.resultData.UserLv &&
					(int)val > (rankInfo.GetTotalExp() + rankInfo.GetNextExp()) &&
					nextRank != null) {
					UnityEngine.Debug.Log("Pause!");
					// Counting stops while the dialog is open, and the transition gets 0.4 seconds
					// longer to cover the extra rank.
					counter.PauseCount();
					counter.TransitionTime += 0.4f;
					Sound.SoundManager.PlaySE("JN_Item_Short");
					TitleEffectManager.AddEffect("Unit_LevelUp");
					this.ShowOKDialog("RANK UP!",
						string.Format(
							Common.LocalizeManager.GetLocalizeString("SysMsg_BattleResult_Rankup"),
							this.loginData.UserData.UserLevel,
							rankInfo.GetLevel() + 1,
							rankInfo.GetStamina(), nextRank.GetStamina(),
							rankInfo.GetUnitCost(), nextRank.GetUnitCost())
						).OnClose = delegate(string e) {
						// Closing the dialog moves rankInfo on to the next rank and fetches the
						// one after it, so the threshold moves up and a gain spanning several
						// ranks pauses again at each one.
						rankInfo = nextRank;
						nextRank = Table.TableManager.GetUserRankData(
							(rankInfo.GetLevel() + 1).ToString());
						UnityEngine.Debug.Log("Resume!");
						Sound.SoundManager.PlaySE("GS_GaugeUp04s");
						counter.ResumeCount();
					};
					// Runs while rankInfo is still the old rank, so it reports the new level
					// whenever that level is a multiple of 5, for example going from 4 to 5.
					if ((rankInfo.GetLevel() + 1) % 5 == 0)
					{
						AnalyticsTracker.UserRank(rankInfo.GetLevel() + 1);
					}
				}
				// Past the last rank, the gauge is fed 0 instead of the counted value.
				if(nextRank == null) {
					val = 0f;
				}
				this.SetUserExp(rankInfo, val);
			};
			counter.OnEnd = 
				delegate(float val) {
				obj.Next();
			};
			counter.StartCount();
		});

		// フレンドの呼び出し
		eventQueue.PushEvent(delegate(EventQueue obj){
			UnityEngine.Debug.Log("Friend");

			// Runs only when the result flags the friend as gone and a friend was set before the
			// battle. If the returned friend shows IsFollowing 0, the player is asked to follow;
			// otherwise an info dialog is shown. The No answer, the follow result dialogs and the
			// info dialog each call Next.
			if(this.resultData.FriendDisappear &&
				this.beforeUserData.FriendData != null) {
				if(this.resultData.FriendData != null &&
					this.resultData.FriendData.IsFollowing == 0) {
					YesNoDialogController d = this.ShowYesNoDialog("Info",
						string.Format(
							Common.LocalizeManager.GetLocalizeString("SysMsg_BattleResult_Follow"),
							this.beforeUserData.FriendData.UserName), "YES", "NO");
					d.OnPressEvent = delegate(YesNoDialogController door) {
						if(door.Result == YesNoDialogController.ResultType.Yes) {
							// The handler is attached before Request is sent, and the UI guard
							// covers the screen until the handler hides it.
							AutoloadSingleton<Network.Follow>.Instance.onEnd =
								delegate(NetworkController<Follow> follow) {

								this.ShowUIGuard(false);
								if(Follow.Status == NetworkStatus.Faild) {
									this.ShowOKDialog(string.Empty,
										Follow.ErrorMsg, "OK").OnPressAction = 
										delegate(OKDialogController dd){
										obj.Next();
									};
								}else if(Follow.Status == NetworkStatus.Succeeded) {
									this.ShowOKDialog(string.Empty,
										Common.LocalizeManager.GetLocalizeString("SysMsg_BattleResult_Followed"), "OK").OnPressAction = 
										delegate(OKDialogController dd){
										obj.Next();
									};
								}
							};
							Network.Follow.Request(
								this.resultData.UserData,
								this.beforeUserData.FriendData.UserID);
							this.ShowUIGuard(true);
						} else {
							obj.Next();
						}
					};
				} else {
					OKDialogController d = this.ShowOKDialog("Info",
						Common.LocalizeManager.GetLocalizeString("SysMsg_BattleResult_Gone"),
						"OK");
					d.OnClose = delegate(string door){
						obj.Next();
					};
				}
			}
		});

		// The parsed data is already held in resultData when the network singleton is released.
		this.resultReady = true;
		AutoloadSingleton<Network.BattleResult>.DestoryInstance();

		// 演出スキップ
		if(DebugConfig.Instance.AutoBattleMode){
			// In auto battle mode the screen leaves at once through OnPressOK, and the rest of
			// BuildUI still runs.
			this.OnPressOK();
		}

		// グリッドから現在表示されている分を（きれいにいったん削除）
		foreach(Transform child in this.unitsGrid.GetChildList()) {
			// Each child is detached before Destroy because Destroy takes effect only at the end
			// of the frame. The grid, told to reposition at the end of BuildUI, would otherwise
			// still lay them out.
			child.transform.parent = null;
			UnityEngine.Object.Destroy(child.gameObject);
		}

		// ユニット
		int idx = 0;
		// Unit cells come first in the grid, in drop order; idx is each cell's position and is
		// passed as DelayedCount.
		if(this.resultData.Units != null) {
			foreach(DropUnitData unit in this.resultData.Units.Items) {
						GameObject newUnit = NGUITools.AddChild(this.unitsGrid.gameObject, this.unitCell);
						ListUnitIconController p = newUnit.gameObject.GetComponent<ListUnitIconController>();
						if(p != null) {
							p.UnitData = unit.ToUnitData();
							p.DelayedCount = idx;
						}
					
				idx ++;
			}
		}

		// 素材
		if(this.resultData.Materials != null) {
			foreach(DropItemData item in this.resultData.Materials.Items) {

				// アイコンをセットする?
				string tmpDir = "Item/";
				// Material icons load from "Item/" plus the table's graphic path, and the count
				// label reads, for example, "x 3".
				Table.MaterialData materialData = Table.TableManager.GetMaterialData(item.ItemID);
				GameObject newMaterial = NGUITools.AddChild(this.unitsGrid.gameObject, this.materialCell);

				// アイコンのセット
				string TmpGraphicPath = tmpDir + materialData.GraphicPath;
				Common.Debug.Log(TmpGraphicPath);
				UITexture bufTex = newMaterial.GetComponent<UITexture>();
				if (bufTex != null)
				{
					UnityEngine.Texture tmpMaterialImage = Chara.UnitIconCache.GetIcon(TmpGraphicPath);
					bufTex.mainTexture = tmpMaterialImage;
				}

				// 個数のセット
				UILabel materialLabel = newMaterial.GetComponentInChildren<UILabel>();
				materialLabel.text = "x " + item.ItemCount.ToString();

				// Material cells reuse the unit list icon frame: the frame gets the normal item
				// sprite, and the rarity and element sprites get "None".
				UnitListIconButton buf = newMaterial.GetComponent<UnitListIconButton>();
				if (buf != null)
				{
					UISprite frameSprite = buf.listCharaFrame.GetComponent<UISprite>();
					frameSprite.spriteName = "icon-item-normal";

					UISprite rareSprite = buf.listCharaRere.GetComponent<UISprite>();
					rareSprite.spriteName = "None";

					UISprite elementSprite = buf.listCharaElement.GetComponent<UISprite>();
					elementSprite.spriteName = "None";
				}

				idx ++;
			}

		}

		// 演出キューを開始
		eventQueue.Start();

		// グリッドを並び替え
		unitsGrid.repositionNow = true;
	}

	private string GetRarity(int inRarityNum)
	{
		if (inRarityNum == 1) {
			return "c";
		} else if (inRarityNum == 2) {
			return "uc";
		} else if (inRarityNum == 3) {
			return "r";
		} else if (inRarityNum == 4) {
			return "hr";
		} else if (inRarityNum == 5) {
			return "sr";
		} else if(inRarityNum == 6) {
			return "pr";
		} else if (inRarityNum == 7) {
			return "cr";
		} else {
			return "None";
		}
	}

	// ゲージ表示
	public void SetUserExp(Table.UserRankData rankInfo, float currentExp) {
		// Fill is the share of the current rank's span that has been reached, (currentExp -
		// totalExp) / nextExp. For example, totalExp 100, nextExp 50 and currentExp 125 give 0.5;
		// a null rank empties the gauge.
		if(rankInfo != null) {
			int totalExp = rankInfo.GetTotalExp(); // 現在のランクを取得するための経験値
			int nextExp = rankInfo.GetNextExp(); // 現在のランクから次のランクまで必要な経験値
			this.expGauge.fillAmount = (float)(currentExp - totalExp) / nextExp;
		} else {
			this.expGauge.fillAmount = 0f;
		}
	}

	/// <summary>
	/// Shows the same follow prompt as the friend step in BuildUI, but its result dialogs advance
	/// no queue.
	/// </summary>
	public void CheckFriend() {
		// フレンド登録申請
			if(this.resultData.FriendDisappear &&
				this.beforeUserData.FriendData != null) {
				YesNoDialogController dialog = this.ShowYesNoDialog("Info", 
					string.Format(
						Common.LocalizeManager.GetLocalizeString("SysMsg_BattleResult_Follow"), 
						this.beforeUserData.FriendData.UserName), "YES", "NO");
				dialog.OnPressEvent = delegate(YesNoDialogController d) {
					if(d.Result == YesNoDialogController.ResultType.Yes) {
						AutoloadSingleton<Network.Follow>.Instance.onEnd =
							delegate(NetworkController<Follow> follow) {

							this.ShowUIGuard(false);
							if(Follow.Status == NetworkStatus.Faild) {
								this.ShowOKDialog(string.Empty, Follow.ErrorMsg, "OK");
							}else if(Follow.Status == NetworkStatus.Succeeded) {
								this.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_BattleResult_Followed"), "OK");
							}
						};
						Network.Follow.Request(
							this.resultData.UserData,
							this.beforeUserData.FriendData.UserID);
						this.ShowUIGuard(true);
					}
				};
			}
	
	}

	// ユーザー向けダイアログ
	public OKDialogController ShowOKDialog(string title, string message,
		string button = "OK")
	{
		// There is one panel per dialog kind, so a second call replaces the text of the first.
		// Callers attach their handlers to the returned controller.
		UIPanel panel = this.OKDialogPanel;
		panel.gameObject.SetActive(true);
		OKDialogController dialogController =
			panel.GetComponent<OKDialogController>();
		dialogController.SetMessage(title, message);
		dialogController.SetButtonLabel(button);
		return dialogController;
	}

	public YesNoDialogController ShowYesNoDialog(string title, string message,
		string buttonR = "YES", string buttonL = "NO")
	{
		UIPanel panel = this.YesNoDialogPanel;
		panel.gameObject.SetActive(true);
		YesNoDialogController dialogController =
			panel.GetComponent<YesNoDialogController>();
		dialogController.SetMessage(title, message);
		dialogController.SetButtonLabel(buttonR, buttonL);
		return dialogController;
	}

	// UI プロテクタ ///////////////////////////////////////////////

	public void ShowUIGuard(bool show)
	{
		// Does nothing when no protecter object is assigned.
		if(this.protecter == null) return;
		this.protecter.gameObject.SetActive(show);
	}

	/// <summary>
	/// isClosing keeps a second press from logging in and loading the menu twice.
	/// </summary>
	public void OnPressOK()
	{
		if(this.isClosing) return;

		NoahController.HideBanner();
		Sound.SoundManager.PlaySE("GS_Select_MorePositive");
		ShowUIGuard(true);
		this.isClosing = true;
		Network.LoginController.Login(this.loginData, false, false);
		LoadingController.LoadLevel("Menu");
	}

	//</summary>
	// 戦闘結果をつぶやく．
	//</summary>
	public void ShareBattle()
	{
		// Shares a localized message together with the battle win capture saved under the app's
		// persistent data path.
		Sound.SoundManager.PlaySE("GS_Select_Positive");
		string screenShot = UnityEngine.Application.persistentDataPath + "/" + Define.BattleWinCaptureFileName;

		SocialConnector.Share(LocalizeManager.GetLocalizeString("SysMsg_BattleResult_Tweet"),
			"http://www.studio.example/products/game/", screenShot);
	}
}
