/*
 * Runs the menu scene: it shows one UI panel at a time, loading each panel prefab the first time
 * it is needed, and swaps panels through a per-frame phase machine in Update so the old panel can
 * animate out before the new one is built. Start reads the string handed over by the loading scene
 * and decides whether to resume a battle, play a story demo or carry on. It then builds the
 * header, footer and map panel and walks a fixed start sequence in which each step calls
 * NextStartState when it is done. A stack of panel parameters backs PushPanel and PopPanel. Demo
 * scripts call back into OnDemoCall with delimited commands that show panels, move the camera or
 * hold the demo until a matching event arrives. Demo condition rows are tested against login data,
 * and a per-demo user flag keeps a finished demo from playing again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Demo;

namespace Menu
{
/// <summary>
/// Owns every menu panel, the header and footer, and the scene roots in rootObjects; other menu
/// components reach shared login data and navigation through this one instance.
/// </summary>
public class MenuController : MonoBehaviour
{
	//--リソース情報
	protected const string PanelResourceDir = "Menu/Panels/";

	//--デモフラグ情報
	protected const string DemoFlagPrefix = "DemoFlag_";

	//--パネルの遷移情報
	public enum PanelPhase
	{
		AnimOut,
		Loading,
		AnimIn,
		None,
	}
	/// <summary>
	/// Starting in AnimIn means the first Update calls OnEnter on whatever panel Start made
	/// current.
	/// </summary>
	PanelPhase panelPhase = PanelPhase.AnimIn;
	/// <summary>
	/// Stored by ShowPanel and handed to SubMenuController.OnEnter during the AnimIn phase, so the
	/// entering panel knows whether it was shown, pushed, popped or made root.
	/// </summary>
	PanelTransitionType currentPanelTransType;

	/// <summary>
	/// Member names double as prefab file names through type.ToString() in LoadSubMenu, so renaming
	/// a member means renaming its prefab; SetupSubMenus gives each member an empty slot in
	/// uiPanels.
	/// </summary>
	public enum UIPanelType
	{
		Map,
		Move,
		Party,
		Shop,
		Gacha,
		VS,
		Option,
		List,
		Detail,
		Formation,
		PowerUp,
		EvolutionConfirm,
		EvoResult,
		Sell,
		Material,
		Item,
		Town,
		Church,
		Adventurer,
		CurrentFriend,
		FriendMenu,
		Followings,
		Followers,
		ChangeName,
		GameOption,
		MoveMap,
		Messages,
		GachaCast,
		AchievementList,
		UnitBook,
		TownStorage,
		CrystalShop,
		NewsList,

		EventList,

		InviteCode,
		SerialCode,
		Backup,
		IDSearch,
		
		Agreement,

		Opponents,
		VsIDSearch,

		VsShopList,
		VsEventItemsPanel,

		LoginBonus,
		ComingSoon,

		OKDialog,
		YesNoDialog,
		SortDialog,
		TextInput,
		NewsDialog,
		BackupKeyDialog,
		AchieveNotifyDialog,

		Protector,		// messで使用するパネル
		ProtectorTransp,// messで使用するパネル（暗くなく、クリックできない）
	}

	/// <summary>
	/// Values are indexes into rootObjects (Map 0, Formation 1, Chara 2), so the inspector order of
	/// rootObjects must match this enum.
	/// </summary>
	public enum RootType
	{
		Map,
		Formation,
		Chara,
	}

	/// <summary>
	/// Pairs a panel type with its parameter; instances sit in currentPanel, prevPanel and
	/// panelStack, and Param stays settable so PopPanel can hand a returning panel new data.
	/// </summary>
	protected class UIPanelParam
	{
		public UIPanelParam(UIPanelType type, SubMenuParam param)
		{ Type = type; Param = param; }
		public UIPanelType Type { get; private set; }
		public SubMenuParam Param { get; set; }
	}

	/// <summary>
	/// These forwarders read whatever login data SetupWithLoginData passed to
	/// userDataController.Init, so they reflect later merges done through UpdateLoginData.
	/// </summary>
	public Data.UserLoginData LoginData { get { return userDataController.LoginData; } }
	public Data.UserData UserData { get { return userDataController.LoginData.UserData; } }
	public Data.UserParty UserParty { get { return userDataController.LoginData.UserParty; } }
	public Data.UserFormation UserFormation { get { return userDataController.LoginData.UserFormation; } }
	public Data.UserField UserField { get { return userDataController.LoginData.UserField; } }
	public Data.UserMaterial UserMaterial { get { return userDataController.LoginData.UserMaterial; } }
	public Data.UserItem UserItem { get { return userDataController.LoginData.UserItem; } }
	public Data.FieldEnemy FieldEnemy { get { return userDataController.LoginData.FieldEnemy; } }

	public UserDataController userDataController = new UserDataController();

	/// <summary>
	/// One key per UIPanelType, added by SetupSubMenus with a null value meaning not yet loaded;
	/// GetPanel indexes it directly, so a lookup before SetupSubMenus throws KeyNotFoundException.
	/// </summary>
	protected Dictionary<UIPanelType, UIPanel> uiPanels = new Dictionary<UIPanelType, UIPanel>();
	protected HeaderController header;
	protected FooterController footer;
	/// <summary>
	/// The panel being left; ShowPanelImpl keeps it active so its out animation can finish, and
	/// OnSubMenuAnimationEnd deactivates it afterwards.
	/// </summary>
	protected UIPanelParam prevPanel;
	protected UIPanelParam currentPanel;

	public DialogManager dialogManager;

	public HeaderController Header { get { return header; } }
	/// <summary>
	/// Dereferences currentPanel, which is first set when Start shows the map panel.
	/// </summary>
	public UIPanelType CurrentType { get { return currentPanel.Type; } }

	/// <summary>
	/// Index 0 must hold a Field.FieldManager among its children; pausing, camera control and the
	/// start sequence all look it up there.
	/// </summary>
	public GameObject[] rootObjects;
	
	public GameObject globalWallpaper;
	public GameObject defaultBgSprite;

	/// <summary>
	/// Set in Start when the loading flag is "FieldMoved" or "FirstLogin"; only read outside the
	/// code shown.
	/// </summary>
	[HideInInspector]
	public bool FieldMoved = false;
	/// <summary>
	/// Set by "wait" demo commands; each value names the event that resumes the demo: PopPanel in
	/// PopPanel, ShowMap when ShowPanelImpl builds the map, PlacedUnit in PlacedUnitFromList,
	/// SubMenuAnimEnd in OnSubMenuAnimationEnd.
	/// </summary>
	protected enum DemoWaitPhase { None, PopPanel, ShowMap, PlacedUnit, SubMenuAnimEnd }
	protected DemoWaitPhase demoWaitPhase = DemoWaitPhase.None;
	/// <summary>
	/// True while the start sequence is held back because a demo was playing when Start ran; Update
	/// releases it only when allowNextStartState is also true and the field is not paused.
	/// </summary>
	protected bool isSuspendedStartState = false;
	protected bool allowNextStartState = false;
	/// <summary>
	/// Set in Start from the loading flag or a stored stamina state; MoveVsMenu reads it, and while
	/// it is true NextStartState does not re-enable the map root at the end of the sequence.
	/// </summary>
	protected bool BackToVsMenu = false;
	/// <summary>
	/// Besides opening the VS menu, this makes SetupWithLoginData read the VS battle result instead
	/// of the login result.
	/// </summary>
	protected bool BackFromVsResult = false;
	protected bool BackToShopMenu = false;
	/// <summary>
	/// Update plays the area music once and clears this, so the BGM starts on the first frame after
	/// Start.
	/// </summary>
	protected bool willPlayBGM = false;

	/// <summary>
	/// Set by the "openRatingDialog" demo command; Update then drives m_ratingParam from None to
	/// Yes or Support through dialogs, and stops polling once it reaches No or Comp.
	/// </summary>
	private bool m_ratingFlg = false;
	public enum RatingParam { None, Yes, No, Support, Comp };
	private RatingParam m_ratingParam = RatingParam.None;
		
	/// <summary>
	/// FIFO of pending OK dialogs; _ShowOKDialogShowQueue shows the head and moves to the next
	/// entry on each OK press.
	/// </summary>
	protected List<DialogInfo> okDialogInfo = new List<DialogInfo>();

	/// <summary>
	/// Positive ExpStop values from the current area's field table, sorted ascending and rebuilt by
	/// SetupWithLoginData; ExpStop 0, 300 and 100 give [100, 300].
	/// </summary>
	protected List<int> bossExpSegments = new List<int>();
	public IList<int> BossExpSegments { get { return bossExpSegments; } }

	/// <summary>
	/// When true, ShowPanel builds the new panel in the same call instead of waiting for the old
	/// one's out animation; Start and OnDemoCall's "show" command set it only around their own
	/// calls.
	/// </summary>
	private bool forceLoadSubPane = false;
	private SubMenuPreloaderFactory preloaderFactory;

	/// <summary>
	/// NextStartState advances by declaration order, so reordering members reorders the start
	/// sequence; Init = 0 makes the first call go to LoginBonus, and None is the final resting
	/// state.
	/// </summary>
	protected enum StartMenuState
	{
		Init = 0,
		LoginBonus,
		Achievement,
		News,
		Push,
		VsMenu,
		ShopMenu,
		Shop,
		None,
	}
	protected StartMenuState currentStartState = StartMenuState.Init;

	/// <summary>
	/// Cleared when the old panel begins its out animation; AllowPanelLoad sets it again so Update
	/// can leave AnimOut.
	/// </summary>
	protected bool isAllowedPanelLoad;
	
	//フェード
	public Animator faderAnimator = null;
	/// <summary>
	/// Callback from ShowUIFader, run once by CheckFaderTransition after animator layer 0 leaves
	/// its transition; skipFaderCheck makes the first check after each request a no-op.
	/// </summary>
	protected System.Action faderCompleteAction = null;
	protected bool skipFaderCheck = false;

	/// <summary>
	/// A 1x1 white texture tinted with fadeColor and stretched over the screen by OnGUI while the
	/// alpha is above zero.
	/// </summary>
	protected Texture2D fadeTexture = null;
	protected Color fadeColor = new Color(0, 0, 0, 0);
	protected float fadeTime = 0.4f;
	protected float fadeCurrentTime = 0f;
	/// <summary>
	/// Holds the running fade coroutine so a new FadeIn or FadeOut can stop it before starting its
	/// own.
	/// </summary>
	protected IEnumerator currentCoroutine = null;
	
	/// <summary>
	/// Whatever string the previous scene left with LoadingController; the as cast in Start yields
	/// null when that data is not a string.
	/// </summary>
	protected string loadingFlags = string.Empty;

	/// <summary>
	/// Records whether OnDemoCall left the demo paused waiting for an event.
	/// </summary>
	protected bool suspendDemo = false;
	/// <summary>
	/// Set by the "keepDisableMapRoot" demo command and cleared by PlayDemo; while true, a demo's
	/// end does not unpause the field.
	/// </summary>
	private bool keepDisableMapRoot = false;
	protected string currentDemoName = string.Empty;

	/// <summary>
	/// Order matters: flags are read before any UI exists, the battle-resume path returns before
	/// setup, panels need SetupSubMenus first, and the start sequence runs only after login data
	/// and the field are initialised.
	/// </summary>
	public void Start()
	{
		NoahController.HideBanner();
		
		preloaderFactory = new SubMenuPreloaderFactory();

		Time.timeScale = 1f;
		Application.targetFrameRate = 60;
		
		// Clearing the transfer data right after reading it keeps a later scene load from seeing
		// the same flag again.
		loadingFlags = LoadingController.GetTransferData() as string;
		LoadingController.SetTransferData(null);

		if (loadingFlags == "NewUserLogin") {
			long time = AnalyticsTracker.EndPerfCounter("NewUserLogin");
			AnalyticsTracker.Timing("Loading", time, "NewUserLogin");
		}
		else if (loadingFlags == "FirstLogin") {
			long time = AnalyticsTracker.EndPerfCounter("TitleLogin");
			AnalyticsTracker.Timing("Loading", time, "TitleLogin");
		}

		// Battle画面からデモリザルトで戻って来たら、デモフラグを打つ
		if ( loadingFlags != null && loadingFlags.StartsWith ( "ExitBattleByDemo" ) )
		{
			// "ExitBattleByDemo:tutorial0101" splits into ["ExitBattleByDemo", "tutorial0101"], so
			// the second part names the demo whose end flag is set and tracked.
			string[] sep = loadingFlags.Split ( ":".ToCharArray (), System.StringSplitOptions.RemoveEmptyEntries );
			if ( 1 < sep.Length )
			{
				SetDemoEndFlag( sep[1] );
				AnalyticsTracker.TrackEvent( "Demo", sep[1], "End", Network.LoginController.NewLoginData.UserData.UserLevel );
			}
		}

		// バトル中断直後であれば、バトル画面に遷移する
		if ( loadingFlags != null && loadingFlags == "ContinueBattle" )
		{
			// Loads the battle scene with the user ID as transfer data; Start returns so no menu
			// UI is built.
			ContinueBattle( Network.LoginController.NewLoginData.UserData.UserID );
			return;
		}

		// Flags are restored before CheckNextDemo reads them; CheckNextDemo returns true only
		// after starting a battle demo scene load, and then Start stops, while a field demo starts
		// playing and Start carries on.
		Network.LoginController.NewLoginData.UserFlag.Restore();

		//--デモを再生していない場合は、フラグのチェックをする
		if ( CheckNextDemo( Network.LoginController.NewLoginData ) )
			return;

		if(loadingFlags != null)
		{
			if(loadingFlags == "FieldMoved" || loadingFlags == "FirstLogin"){
				FieldMoved = true;
			}
		}

		if( loadingFlags != null)
		{
			if(loadingFlags == "BackToVsMenu"){
				BackToVsMenu = true;
			}
		}

		// Any non-empty stored state is rewritten to "Request" and saved, and the start sequence
		// will open the VS menu.
		string vsStaminaFlag = PlayerPrefs.GetString("SnsVSStaminaRecoverState", string.Empty);
		if(! string.IsNullOrEmpty(vsStaminaFlag)) {
			PlayerPrefs.SetString("SnsVSStaminaRecoverState", "Request");
			PlayerPrefs.Save();
			BackToVsMenu = true;
		}

		if(loadingFlags != null)
		{
			if(loadingFlags == "BackFromVsResult"){
				BackFromVsResult = true;
			}
		}

		// 決済リザルトでお店に戻っていたら
		string snsStaminaFlag = PlayerPrefs.GetString("SnsStaminaRecoverState", string.Empty);
		if(! string.IsNullOrEmpty(snsStaminaFlag)) {
			PlayerPrefs.SetString("SnsStaminaRecoverState", "Request");
			PlayerPrefs.Save();
			BackToShopMenu = true;
		}

		// フェード用テクスチャを作成
		CreateFadeTexture();
		fadeColor = new Color(0, 0, 0, 0);

		//--SubMenuの作成
		SetupSubMenus();

		//--サブパネルの作成
		forceLoadSubPane = true;
		// With forceLoadSubPane set, the map panel is built and activated in this call rather than
		// after a later Update.
		ShowMapMenu();

		// Initialises userDataController and the field from the login result; the header's Init is
		// repeated below in case no login result was available.
		SetupWithLoginData();	// フィールドはインスタンス化されて非アクティブになっている
		header.Init(this);
		footer.Init(null);
		willPlayBGM = true;

		// With no demo playing the start sequence begins now; otherwise it is held until the demo
		// chain ends, CheckNextDemo sets allowNextStartState and Update sees the field unpaused.
		if (StoryPlayer.GetState() == StoryPlayer.State.Stopped) {
			// ここで一度、マップを表示してdemowaitにマップ画面が入ったときに対策
			EnableMapRoot();

			isSuspendedStartState = false;	// これを消すとbuildmodeだと動かない・・・？
			NextStartState();
		}
		else {
			isSuspendedStartState = true;
			allowNextStartState = false;
		}

		m_ratingFlg = false;
		m_ratingParam = RatingParam.None;
		forceLoadSubPane = false;
		
	}

	/// <summary>
	/// Called by the leaving panel; without this call panelPhase stays at AnimOut and the new panel
	/// is never loaded.
	/// </summary>
	public void AllowPanelLoad()
	{
		isAllowedPanelLoad = true;
	}

	// サブメニューなどがアウトアニメ終了後に呼ぶ
	public void OnSubMenuAnimationEnd ()
	{
		// prevPanel was kept active by ShowPanelImpl for its out animation and is hidden only
		// here.
		if(prevPanel != null && uiPanels.ContainsKey(prevPanel.Type))
		{
			uiPanels[prevPanel.Type].gameObject.SetActive(false);
		}
			
		//--デモの待機フェーズチェック
		if(demoWaitPhase == DemoWaitPhase.SubMenuAnimEnd)
		{
			StoryPlayer.DemoResume();
		}
	}

	// デモ終了で打つフラグをセットする
	protected void SetDemoEndFlag ( string name )
	{
		// e.g. "tutorial0101" is stored as flag "DemoFlag_tutorial0101" with value 1, which
		// CheckDemoCondition treats as already seen.
		string demoFlagName = DemoFlagPrefix + name;
		Network.LoginController.NewLoginData.UserFlag.SetFlag( demoFlagName, 1, Data.UserFlag.FlagType.Strict );
	}

	/// <summary>
	/// Each frame advances the panel phase one step, runs pending fader callbacks, starts the BGM
	/// once, releases a held start sequence and drives the rating dialog flow.
	/// </summary>
	public void Update()
	{
		switch (panelPhase)
		{
		// Stays here until AllowPanelLoad is called.
		case PanelPhase.AnimOut:
			if (isAllowedPanelLoad)
			{
				panelPhase = PanelPhase.Loading;
			}
			break;
		case PanelPhase.Loading:
			// The new panel is built in this frame and entered in the next, so Init runs one frame
			// before OnEnter.
			ShowPanelImpl();
			panelPhase = PanelPhase.AnimIn;
			break;
		case PanelPhase.AnimIn:
			UIPanel panel = null;
			if (currentPanel != null)
			{
				// Passing false avoids loading a prefab here; a panel that failed to load is
				// simply not entered.
				panel = GetPanel(currentPanel.Type, false);
			}
			if (panel != null)
			{
				SubMenuController subMenu = panel.GetComponent<SubMenuController>();
				if (subMenu)
				{
					subMenu.OnEnter(currentPanelTransType);
				}
			}
			panelPhase = PanelPhase.None;
			break;
		}
		
		CheckFaderTransition();

		// BGM再生
		if (willPlayBGM)
		{
			// Falls back to the "Field" track when the area has no table row or an empty FieldBGM.
			Table.AreaData data = Table.TableManager.GetAreaData(UserData.MapAreaID);
			string fieldBgm = "Field";
			if (data != null && data.FieldBGM != string.Empty)
			{
				fieldBgm = data.FieldBGM;
			}
			
			Sound.SoundManager.ResumedBGM(fieldBgm, 1f, 1f);
			Sound.SoundManager.PlayEnvironment("WindyField");
			willPlayBGM = false;
		}

		//--デモの処理中は、次のステートに移行しない。
		var field = rootObjects[0].GetComponentInChildren<Field.FieldManager>();
		// Releases the start sequence only after a demo ended with no further demo to play and the
		// field is running again.
		if (isSuspendedStartState
		    && allowNextStartState
		    && field != null && field.Paused == false)
		{
			isSuspendedStartState = false;
			allowNextStartState = false;
			NextStartState();
		}

		// While the flag is set and the store type allows reviews, None opens the rating question,
		// Yes shows the thank-you dialog and Support offers the support page; No and Comp end the
		// flow.
		if( m_ratingFlg == true &&
			m_ratingParam != RatingParam.No &&
			m_ratingParam != RatingParam.Comp &&
			Common.Define.Store != Common.Define.StoreType.Rakuten)	// 楽天はレビュー機能が無いので開かない 2015/01/30
		{				
			if( m_ratingParam == RatingParam.None )
			{
				RatingDialog();
			}
			else if( m_ratingParam == RatingParam.Yes )
			{
				FindStoreType();
			}
			else if( m_ratingParam == RatingParam.Support )
			{
				FindSupportType();
			}
		}
	}

	/// <summary>
	/// Only the first bonus item is shown: it pushes the LoginBonus panel and returns, and the
	/// sequence continues when that panel calls OnEndLoginBonus; with no items, queued OK dialogs
	/// are shown before moving on.
	/// </summary>
	protected void StartLoginBonus()
	{
		if (LoginData.LoginBonus != null)
		{
			foreach (var data in LoginData.LoginBonus.Items)
			{
				DialogInfo info = new DialogInfo();
				info.Title = "LoginBonus";
				info.Message = data.Name;

				var param = new LoginParam();
				param.loginBonusParam = data;
				PushLoginBonus(param);
				return;
			}

			if (okDialogInfo.Count > 0)
				ShowOKDialogShowQueue(delegate(OKDialogController sender) { NextStartState(); } );
			else
				NextStartState();
		}
		else
		{
			NextStartState();
		}
	}
	
	/// <summary>
	/// CheckAchievement returns achievements reached but not yet cleared; the PlayerPrefs key
	/// "AchiveDialogOpened_" plus the flag name marks ones already announced on this device, so
	/// each is shown once per device.
	/// </summary>
	protected void StartAchievement()
	{
		//--到達ポイント用にCheckAchivementの戻り値をListに変更
		Table.AchieveTable[] achieveTable = CheckAchievement();
		List<Table.AchieveTable> achievementList  = new List<Table.AchieveTable>();
		
		foreach(Table.AchieveTable table in achieveTable)
		{
			string flag = "AchiveDialogOpened_" + table.GetFlagName();
			int cleared = PlayerPrefs.GetInt(flag, 0);
			if(cleared != 1)
			{
				achievementList.Add(table);
				PlayerPrefs.SetInt(flag, 1);
			}
		}
		
		if (achievementList.Count > 0)
		{
			PlayerPrefs.Save();

			string titles = string.Empty;

			for(int i = 0; i < achievementList.Count; i++){
				titles += achievementList[i].Title + "\n";
			}

			UIPanel panel = GetPanel(UIPanelType.AchieveNotifyDialog, true);
			panel.gameObject.SetActive(true);
			
			AchieveNotifyDialogController controller = panel.GetComponent<AchieveNotifyDialogController>();
			controller.SetAchievements(achievementList.ToArray());
			// The sequence continues only when the notification dialog is closed.
			controller.OnClose = delegate(string ret)
			{
				NextStartState();
			};


		}
		else
		{
			NextStartState();
		}
	}
	
	/// <summary>
	/// Picks the news item with the largest DistributeID and shows it only if that ID is above the
	/// stored LastReadNewsID; IDs 5, 9 and 7 with stored "7" show item 9 and store "9".
	/// </summary>
	protected void StartNews()
	{
		if(LoginData.News != null && LoginData.News.Items.Count > 0)
		{
			string readStr = PlayerPrefs.GetString("LastReadNewsID", "0");
			long readID = long.Parse(readStr);

			//--DistributeIDの最大値を探す
			Data.NewsData news = LoginData.News.Items[0];
			foreach( Data.NewsData tempNews in LoginData.News.Items)
			{
				if(tempNews.DistributeID > news.DistributeID)
				{
					news = tempNews;
				}
			}

			if(news.DistributeID > readID)
			{
				// The field stays paused while the dialog is open and is unpaused in OnClose
				// before the next step.
				DisableMapRoot();
				DialogController controller = ShowNewsDialog(news);
				controller.OnClose = (string str) => {
					EnableMapRoot();
					NextStartState();
				};

				PlayerPrefs.SetString("LastReadNewsID", news.DistributeID.ToString());
				Network.News.MarkRequest(LoginData.UserData, news.DistributeID);
			}
			else
			{
				NextStartState();
			}
		}
		else
		{
			NextStartState();
		}
	}
	
	protected void StartPush()
	{ 
		// Registers the push ID with the user ID only once the FieldClearMap1 flag is above zero
		// and no push ID is set yet.
		if ( !AnalyticsTracker.HasPushID () && 0 < LoginData.UserFlag.GetFlag( "FieldClearMap1", 0 ).GetValue() )
		{
			AnalyticsTracker.SetPushID( UserData.UserID );
		}
		
		NextStartState();
	}
	
	protected void MoveVsMenu()
	{
		// Either flag switches to the VS menu as the root panel and highlights the VS footer
		// button before continuing.
		if(BackToVsMenu || BackFromVsResult)
		{
			ShowVSMenu();
			footer.NowPressed(FooterController.ButtonType.VS);
			
			NextStartState();
		}
		else
		{
			NextStartState();
		}
	}

	// 決済リザルトから戻って来たとき、ショップメニューに行く
	protected void MoveShopMenu ()
	{
		if ( BackToShopMenu )
		{
			ShowShopMenu ();
			footer.NowPressed ( FooterController.ButtonType.Shop );
			
			NextStartState ();
		}
		else
		{
			NextStartState ();
		}
	}

	// 購入商品が足りていないとき、お店に飛ばす
	protected void StartShop()
	{
		// With a purchase still pending, the sequence does not advance: the OK callback opens the
		// shop and then pushes the crystal shop on top of it.
		if ( CrystalShopController.HasBuyingProduct() )
		{
			ShowOKDialog( "Information", Common.LocalizeManager.GetLocalizeString("SysMsg_MenuController_StoreRamain"), "OK", delegate(OKDialogController sender) {
				PushPanel(UIPanelType.Shop, null);
				PushPanel(UIPanelType.CrystalShop, null);
			} );
		}
		else
		{
			NextStartState();
		}
	}

	/// <summary>
	/// Advances to the next enum value, e.g. Push (4) becomes VsMenu (5); at None there is no next
	/// value, so it stays None. Each call pauses the field, and only the None branch with
	/// BackToVsMenu false unpauses it.
	/// </summary>
	protected void NextStartState()
	{
		var values = Enum.GetValues(typeof(StartMenuState));
		int next = (int)currentStartState;
		if (next + 1 < values.Length)
			currentStartState = (StartMenuState) values.GetValue(next + 1);

		DisableMapRoot();
		
		Common.Debug.Log("currentState:" + currentStartState);

		if (currentStartState == StartMenuState.LoginBonus)
		{
			StartLoginBonus();
		}
		else if (currentStartState == StartMenuState.Achievement)
		{
			StartAchievement();
		}
		else if (currentStartState == StartMenuState.News)
		{
			StartNews();
		}
		else if (currentStartState == StartMenuState.Push)
		{
			StartPush();
		}
		else if (currentStartState == StartMenuState.VsMenu)
		{
			MoveVsMenu();
		}
		else if (currentStartState == StartMenuState.ShopMenu)
		{
			MoveShopMenu();
		}
		else if (currentStartState == StartMenuState.Shop)
		{
			StartShop();
		}
		else if (currentStartState == StartMenuState.None && BackToVsMenu == false)
		{
			EnableMapRoot();
		}
	}
	
	public void OnEndLoginBonus()
	{
		NextStartState();
	}
	
	public void OnGUI()
	{
		// Draws only while the alpha is above zero, so a finished FadeIn leaves nothing on screen.
		if (fadeColor.a > 0)
		{
			GUI.color = fadeColor;
			GUI.DrawTexture(new Rect(0,0, Screen.width, Screen.height), fadeTexture);
		}
	}

	/// <summary>
	/// Header and footer are instantiated as children of this object; the loop fills uiPanels with
	/// a null slot for every panel type, which GetPanel depends on.
	/// </summary>
	protected void SetupSubMenus()
	{
		var headerRes = AssetLoader.Load<GameObject>(PanelResourceDir + "Header.prefab");
		if (headerRes != null)
		{
			GameObject header_container = NGUITools.AddChild(this.gameObject, headerRes);
			header = header_container.GetComponent<HeaderController>();
		}
		
		var footerRes = AssetLoader.Load<GameObject>(PanelResourceDir + "Footer.prefab");
		if (footerRes != null)
		{
			GameObject footer_container = NGUITools.AddChild(this.gameObject, footerRes);
			footer = footer_container.GetComponent<FooterController>();
			footer.SetMenuController(this);
		}
		
		foreach (UIPanelType type in Enum.GetValues(typeof(UIPanelType)))
		{
			uiPanels.Add(type, null);
		}
	}

	/// <summary>
	/// Instantiates the prefab as a child, records its UIPanel in uiPanels and gives any
	/// SubMenuController a back-reference to this controller; returns null when the asset is not
	/// found.
	/// </summary>
	protected UIPanel LoadSubMenu(UIPanelType type)
	{
		GameObject asset = AssetLoader.Load<GameObject>(PanelResourceDir + type.ToString() + ".prefab");
		if (asset == null)
			return null;

		GameObject panel_container = NGUITools.AddChild(this.gameObject, asset);
		UIPanel panel = panel_container.GetComponent<UIPanel>();
		
		if (uiPanels.ContainsKey(type))
		{
			uiPanels[type] = panel;
		}
		else
		{
			uiPanels.Add(type, panel);
		}
		
		SubMenuController controller = panel_container.GetComponent<SubMenuController>();
		if (controller != null)
		{
			controller.SetMenuController(this);
		}
		
		return panel;
	}

	/// <summary>
	/// Merges a newer login result into the data the menu already holds and refreshes every header
	/// display.
	/// </summary>
	public void UpdateLoginData(Data.UserLoginData loginData)
	{
		LoginData.Merge(loginData);
		Header.UpdateAll();
	}

	/// <summary>
	/// Returns active achievements, in the order set by AchieveTableComparer, whose counter flag
	/// has reached the target and whose cleared flag is absent; a counter of 12 against a target of
	/// 10 with no cleared flag qualifies.
	/// </summary>
	public Table.AchieveTable[] CheckAchievement()
	{
		List<Table.AchieveTable> achievementList  = new List<Table.AchieveTable>();

		Data.UserFlag userFlag = LoginData.UserFlag;
		Table.AchieveTable[] achieveTable = Table.TableManager.GetAchieveTable();
		Array.Sort(achieveTable, new Table.AchieveTableComparer());
		foreach(Table.AchieveTable table in achieveTable)
		{
			if(table.IsActive != 1) continue;

			Data.UserFlagData flag = userFlag.GetFlag(table.Type);
			Data.UserFlagData flagCleared = userFlag.GetFlag(table.GetFlagName());
			
			//--フラグが存在しており達成条件を満たしている場合は通知ダイアログを表示する
			if(flag != null && flag.Value >= table.Value && flagCleared == null)
			{
				AchievementDialogParameter param = new AchievementDialogParameter();
				param.Type = DialogType.Achievement;
				param.AchievementInfo = table;
				achievementList.Add(table);
			}
		}
		return achievementList.ToArray();
	}

	/// <summary>
	/// Normally uses the LoginController object directly without parsing its JSON; an empty result
	/// falls back to the older controller, whose JSON is parsed into a fresh UserLoginData. After a
	/// VS battle the VS result is read instead.
	/// </summary>
	protected void SetupWithLoginData()
	{
		string jsonString = string.Empty;

		bool isForAmazon = false;

		if ( BackFromVsResult == false )
		{
	
			jsonString = Network.NetworkController<Network.LoginController>.Result;
			if (jsonString == string.Empty)
			{
				UnityEngine.Debug.LogError("Didn't get login result");
				jsonString = Network.oldNetworkController<Network.oldLoginController>.Result;
				isForAmazon = true;
			}
		}
		else
		{
			jsonString = Network.NetworkController<Network.VsBattleResult>.Result;
		}

		if (jsonString != string.Empty)
		{
			Data.UserLoginData loginData = new Data.UserLoginData(null, null);
			if ( isForAmazon == true )
			{
				Data.AwsJsonSerializer.Serialize(jsonString, loginData);
			}
			else
			{
				loginData = Network.LoginController.NewLoginData;
				Common.Debug.Log("SetupWith:" + loginData.UserData.Stamina);
			}

			userDataController.Init(loginData);

			// The field is initialised with the same data object the menu uses, so both see the
			// same state.
			var field = rootObjects[0].GetComponentInChildren<Field.FieldManager>();
			field.Init(this, loginData);
			header.Init(this);

			bossExpSegments.Clear();
			Table.FieldData[] fieldTable = Table.TableManager.GetFieldData(loginData.UserData.MapAreaID);
			foreach (var fd in fieldTable)
			{
				int exp = fd.ExpStop;
				if (exp > 0)
				{
					bossExpSegments.Add(exp);
				}
			}
			bossExpSegments.Sort();
		}

		// Both login controller instances are destroyed whether or not a result was read.
		AutoloadSingleton<Network.LoginController>.DestoryInstance();
		Network.oldNetworkController<Network.oldLoginController>.DestoryInstance();
	}

	protected Data.UnitData GetUnitData(string insId)
	{
		// An empty ID or "0" marks an empty formation slot and yields null.
		if (insId == string.Empty || insId == "0")
			return null;

		foreach (Data.UnitData unitData in LoginData.UserParty.Items)
		{
			if (unitData.InstanceID == insId)
				return unitData;
		}
		return null;
	}

	/// <summary>
	/// Finds the formation page "N00" and splits its unit list on commas and parentheses, so
	/// "(a,b,0)" becomes ["a", "b", "0"]; each of the first 12 filled slots has its character
	/// prefab loaded into the cache.
	/// </summary>
	protected void PreloadUnits()
	{
		foreach (Data.FormationData unit in LoginData.UserFormation.Items)
		{
			if (unit.PageID == "N00")
			{
				string[] units = unit.UnitInsIDs.Split(",()".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < 12; ++i)
				{
					Data.UnitData data = GetUnitData(units[i]);
					if (data != null)
					{
						Table.UnitData unitTable = Table.TableManager.GetUnitData(data.UnitID);
						string path = Chara.Util.GetPrefabPath(unitTable.GetGraphicPath());
						Chara.UnitCache.GetUnit(path);	// preload
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Runs the pending callback once animator layer 0 is out of transition, then clears it so it
	/// runs only once; the skip flag always resets, so only one check is skipped per request.
	/// </summary>
	protected void CheckFaderTransition()
	{
		if ( !skipFaderCheck && faderCompleteAction != null && !faderAnimator.IsInTransition(0))
		{
			faderCompleteAction();
			faderCompleteAction = null;
		}
		skipFaderCheck = false;
	}

	/// <summary>
	/// Replaces any callback not yet run; skipFaderCheck stops the next CheckFaderTransition from
	/// firing before the animator has reacted to the new bool.
	/// </summary>
	public void ShowUIFader(bool show, System.Action callback = null)
	{
		faderAnimator.SetBool("Show", show);
		faderCompleteAction = callback;
		skipFaderCheck = true;
	}	

	/// <summary>
	/// Switching to the Chara root also destroys its children; the material is loaded from
	/// materialPath plus ".mat" and forced to an unlit shader, and the default background shows
	/// only when the wallpaper is hidden.
	/// </summary>
	public void ShowGlobalWallpaper(bool visible, string materialPath = "")
	{
		ShowRoot(RootType.Chara);
		globalWallpaper.SetActive(visible);
		if (visible)
		{
			var r = globalWallpaper.GetComponentInChildren<MeshRenderer>();
			r.material = AssetLoader.Load<Material>(materialPath + ".mat");
			r.material.shader = Shader.Find("Unlit/Texture");
		}
		defaultBgSprite.SetActive(visible == false);
	}

	/// <summary>
	/// With loadWhenNull false, an unloaded panel returns null without touching assets; with true,
	/// a missing prefab is logged and null returned.
	/// </summary>
	public UIPanel GetPanel(UIPanelType type, bool loadWhenNull = true)
	{
		UIPanel panel = uiPanels[type];
		if (panel == null)
		{
			if (loadWhenNull)
			{
				panel = LoadSubMenu(type);
				if (panel == null)
				{
					Common.Debug.LogError("SubMenu, " + type + " can't load.");
					return null;
				}
			}
		}
		return panel;
	}

	public ISubMenuPreloader GetPreloader(UIPanelType type)
	{
		return preloaderFactory.GetPreloader(type);
	}
	
	/// <summary>
	/// Asking for the panel already current does nothing; the map hides the default background
	/// while every other panel shows it.
	/// </summary>
	public void ShowPanel(UIPanelType type, SubMenuParam param = null, PanelTransitionType ptType = PanelTransitionType.Show)
	{
		//	同じパネルが複数、表示されるのを防ぐ
		if (currentPanel != null && currentPanel.Type == type)
			return;

		currentPanelTransType = ptType;

		globalWallpaper.SetActive(false);
		if (type == UIPanelType.Map)
		{
			defaultBgSprite.SetActive(false);
		}
		else
		{
			defaultBgSprite.SetActive(true);
		}
		
		// Recorded before the switch so ShowPanelImpl can keep the outgoing panel active for its
		// animation.
		prevPanel = currentPanel;
		
		if (forceLoadSubPane)
		{
			// The forced path may still start the old panel's out animation, but loads the new one
			// immediately and sets AnimIn so Update calls OnEnter on the next frame.
			CloseCurrentPanel(type, ptType);
			UIPanelParam panelParam = new UIPanelParam(type, param);
			currentPanel = panelParam;
			ShowPanelImpl();
			panelPhase = PanelPhase.AnimIn;
		}
		else
		{
			ShowPanelPre(type, param, ptType);
		}
	}

	/// <summary>
	/// An old panel with a SubMenuController gets OnLeave and the phase waits in AnimOut for
	/// AllowPanelLoad; with no current panel or no controller, loading starts on the next Update.
	/// </summary>
	protected void CloseCurrentPanel(UIPanelType type, PanelTransitionType ptType)
	{
		bool playAnimBeforePanelLoad = false;
		if (currentPanel != null)
		{
			if (currentPanel.Type == type)
				return;

			UIPanel oldPanel = GetPanel(currentPanel.Type, false);
			if (oldPanel != null)
			{
				var oldControll = oldPanel.GetComponent<SubMenuController>();
				if (oldControll != null)
				{
					panelPhase = PanelPhase.AnimOut;
					isAllowedPanelLoad = false;
					playAnimBeforePanelLoad = true;
					oldControll.OnLeave(ptType);
				}
			}
		}
		if (playAnimBeforePanelLoad == false)
			panelPhase = PanelPhase.Loading;
	}

	/// <summary>
	/// Starts the panel's preloader before the old panel finishes leaving and attaches it to the
	/// parameter, creating a SubMenuParam if none was given; currentPanel changes now, but the
	/// panel itself is built later by Update.
	/// </summary>
	protected void ShowPanelPre(UIPanelType type, SubMenuParam param = null, PanelTransitionType ptType = PanelTransitionType.Show)
	{
		CloseCurrentPanel(type, ptType);

		var subMenu = preloaderFactory.GetPreloader(type);
		if (subMenu != null)
		{
			subMenu.Preload(this);
			if (param == null)
			{
				param = new SubMenuParam();
			}
			param.preloader = subMenu;
		}

		UIPanelParam panelParam = new UIPanelParam(type, param);
		currentPanel = panelParam;
	}

	/// <summary>
	/// Hides every loaded panel except the outgoing one, builds the current one, sets the footer
	/// button and field pause state, and hands the stored parameter to the panel's Init.
	/// </summary>
	protected void ShowPanelImpl()
	{
		Common.Debug.Log("ShowPanelImpl:" + currentPanel.Type);

		foreach (var key in uiPanels.Keys)
		{
			UIPanel panel = uiPanels[key];
			if (panel == null)
			{
				continue;
			}
			if (prevPanel != null && prevPanel.Type == key)
				continue;

			panel.gameObject.SetActive(false);
		}

		// Returns quietly when the type has no slot, which cannot happen once SetupSubMenus has
		// added every enum member.
		if(!uiPanels.ContainsKey(currentPanel.Type)){
			return;
		}
		
		UIPanel currentPanelObject = GetPanel(currentPanel.Type, true);
		
		if(currentPanelObject == null)
		{
			return;
		}

		if (currentPanel.Type == UIPanelType.Map)
		{
			footer.ShowMoveButton();

			// ロード中にActionが書き換わっているかもしれないのでここで条件付き再生
			if (demoWaitPhase == DemoWaitPhase.ShowMap)
			{
				StoryPlayer.DemoResume();
			}

			// The field runs only when no demo is playing; during a demo it stays paused.
			if (Demo.StoryPlayer.GetState() == StoryPlayer.State.Stopped)
			{
				EnableMapRoot();
			}
			else {
				DisableMapRoot();
			}
		}
		else
		{
			footer.ShowMapButton();
			DisableMapRoot();
		}
		
		
		// Init runs after activation, so a panel's own setup sees its game object active.
		currentPanelObject.gameObject.SetActive(true);

		SubMenuController subMenu = currentPanelObject.GetComponent<SubMenuController>();
		if (subMenu != null)
		{
			subMenu.Init(currentPanel.Param);
		}
		
		// ここで"UIPanelType名"を送信する
		AnalyticsTracker.TrackAppview( currentPanel.Type.ToString() );
	}


	//指定したメニューを強制的に読み込みする事を指定するセッター
	public void SetForceLoadSubPanel(bool inFlag)
	{
		forceLoadSubPane = inFlag;
	}

	/// <summary>
	/// Clearing the stack means a later PopPanel with nothing pushed falls back to the map.
	/// </summary>
	public void ShowPanelAsRoot(UIPanelType type)
	{
		panelStack.Clear();
		ShowPanel(type, null, PanelTransitionType.ToRoot);
	}
	
	//--表示してるパネルの上にパネルを積み上げる
	protected Stack<UIPanelParam> panelStack = new Stack<UIPanelParam>();

	/// <summary>
	/// The current panel is saved before switching so PopPanel can return to it with its original
	/// parameter.
	/// </summary>
	public void PushPanel(UIPanelType type, SubMenuParam param = null, bool showWallPaper = false)
	{
		panelStack.Push(currentPanel);
		ShowPanel(type, param, PanelTransitionType.Push);

		if (showWallPaper)
		{
			// Switching to the Chara root destroys its existing children before the pushed panel
			// uses it.
			ShowRoot(RootType.Chara);
		}
	}

	//--積んであるパネルに戻る
	public void PopPanel(SubMenuParam param = null)
	{
		// An empty stack returns to the map instead of failing.
		if (panelStack.Count > 0)
		{
			var panelParam = panelStack.Pop();
			if (param != null)
			{
				// The new parameter replaces the stored one, so the returning panel's Init
				// receives it.
				panelParam.Param = param;
			}
			//--一つ前のパネルに戻る
			ShowPanel(panelParam.Type, panelParam.Param, PanelTransitionType.Pop);
		}
		else
		{
			//--スタックが空っぽだったらマップに戻る
			ShowPanel(UIPanelType.Map, null, PanelTransitionType.Pop);
		}
		
		// A demo waiting for a pop resumes here, and the field stays paused while it continues.
		if(demoWaitPhase == DemoWaitPhase.PopPanel)
		{
			StoryPlayer.DemoResume();
			DisableMapRoot();
		}
	}

	public void HideUI()
	{
		header.gameObject.SetActive(false);
		footer.gameObject.SetActive(false);
	}
	public void ShowUI()
	{
		header.gameObject.SetActive(true);
		footer.gameObject.SetActive(true);
	}

	public void ShowMapMenu()
	{
		ShowPanelAsRoot(UIPanelType.Map);
	}

	public void ShowMoveMenu()
	{
		ShowPanelAsRoot(UIPanelType.Move);
	}

	public void ShowPartyMenu()
	{
		ShowPanelAsRoot(UIPanelType.Party);
	}

	public void ShowShopMenu()
	{
		ShowPanelAsRoot(UIPanelType.Shop);
	}

	public void ShowGachaMenu()
	{
		ShowPanelAsRoot(UIPanelType.Gacha);
	}

	public void ShowVSMenu()
	{
		ShowPanelAsRoot(UIPanelType.VS);
	}

	public void ShowOptionMenu()
	{
		ShowPanelAsRoot(UIPanelType.Option);
	}

	/// <summary>
	/// Opens the unit list in single-select mode; the chosen unit leads to the Detail panel.
	/// </summary>
	public void PushUnitList()
	{
		UnitListParam param = new UnitListParam();
		param.Func = UnitListFunctionType.UnitSelect;
		param.Target = UIPanelType.Detail;
		PushPanel(UIPanelType.List, param);
	}
	
	public void PushSacrificeList()
	{
	}

	public void PushUnitSell()
	{
		// Multi-select list for selling; protected units cannot be picked.
		UnitListParam param = new UnitListParam();
		param.Func = UnitListFunctionType.UnitSelectMulti;
		param.Target = UIPanelType.Detail;
		param.CanSelectProtectedUnit = false;
		PushPanel(UIPanelType.Sell, param);
	}

	public void PushMaterial()
	{
		PushPanel(UIPanelType.Material, null);
	}

	public void PushItem()
	{
		// The sell list and item list receive their data through the parameter objects built here.
		ItemListParam param = new ItemListParam();
		param.userItemList = UserItem;
		PushPanel(UIPanelType.Item, param);
	}

	public void PushUnitDetail(Data.UnitData unit, UnitListParam unitParam = null)
	{
		UnitDetailParam param = new UnitDetailParam();
		param.unitData = unit;
		
		// The detail panel receives the Chara root, and the unit list parameter is passed along so
		// the panel can hand back to the list it came from.
		param.charaRoot = rootObjects[(int)RootType.Chara];
		param.saveUnitList = unitParam;

		ShowRoot(RootType.Chara);
		PushPanel(UIPanelType.Detail, param);
	}
	
	public void PushUnitFormation(FormationController.FormationType type = FormationController.FormationType.Normal, Data.VsData vsData = null)
	{
		FormationMenuParam param = new FormationMenuParam();
		if(LoginData != null){
			param.user = LoginData.UserData;
			param.party = LoginData.UserParty;
			param.form = LoginData.UserFormation;
		}
		param.formationType = type;
		param.vsData = vsData;
		// Formation works on the Formation root; login fields are copied only when login data
		// exists.
		param.formationRoot = rootObjects[(int)RootType.Formation];
		
		PushPanel(UIPanelType.Formation, param);
	}

	public void PushUnitPowerUp()
	{
		UnitListParam param = new UnitListParam();
		param.Func = UnitListFunctionType.UnitSelect;
		param.Target = UIPanelType.PowerUp;
		PushPanel(UIPanelType.List, param);
	}

	public void PushUnitEvolution()
	{
		UnitListParam param = new UnitListParam();
		param.Func = UnitListFunctionType.UnitSelect;
		param.Target = UIPanelType.EvolutionConfirm;
		PushPanel(UIPanelType.List, param);
	}
	
	public void PushVsMatching(OpponentEventParam param = null)
	{
		PushPanel(UIPanelType.Opponents, param);
	}

	public void PushVsSearch()
	{
		PushPanel(UIPanelType.VsIDSearch);
	}

	public void PushBPShop(SubMenuParam param)
	{
		PushPanel(UIPanelType.VsShopList, param);
	}
	
	public void PushVsEventItemsPanel(SubMenuParam param = null)
	{
		PushPanel (UIPanelType.VsEventItemsPanel, param);
	}

	protected void PushLoginBonus(SubMenuParam param)
	{
		PushPanel(UIPanelType.LoginBonus, param);
	}

	/// <summary>
	/// Shows the Map root but pauses the field, so the map stays visible while frozen behind menus
	/// and demos.
	/// </summary>
	public void DisableMapRoot()
	{
		ShowRoot(RootType.Map);
		rootObjects[0].GetComponentInChildren<Field.FieldManager>().Paused = true;
		Common.Debug.Log("FM:Paused by MenuController");
	}

	public void EnableMapRoot()
	{
		ShowRoot(RootType.Map);
		rootObjects[0].GetComponentInChildren<Field.FieldManager>().Paused = false;
		Common.Debug.Log("FM:Resume by MenuController");
	}

	/// <summary>
	/// Activates only the chosen root and deactivates the others; choosing Chara also destroys
	/// every child under that root, so anything placed there before is gone after each call.
	/// </summary>
	public void ShowRoot(RootType root)
	{
		for (int i = 0; i < rootObjects.Length; i++)
		{
			if (i == (int)root)
			{
				rootObjects[i].SetActive(true);
			}
			else
			{
				rootObjects[i].SetActive(false);
			}
		}
		rootObjects[((int)root)].SetActive(true);

		//--キャラクタが表示されているときに、キャラクタを消したら評価を上げるだけのリソースが消えちゃうであろうので
		//--子を削除する。
		//--良くない処理だが、ルートを都度都度何で削除してるのかわかわないので
		//--ルートに付いているスクリプトにitem判定おいて消すほうがいいのかも。
		if(root == RootType.Chara){
			// Children are gathered into a list before destroying them rather than destroyed while
			// iterating the transform.
			List<GameObject> children = new List<GameObject>();
			foreach(Transform child in rootObjects[((int)root)].transform)
			{
				children.Add(child.gameObject);
			}
			
			children.ForEach(child => Destroy(child));
		}
	}
	
	public void HideAllRoot()
	{
		for (int i = 0; i < rootObjects.Length; i++)
		{
			rootObjects[i].SetActive(false);
		}
	}

	/// <summary>
	/// Loads the Protector panel on first use and toggles it; ShowUIGuardTransp does the same with
	/// the transparent variant.
	/// </summary>
	public void ShowUIGuard(bool show)
	{
		UIPanel panel = GetPanel(MenuController.UIPanelType.Protector, true);
		if (panel == null)
			return;

		panel.gameObject.SetActive(show);
	}

	public void ShowUIGuardTransp(bool show)
	{
		UIPanel panel = GetPanel(MenuController.UIPanelType.ProtectorTransp, true);
		if (panel == null)
			return;
		
		panel.gameObject.SetActive(show);
	}

	public void ShowOKDialogPushQueue(DialogInfo info)
	{
		okDialogInfo.Add(info);
	}

	public void ShowOKDialogShowQueue(System.Action callback)
	{
		ShowOKDialogShowQueue((sender) => { callback(); });
	}

	/// <summary>
	/// Starts the coroutine by name, so the method name string must match ShowOKDialogShowQueueCo.
	/// </summary>
	public void ShowOKDialogShowQueue(OKDialogController.OnPressOKDelegate onEnd)
	{
		StartCoroutine("ShowOKDialogShowQueueCo", onEnd);
	}

	public IEnumerator ShowOKDialogShowQueueCo(OKDialogController.OnPressOKDelegate onEnd)
	{
		yield return null; // 1frame待つと、マップ移動直後のisKeyDownの誤検知を回避できます
		_ShowOKDialogShowQueue(onEnd);
	}

	/// <summary>
	/// Shows the head of the queue and chains the rest: every OK but the last starts another pass,
	/// and the last runs onEnd; with three queued, two OKs show the next dialog and the third runs
	/// onEnd. An empty queue logs an error and onEnd never runs.
	/// </summary>
	protected void _ShowOKDialogShowQueue(OKDialogController.OnPressOKDelegate onEnd)
	{
		OKDialogController.OnPressOKDelegate recursive = delegate(OKDialogController sender)
		{
			ShowOKDialogShowQueue(onEnd);
		};

		if (okDialogInfo.Count == 0)
		{
			Common.Debug.LogError("No Queue");
			return;
		}
		if (okDialogInfo.Count == 1)
		{
			recursive = onEnd;
		}

		DialogInfo info = okDialogInfo[0];
		okDialogInfo.Remove(info);

		var controller = ShowOKDialog(info.Title, info.Message, info.Button, null);
		controller.AttachOKEvent(recursive);
	}

	/// <summary>
	/// Reuses the one OKDialog panel, so a second call before the first is closed overwrites its
	/// text and callback.
	/// </summary>
	public OKDialogController ShowOKDialog(string title, string message, string button = "OK", System.Action<OKDialogController> callback = null)
	{
		UIPanel panel = GetPanel(UIPanelType.OKDialog, true);
		if (panel == null)
			return null;

		panel.gameObject.SetActive(true);

		OKDialogController popup = panel.GetComponent<OKDialogController>();

		popup.SetMessage(title, message);
		popup.SetButtonLabel(button);
		popup.OnPressAction = callback;
		return popup;
	}

	public YesNoDialogController ShowYesNoDialog(string title, string message, string buttonR = "YES", string buttonL = "NO", System.Action<YesNoDialogController> callback = null)
	{
		UIPanel panel = GetPanel(UIPanelType.YesNoDialog, true);
		if (panel == null)
			return null;
		
		panel.gameObject.SetActive(true);
		
		YesNoDialogController popup = panel.GetComponent<YesNoDialogController>();
		popup.SetMessage(title, message);
		popup.SetButtonLabel(buttonR, buttonL);
		popup.OnPressEvent = callback;
		
		return popup;
	}

	public DialogController ShowNewsDialog (Data.NewsData data)
	{
		// The news panel is loaded on demand; its controller is returned so the caller can attach
		// OnClose.
		UIPanel panel = GetPanel(UIPanelType.NewsDialog);
		if (panel == null)
			return null;

		panel.gameObject.SetActive(true);

		NewsDialogParameter param = new NewsDialogParameter();
		param.newsData = data;
	
		NewsDialogController popup = panel.GetComponent<NewsDialogController>();
		popup.Init(param);

		return popup;
	}

	public void ShowSortDialog(System.Action<SortDialogController> callback = null)
	{
		UIPanel panel = GetPanel(UIPanelType.SortDialog);
		if (panel != null)
		{
			panel.gameObject.SetActive(true);
			SortDialogController popup = panel.GetComponent<SortDialogController>();
			popup.onPressAction = callback;
		}
	}

	public void ShowTextInputDialog(System.Action<TextInputDialogController> callback = null)
	{
		UIPanel panel = GetPanel(UIPanelType.TextInput);
		if (panel != null)
		{
			panel.gameObject.SetActive(true);
			TextInputDialogController popup = panel.GetComponent<TextInputDialogController>();
			popup.OnPressEvent = callback;
		}
	}

	public BackupKeyDialogController ShowBackupKeyDialog(string code, string expire, System.Action<BackupKeyDialogController> callback = null)
	{
		UIPanel panel = GetPanel(UIPanelType.BackupKeyDialog);
		if (panel == null)
			return null;

		panel.gameObject.SetActive(true);

		BackupKeyDialogController popup = panel.GetComponent<BackupKeyDialogController>();
		popup.SetCode(code, expire);
		popup.OnPressAction = callback;

		return popup;		
	}

	private void CreateFadeTexture()
	{
		// A single white pixel is enough because OnGUI stretches it and tints it with fadeColor.
		fadeTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		fadeTexture.SetPixel(0, 0, Color.white);
		fadeTexture.Apply();
	}
	
	public bool IsTransitioning { get; set; }
	/// <summary>
	/// Makes the overlay opaque at once and fades it to clear; fadeCurrentTime starts at delay, so
	/// delay 0 and duration 0.3 fade linearly over 0.3 s, while a zero or negative duration clears
	/// it immediately.
	/// </summary>
	public void FadeIn(float delay = 0f, float duration = 0.3f)
	{
		fadeCurrentTime = delay;
		fadeColor.a = 1;
		fadeTime = duration;
		if (currentCoroutine != null)
		{
			StopCoroutine(currentCoroutine);
		}
		currentCoroutine = FadeInUpdate();
		StartCoroutine(currentCoroutine);
		IsTransitioning = true;
	}
	
	protected IEnumerator FadeInUpdate()
	{
		while (fadeTime > 0 && fadeCurrentTime < fadeTime)
		{
			fadeCurrentTime += Time.deltaTime;
			fadeColor.a = 1 - (fadeCurrentTime / fadeTime);
			yield return null;
		}
		fadeColor.a = 0;
		IsTransitioning = false;
	}

	/// <summary>
	/// Mirror of FadeIn: the alpha rises from 0 to 1 and stays opaque until a FadeIn clears it.
	/// </summary>
	public void FadeOut(float delay = 0f, float duration = 0.3f)
	{
		fadeCurrentTime = delay;
		fadeColor.a = 0;
		fadeTime = duration;
		
		if (currentCoroutine != null)
		{
			StopCoroutine(currentCoroutine);
		}
		currentCoroutine = FadeOutUpdate();
		StartCoroutine(currentCoroutine);
		IsTransitioning = true;
	}
	
	protected IEnumerator FadeOutUpdate()
	{
		while (fadeTime > 0 && fadeCurrentTime < fadeTime)
		{
			fadeCurrentTime += Time.deltaTime;
			fadeColor.a = fadeCurrentTime / fadeTime;
			yield return null;
		}
		
		fadeColor.a = 1;
		IsTransitioning = false;
	}

	/// <summary>
	/// The user ID becomes the transfer data read by the battle scene, and the level loads and
	/// switches automatically.
	/// </summary>
	public void ContinueBattle ( int userId )
	{
		var opt = new LoadingController.LoadingOption();
		opt.SkipFadeOutOnEnter = true;
		opt.AutoLoadLevel = true;
		opt.AutoSwitchLevel = true;
		
		LoadingController.SetTransferData( userId );
		LoadingController.LoadLevel("Battle", opt);
	}

	//--デバッグで作ったチュートリアル作製用のデータを
	//--ロールバック時に使ったので、チュートリアルではないが
	//--チュートリアル用のメソッドを作成
	public void BeginDemoBattle(string demoName)
	{
		// リクエストを打っておく
		// Battleシーンに移行してからリクエストを打つと、お別れ挨拶でログインデータを作る前に
		// バトルが終わってしまう可能性がある
		Network.BattleRequest.RequestDemo( Network.LoginController.NewLoginData.UserData, demoName );
		
		// The battle scene receives the current login data and a fixed background type through the
		// transfer data.
		var fieldData = new Data.BattleFieldData();
		fieldData.loginData = Network.LoginController.NewLoginData;
		fieldData.bgType = Data.BattleBGType.BossLit;
		LoadingController.SetTransferData(fieldData);

		var opt = new LoadingController.LoadingOption();
		opt.SkipFadeOutOnEnter = true;
		LoadingController.LoadLevel("Battle", opt);
	}

	//--これを呼ぶとフッターが非表示になる。
	public void HideFooter()
	{
		footer.gameObject.SetActive(false);
	}
	//--これを呼ぶとフッターが表示される
	public void ShowFooter()
	{
		footer.gameObject.SetActive(true);
	}

	/// <summary>
	/// The end action marks the demo as seen, unpauses the field unless keepDisableMapRoot was set,
	/// resets the camera and calls CheckNextDemo, which chains demos and eventually releases a held
	/// start sequence.
	/// </summary>
	public void PlayDemo(string demoName)
	{
		DisableMapRoot();
		keepDisableMapRoot = false;

		Common.Debug.Log("PlayDemo:" + demoName);
		currentDemoName = demoName;
		StoryPlayer.PlayWithScript(demoName, "Default");
		StoryPlayer.DemoCallAction(this.OnDemoCall);
		StoryPlayer.DemoEndAction(() =>
		{
			Common.Debug.Log("EndDemo:" + demoName);
			SetDemoEndFlag( demoName );
			AnalyticsTracker.TrackEvent( "Demo", demoName, "End", UserData.UserLevel );

			if (demoName == "tutorial0101")
			{
				AnalyticsTracker.TutorialComplete();
			}
			
			if (keepDisableMapRoot == false)
			{
				EnableMapRoot();
			}
			
			ResetCameraPos();
			ResetCameraAngleOffset();

			CheckNextDemo( LoginData );
		});
	}

	/// <summary>
	/// Commands are split on "|" and ",", so "camera|angle|30|0|1.5" becomes five parts; commands
	/// that set log keep the demo paused until a later resume, and every other command resumes it
	/// at the end of this method.
	/// </summary>
	public void OnDemoCall(string param)
	{
		Common.Debug.Log("Demo call:" + param);
		string[] param_array = param.Split("|,".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
		bool log = false;
		if(param_array.Length > 0 && param_array[0] == "fadeIn"){
			FadeIn(0f, 0.3f);
		}
		else if(param_array.Length > 0 && param_array[0] == "fadeOut"){
			FadeOut(0f, 0.3f);
		}else if( param_array.Length > 1 && param_array[0] == "show"){
			// Forced loading makes the requested panel appear before the demo continues; it is
			// cleared again after the command.
			forceLoadSubPane = true;
			if(param_array[1] == "textDialog"){
				if(param_array.Length > 2 && param_array[2] == "setUserName")
				{
					ShowNameInput(() =>
					{
						StoryPlayer.DemoResume();
					});
					log = true;
				}
			}
			else if(param_array[1] == "gacha"){
				ShowGachaMenu();
			}
			else if(param_array[1] == "map")
			{
				if(CurrentType != UIPanelType.Map){
					ShowMapMenu();
					DisableMapRoot();
				}
			}
			else if(param_array[1] == "party")
			{
				ShowPartyMenu();
			}
			else if(param_array[1] == "formation")
			{
				PushUnitFormation();
			}
			else if(param_array[1] == "friend")
			{
				PushPanel(UIPanelType.Adventurer);
			}
			forceLoadSubPane = false;
		}else if( param_array.Length > 1 && param_array[0] == "exec"){
			if(param_array[1] == "premiumGachaFree")
			{
				GachaController controller = GetComponentInChildren<GachaController>();
				if(controller != null){
					controller.PremiumFree01();
				}
			}else if(param_array[1] == "applyFormation")
			{
				FormationController controller = GetComponentInChildren<FormationController>();
				controller.PushBackButton();	// gcheck
			}
		}else if( param_array.Length > 1 && param_array[0] == "focus"){
			if(param_array.Length > 2 && param_array[2] == "false"){
				HideFocusPanel(param_array[1]);
			}else{
				ShowFocusPanel(param_array[1]);
			}
		}else if( param_array.Length > 1 && param_array[0] == "move"){
			// The running demo is marked finished before leaving, because the scene reloads with
			// "FieldMoved" after the area change and the end action never runs.
			SetDemoEndFlag( currentDemoName );
			AnalyticsTracker.TrackEvent( "Demo", currentDemoName, "End", UserData.UserLevel );

			string mapID = param_array[1];
			Network.LoginController.MoveArea( LoginData.UserData, mapID );
			LoadingController.SetTransferData("FieldMoved");
			LoadingController.LoadLevel("Menu");
			log = true;
		}else if( param_array.Length > 0 && param_array[0] == "wait"){
			
			log = true;

			//--デフォルトで挙動するのはパネル切り替えのみ
			demoWaitPhase = DemoWaitPhase.None;

			if(param_array.Length > 1 && param_array[1] == "popMenu" ){

				// "wait|popMenu" always waits for the next pop; "wait|popMenu|Shop" waits only if
				// Shop is the current panel, otherwise the demo resumes at once.
				if(param_array.Length <= 2 || (param_array.Length > 2 && param_array[2] == CurrentType.ToString())){
					demoWaitPhase = DemoWaitPhase.PopPanel;
				}else{
					log = false;
				}
			}else if(param_array.Length > 1 && param_array[1] == "showMap"){
				demoWaitPhase = DemoWaitPhase.ShowMap;
			}else if(param_array.Length > 1 && param_array[1] == "placedUnit"){
				demoWaitPhase = DemoWaitPhase.PlacedUnit;
			}
			else if(param_array.Length > 1 && param_array[1] == "subMenuAnimEnd"){
				demoWaitPhase = DemoWaitPhase.SubMenuAnimEnd;
			}
		}
		else if( param_array.Length > 1 && param_array[0] == "camera")
		{
			if(param_array[1] == "moveToBoss")
			{
				SetCameraPosToBoss();
			}
			else if(param_array[1] == "angle" && param_array.Length > 2)
			{
				float angle = 0;
				float.TryParse(param_array[2], out angle);
				// Angles are negated before use: "camera|angle|30" sets -30, and
				// "camera|angle|30|0|1.5" animates from -30 to 0 over 1.5 with a missing time
				// treated as 0.
				if(param_array.Length == 3)
				{
					SetCameraAngle(-angle);
				}
				else
				{
					float end = 0;
					float.TryParse(param_array[3], out end);
					float time = 0;
					if (param_array.Length > 4)
					{
						float.TryParse(param_array[4], out time);
					}
					
					SetCameraAngle(-angle, -end, time);
				}
			}
		}
		else if( param_array.Length > 0 && param_array[0] == "keepDisableMapRoot")
		{
			keepDisableMapRoot = true;
		}
		else if( param_array.Length > 0 && param_array[0] == "openRatingDialog" )
		{
			m_ratingFlg = true;
		}
		else if (param_array.Length > 0 && param_array[0] == "openRatingDialog2")
		{
			// Asks at once rather than through Update, and on Yes opens the review page of the
			// store the build targets before tracking the answer.
			ShowYesNoDialog(Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Message"),
			                Common.LocalizeManager.GetLocalizeString("SysMsg_MenuController_Rating1"),
			                "YES",
			                "NO",
			                (YesNoDialogController obj) => 
			{
				if(obj.Result == YesNoDialogController.ResultType.Yes)
				{
					if( Common.Define.Store == Common.Define.StoreType.AppStore )
						Application.OpenURL("itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=APP_STORE_ID&pageNumber=0&sortOrdering=1&type=Purple+Software&mt=8");
					else if( Common.Define.Store == Common.Define.StoreType.GooglePlay )
						Application.OpenURL("market://details?id=com.example.app");
					AnalyticsTracker.TrackEvent("Rating", "1-4", "StoreOpen", 1);
				}
				else
				{
					AnalyticsTracker.TrackEvent("Rating", "1-4", "No", 0);
				}
			});			
		}
		
		suspendDemo = log;
		
		if(!log){
			StoryPlayer.DemoResume();
		}
	}
	
	/// <summary>
	/// Only records the answer; Update acts on the new value on the next frame.
	/// </summary>
	private void RatingDialog()
	{
		ShowYesNoDialog( Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Message"),
			Common.LocalizeManager.GetLocalizeString("SysMsg_MenuController_Rating2"),
			"YES",
			"NO",
			(YesNoDialogController obj) => 
			{
				if( obj.Result == YesNoDialogController.ResultType.Yes )
				{
					m_ratingParam = RatingParam.Yes;
					AnalyticsTracker.TrackEvent("Rating", "1-2",
					                                "Yes", 1);
				}
				else
				{
					m_ratingParam = RatingParam.Support;
					AnalyticsTracker.TrackEvent("Rating", "1-2",
					                                "No", 0);
				}
				return;
			});
	}

	/// <summary>
	/// Sets Comp first so Update stops the flow, and stores a server flag recording the positive
	/// answer.
	/// </summary>
	private void FindStoreType()
	{
		ShowOKDialog( Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Message"),
			Common.LocalizeManager.GetLocalizeString("SysMsg_MenuController_Thank1"),
			"OK",
			null);

		m_ratingParam = RatingParam.Comp;

		LoginData.UserFlag.SetFlag( "Rating1-2GoodReaction", 1, Data.UserFlag.FlagType.Server );
	}

	/// <summary>
	/// Yes opens the support page and ends the flow with Comp; No ends it with No.
	/// </summary>
	private void FindSupportType()
	{			
		ShowYesNoDialog( Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Message"),
			Common.LocalizeManager.GetLocalizeString("SysMsg_MenuController_Thank2"),
			"YES",
			"NO",
			(YesNoDialogController inObj) =>
			{
				if( inObj.Result == YesNoDialogController.ResultType.Yes )
				{
					Application.OpenURL( "http://www.support.example/support/" );
					m_ratingParam = RatingParam.Comp;
				}
				else
				{
					m_ratingParam = RatingParam.No;
				}
			});
	}


	
	/// <summary>
	/// Loads "Menu/Tutorial/Focus_" plus the name and adds it as a child; HideFocusPanel finds it
	/// later by the instantiated name with the "(Clone)" suffix.
	/// </summary>
	protected void ShowFocusPanel(string name)
	{
		GameObject obj = AssetLoader.Load<GameObject>("Menu/Tutorial/Focus_" + name + ".prefab");
		if(obj != null)
		{
			GameObject container = NGUITools.AddChild(this.gameObject, obj);
			FocusPanelController panel = container.GetComponent<FocusPanelController>();
			
			if(panel != null)
			{
				panel.menuController = this;
			}
		}
	}
	
	protected void HideFocusPanel(string name)
	{
		// Only the first child with the matching name is destroyed.
		Transform t = this.transform.FindChild("Focus_" + name + "(Clone)");
		if(t != null)
		{
			Destroy(t.gameObject);
		}
	}
	
	protected void SetCameraPosToBoss()
	{
		// The camera moves only when the field exists and a boss has appeared.
		var field = rootObjects[0].GetComponentInChildren<Field.FieldManager>();
		if (field != null && field.enemyManager.IsBossAppeared)
		{
			Vector3 bossPos = field.enemyManager.GetBossPos();
			field.player.SetCameraFocusPos(bossPos);
		}
	}
	
	//--カメラの位置をプレーヤーに戻す
	protected void ResetCameraPos()
	{
		var field = rootObjects[0].GetComponentInChildren<Field.FieldManager>();
		if (field != null)
		{
			field.player.ResetCamera();
		}
	}
	
	protected void SetCameraAngle(float offset)
	{
		var field = rootObjects[0].GetComponentInChildren<Field.FieldManager>();
		if (field != null)
		{
			field.SetCameraAngle(offset);
		}
	}
	
	protected void SetCameraAngle(float ofsFrom, float ofsTo, float duration)
	{
		var field = rootObjects[0].GetComponentInChildren<Field.FieldManager>();
		if (field != null)
		{
			field.SetCameraAngle(ofsFrom, ofsTo, duration);
		}
	}
	
	protected void ResetCameraAngleOffset()
	{
		var field = rootObjects[0].GetComponentInChildren<Field.FieldManager>();
		if (field != null)
		{
			field.SetCameraAngle(0);
		}
	}
	
	// デモ再生中に再生を止めてメニューを表示しているときはメニュー表示を検知して止まっているフローを再開させるメソッドを呼ぶ
	public void ResumeDemo()
	{
		// Resumes unconditionally, unlike PlacedUnitFromList, which resumes only when the demo is
		// waiting for a placed unit.
		StoryPlayer.DemoResume();
	}

	// デモ再生中に止まっているフローを再開させるメソッドを呼ぶ  ユニット配置が必要な機能をデモ再生中に使うときに使う
	public void PlacedUnitFromList()
	{
		if(demoWaitPhase == DemoWaitPhase.PlacedUnit)
		{
			StoryPlayer.DemoResume();
		}
	}

	/// <summary>
	/// Asks for a name and then a confirmation; No starts again from the text input, and Yes saves
	/// the name on the server with the touch guard shown until the reply arrives, then runs
	/// callback.
	/// </summary>
	protected void ShowNameInput (System.Action callback)
	{
		ShowTextInputDialog( delegate(TextInputDialogController input) {
			
			ShowYesNoDialog(Common.LocalizeManager.GetLocalizeString("SysMsg_Common_InputConfirm"),
			                string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_MenuController_InputConf"), input.Text),
			                Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), 
			                Common.LocalizeManager.GetLocalizeString("SysMsg_Common_No"),
			                delegate(YesNoDialogController yesno) {

					if (yesno.Result == YesNoDialogController.ResultType.Yes)
					{
						LoginData.UserData.UserName = input.Text;
						ShowUIGuard( true );
						Network.NewUserCreate.SetUserName( LoginData, delegate(Data.UserLoginData obj) {
							ShowUIGuard( false );
							if ( callback != null )
							{
								callback();
							}
							AutoloadSingleton<Network.NewUserCreate>.DestoryInstance();
						} );
					}
					else
					{
						ShowNameInput(callback);
					}
				});
		});
	}

	// 再生するデモが無くなるまでデモ再生を続ける
	protected bool CheckNextDemo( Data.UserLoginData data )
	{
		// Looks for the first unseen field demo whose conditions hold; with none left and the
		// start sequence held, it lets Update release it.
		Table.DemoConditions demoData = CheckDemoCondition( data, null, "Field" );
		if ( demoData != null )
		{
			// 条件に合致するデータが存在するので再生する
			AnalyticsTracker.TrackEvent( "Demo", demoData.DemoName, "Begin", data.UserData.UserLevel );

			// A battle demo loads another scene, so true tells Start to stop; a field demo returns
			// false and plays in this scene.
			if ( demoData.Option != null && demoData.Option == "DemoBattle" )
			{
				// バトルデモ
				// このモードは１回ずつしか再生できない
				BeginDemoBattle( demoData.DemoName );
				return true;
			}

			PlayDemo( demoData.DemoName );
		}
		else if ( isSuspendedStartState )
		{
			allowNextStartState = true;	// これはstartからだけ呼ばれる
		}

		return false;
	}

	// 現在の条件でデモ再生ができるか判定する  未読のデモテーブルの条件で全ての項目を検索して最初にマッチしたものを返す
	public Table.DemoConditions CheckDemoCondition( Data.UserLoginData loginData, Data.FieldEnemyData enemyData, string phase )
	{
		// Walks the demo table for the phase in order and returns the first demo whose flag is
		// missing or zero and whose conditions all hold; missing user flags count as unseen.
		Table.DemoConditions[] demoList = Table.TableManager.GetDemoConditions( phase );
		foreach ( Table.DemoConditions data in demoList )
		{
			string demoFlagName = DemoFlagPrefix + data.DemoName;
			Data.UserFlagData flag = loginData.UserFlag == null ? null : loginData.UserFlag.GetFlag( demoFlagName );
			if ( flag == null || 0 == flag.GetValue() )
			{
				//保存されているデモフラグが見てなかったら
				if ( CheckDemoConditionsStr( loginData, enemyData, data.Conditions ) )
				{
					return data;
				}
			}
		}

		return null;
	}

	// テーブルに書かれている条件に、ログインデータが合致しているか検証する
	protected bool CheckDemoConditionsStr( Data.UserLoginData loginData, Data.FieldEnemyData enemyData, string conditions )
	{
		// Conditions joined with "|" must all hold, each written as key,operator,value;
		// "BossExp,GE,100|UserFlag,FieldClearMap1,EQ,0" is true when BossExp is 150 and the flag
		// is unset, since a missing flag reads as "0". Empty conditions never match.
		if ( conditions == null || conditions == string.Empty )
		{
			return false;
		}
		
		// A|B|Cは「A、B、Cすべての条件を満たす」
		string[] conditionArray = conditions.Split( "|".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries );
		foreach ( string conditionStr in conditionArray )
		{
			// A,B,Cの各条件を評価する
			// A,B,C形式
			string[] expr = conditionStr.Split( ",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries );
			if ( 0 < expr.Length )
			{
				// An operator other than the six checked below matches no branch, so that
				// condition passes.
				string expression = "EQ";
				string rightStr = string.Empty;
				string valueStr = string.Empty;

				if ( expr.Length > 2 && expr[0] == "MapAreaID" )
				{
					expression = expr[1];
					rightStr = expr[2];
					valueStr = loginData.UserData.MapAreaID;
				}
				else if ( expr.Length > 3 && expr[0] == "UserFlag" )
				{
					expression = expr[2];
					rightStr = expr[3];
					int value = loginData.UserFlag.GetFlag( expr[1], 0 ).GetValue();
					valueStr = value.ToString();
				}
				else if ( 2 < expr.Length && expr[0] == "BossExp" )
				{
					expression = expr[1];
					rightStr = expr[2];
					valueStr = loginData.UserField.BossExp.ToString();
				}
				else if ( 2 < expr.Length && expr[0] == "EnemyPatternID" && enemyData != null )
				{
					expression = expr[1];
					rightStr = expr[2];
					valueStr = enemyData.PatternID;
				}
				else if ( 2 < expr.Length && expr[0] == "TownStorage" )
				{
					expression = expr[1];
					rightStr = expr[2];
					// Counts storage entries that hold a unit with a non-empty unit ID.
					IList<Data.TownStorageData> itemList = loginData.TownUnitStorage.Items;
					int count = 0;
					foreach ( Data.TownStorageData item in itemList )
					{
						if ( null == item ) continue;
				
						if ( null == item.Unit ) continue;
						if ( null == item.Unit.UnitID || item.Unit.UnitID == string.Empty ) continue;

						count ++;
					}
					valueStr = count.ToString();
				}
				else {
					// An unknown key, too few parts or an EnemyPatternID test without enemy data
					// fails the whole set.
					return false;	// match no item
				}

				{
					float leftValue = 0;
					float rightValue = 0;
					// Values that fail to parse become 0 for the numeric operators, while EQ and
					// NE compare the raw strings, so "1.0" EQ "1" fails but "1.0" GE "1" holds.
					float.TryParse( valueStr, out leftValue );
					float.TryParse( rightStr, out rightValue );

					if ( expression == "EQ" )
					{
						if ( valueStr != rightStr )
						{
							// equal to
							return false;
						}

					}
					else if ( expression == "NE" )
					{
						if ( valueStr == rightStr )
						{
							// not equal to
							return false;
						}
					}
					else if ( expression == "LT" )
					{
						if ( leftValue >= rightValue )
						{
							// less than
							return false;
						}
					}
					else if ( expression == "LE" )
					{
						if ( leftValue > rightValue )
						{
							// less equal
							return false;
						}
					}
					else if ( expression == "GT" )
					{
						if ( leftValue <= rightValue )
						{
							// greater than
							return false;
						}
					}
					else if ( expression == "GE" )
					{
						if ( leftValue < rightValue )
						{
							// greater equal
							return false;
						}
					}
				}
			}
			else {
				return false;
			}
		}
		
		return true;
	}

	/// <summary>
	/// Zero resets the whole area through a fresh login; any other value reports, as kill counts at
	/// their spawn limit, every field row whose ExpStop is at least 0 and below the new value, then
	/// reloads the menu scene.
	/// </summary>
	public void SetBossExpRequest ( int bossExp )
	{
		if ( 0 == bossExp )
		{
			Data.UserLoginData data = LoginData;
			data.UserData.ResetArea = Data.UserData.AreaReset.All;
			Network.LoginController.Login( data );
			LoadingController.LoadLevel( "Menu" );
		}
		else {

			// 出現数限界に達した敵を検索
			List< Data.KillCount > killCountList = new List< Data.KillCount >();
			Table.FieldData[] fieldTable = Table.TableManager.GetFieldData( UserData.MapAreaID );
			foreach ( var item in fieldTable )
			{
				// With rows at ExpStop 100 and 300 and bossExp 200, only the 100 row is reported;
				// negative ExpStop rows are never included.
				if ( 0 <= item.ExpStop && item.ExpStop < bossExp )
				{
					Data.KillCount killCount = new Data.KillCount();
					killCount.PatternID = item.PatternID;
					killCount.Count = item.SpawnLimit;

					killCountList.Add( killCount );
				}
			}

			Data.BossExpRequest info = new Data.BossExpRequest(null, null);
			info.UserID = UserData.UserID;
			info.BossExp = bossExp;
			info.KillCounts = killCountList.ToArray();
			Network.LoginController.SetAreaBossExp( LoginData, info );
			LoadingController.LoadLevel( "Menu" );
		}
	}
}
}
