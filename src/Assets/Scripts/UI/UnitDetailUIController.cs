/*
 * Shows the detail screen for one unit: stats, level and experience, element icons,
 * front/middle/back actions, leader skill, skill, rarity, favorite state, and a spawned character
 * model under detailParam.charaRoot. Init fills three element-to-sprite maps, selects the Normal
 * tab, then assigns UnitData, whose setter calls Rebuild. Rebuild reads the unit's table row,
 * fills every label, spawns the model and sets rebuildFlag so the next OnGUI call redraws the tab
 * stored in tabState. Each tab handler first resets all tabs through AllTabInActiveFalse and then
 * highlights its own tab. Action paging is driven by cursorButtonCount, and toggling the favorite
 * sends a request whose result and error handlers unsubscribe themselves.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Chara;
using Table;
using Network;

namespace Menu
{
	public class UnitDetailUIController : SubMenuController
	{
		/// <summary>
		/// Stored in tabState so OnGUI knows which tab handler to run again after a rebuild.
		/// </summary>
		protected enum TabState
		{
			Upgrade,
			Normal,
			Skill,
		}

		protected UnitDetailParam detailParam;
		/// <summary>
		/// Each assignment runs Rebuild at once, so the labels and model follow the new value; the
		/// getter does no work.
		/// </summary>
		public Data.UnitData UnitData {
			set {
				unitData = value;
				Rebuild ();
			}

			get {
				return unitData;
			}
		}

		public UISprite CursorButton;
		/// <summary>
		/// Raised by OnPressNextPage and reset only in Init; SetUnitAction takes it modulo the
		/// longest action list, so with 3 actions the counts 0,1,2,3 show entries 0,1,2,0.
		/// </summary>
		private int cursorButtonCount = 0;

		public override void Init(SubMenuParam param)
		{
			// Read before any tab handler runs, because every tab sprite name has this suffix
			// appended.
			spriteSuffix = Common.LocalizeManager.GetSpriteSuffix();
			menuController.ShowGlobalWallpaper (true, "UI/bg/detail-bg");
			detailParam = (UnitDetailParam)param;

			// Fresh dictionaries on each Init, since Dictionary.Add throws on a duplicate key and
			// the same keys are added every time.
			BoardElements = new Dictionary<Data.ElementType, string> ();
			StatusElements = new Dictionary<Data.ElementType, string> ();
			NameElements = new Dictionary<Data.ElementType, string> ();

			// Set Board Icon
			BoardElements.Add (Data.ElementType.None, "board-icon-none");
			// Set Board Icon
			BoardElements.Add (Data.ElementType.Fire, "board-icon-red");
			// Set Board Icon
			BoardElements.Add (Data.ElementType.Wood, "board-icon-green");
			// Set Board Icon
			BoardElements.Add (Data.ElementType.Water, "board-icon-blue");
			// Set Board Icon
			BoardElements.Add (Data.ElementType.Light, "board-icon-light");
			// Set Board Icon
			BoardElements.Add (Data.ElementType.Dark, "board-icon-dark");

			// Set Status Icon
			StatusElements.Add (Data.ElementType.None, "status-element-none");
			// Set Status Icon
			StatusElements.Add (Data.ElementType.Fire, "status-element-red");
			// Set Status Icon
			StatusElements.Add (Data.ElementType.Wood, "status-element-green");
			// Set Status Icon
			StatusElements.Add (Data.ElementType.Water, "status-element-blue");
			// Set Status Icon
			StatusElements.Add (Data.ElementType.Light, "status-element-light");
			// Set Status Icon
			StatusElements.Add (Data.ElementType.Dark, "status-element-dark");


			// Set Name Icon
			NameElements.Add (Data.ElementType.None, "name-element-none");
			// Set Name Icon
			NameElements.Add (Data.ElementType.Fire, "name-element-fire");
			// Set Name Icon
			NameElements.Add (Data.ElementType.Wood, "name-element-green");
			// Set Name Icon
			NameElements.Add (Data.ElementType.Water, "name-element-blue");
			// Set Name Icon
			NameElements.Add (Data.ElementType.Light, "name-element-light");
			// Set Name Icon
			NameElements.Add (Data.ElementType.Dark, "name-element-dark");

			// The element maps must exist before UnitData is assigned, because its Rebuild calls
			// SetElement; the counter reset makes action paging start at the first entry.
			rebuildFlag = true;
			tabState = TabState.Normal;
			cursorButtonCount = 0;
			OnPressTabNormal ();
			UnitData = detailParam.unitData;
		}

		/// <summary>
		/// Unity can call OnGUI several times per frame; the flag limits the tab redraw to once per
		/// Rebuild, with all tabs hidden before the stored tab is shown again.
		/// </summary>
		void OnGUI ()
		{
			if (rebuildFlag == true) {
				AllTabInActiveFalse ();
				if (tabState == TabState.Normal) {
					OnPressTabNormal ();
				} else if (tabState == TabState.Skill) {
					OnPressTabSkill ();
				} else if (tabState == TabState.Upgrade) {
					OnPressTabUpgrade ();
				}
				rebuildFlag = false;
			}
		}

		/// <summary>
		/// Get the unit object.
		/// </summary>
		/// <returns>The unit object.</returns>
		/// <param name="graphicPath"></param>
		protected GameObject GetUnitObj(string graphicPath)
		{
			// When the unit's prefab cannot be loaded, the dummy prefab is used, so the caller
			// gets null only if that load also returns null.
			string inCharaPrefabPath = Chara.Util.GetPrefabPath (graphicPath);
			GameObject charaPrefab = AssetLoader.Load<GameObject>(inCharaPrefabPath + ".prefab");
			if (charaPrefab == null) {
				charaPrefab = AssetLoader.Load<GameObject>(Chara.Util.DummyPrefabPath + ".prefab");
			}
			return charaPrefab;
		}

		protected void Rebuild ()
		{
			// A null unit leaves every label and the model as they were.
			if (unitData != null) {
				Table.UnitData baseData = Table.TableManager.GetUnitData (UnitData.UnitID);
				UnitNameLabel.text = baseData.UnitName;
				// Each stat is computed from the table row, the current level and the per-instance
				// extension value for that stat.
				StatusHpLabel.text = Chara.Util.CalcUnitHp (baseData, UnitData.UnitLv, UnitData.HPExt).ToString();
				StatusAtkLabel.text = Chara.Util.CalcUnitAttack (baseData, UnitData.UnitLv, UnitData.AtkExt).ToString();
				StatusSpdLabel.text = Chara.Util.CalcUnitSpeed (baseData, UnitData.UnitLv, UnitData.SpdExt).ToString();
				StatusRcvLabel.text = Chara.Util.CalcUnitHeal (baseData, UnitData.UnitLv, UnitData.HealExt).ToString();

				int currentExp;
				// Units without an InstanceID show the experience CalcExpFromLv gives for
				// LevelMax; units with one show their stored UnitExp.
				if(UnitData.InstanceID == null || UnitData.InstanceID == string.Empty)
				{
					// First need calculate exp for BasicUnit OR PlusAHackUnit.
					currentExp = Chara.Util.CalcExpFromLv(baseData, baseData.LevelMax);
					ExpTotalLabel.text = currentExp.ToString();
				}
				else
				{
					// Then just copy the parameter for PlayerUnit.
					ExpTotalLabel.text = UnitData.UnitExp.ToString();
				}

				// The level cap is LevelMax + LvExt. With LevelMax 50 and LvExt 5, UnitLv 54 gives
				// nextLvl 55 >= 55, so "0" is shown; UnitLv 53 gives 54 < 55, so
				// CalcExpFromLv(baseData, 54) is shown.
				int nextLvl = unitData.UnitLv + 1;
				int requiredExpInNextLevel;
				if(nextLvl >= baseData.LevelMax + unitData.LvExt)
				{
					ExpNextLabel.text = "0";
				}
				else
				{
					requiredExpInNextLevel = Chara.Util.CalcExpFromLv(baseData, unitData.UnitLv + 1);
					ExpNextLabel.text = requiredExpInNextLevel.ToString();
				}

				LevelCurrentLabel.text = UnitData.UnitLv.ToString();
				LevelMaxLabel.text = (baseData.LevelMax + UnitData.LvExt).ToString ();
				LevelExtraLabel.text = "(+" + UnitData.LvExt.ToString () + ")";
				CostLabel.text = baseData.UnitCost.ToString();
				TypeNameLabel.text = baseData.TypeDesc;

				SetElement (baseData);
				SetUnitAction(baseData);
				SetUnitTag(baseData);

				// Set Leader Skill
				LeaderSkillNameLabel.text = baseData.LeaderSkillName;
				// Parentheses are stripped and the text is split on commas, and only the first id
				// is used: "(A,B)" becomes "A,B", then ["A","B"], then "A". The description is
				// cleared when the lookup finds nothing.
				string sFlagLeader = ParseParenthesis (baseData.LeaderSkill, "()".ToCharArray());
				string[] leaderSkillIds = ParseComma (sFlagLeader);
				sFlagLeader = leaderSkillIds.Length > 0 ? leaderSkillIds[0] : string.Empty;

				Table.LeaderSkill leaderSkill = Table.TableManager.GetLeaderSkill (sFlagLeader);
				if (leaderSkill != null) {
					LeaderSkillDescLabel.text = leaderSkill.GetDesc ();
				} else {
					LeaderSkillDescLabel.text = string.Empty;
				}

				// Set Skill
				string skillActionNames = ParseParenthesis (baseData.SkillAction, "()".ToCharArray ());
				Table.ActionData skillActionData = Table.TableManager.GetActionData (skillActionNames);
				if (skillActionData != null) {
					SkillNameLabel.text = baseData.SkillName;
					SkillDescLabel.text = skillActionData.GetDesc ();
					SkillSPLabel.text = string.Format ("{0}SP", baseData.SkillPoint2);
				} else {
					SkillNameLabel.text = string.Empty;
					SkillDescLabel.text = string.Empty;
					SkillSPLabel.text = string.Empty;
				}

				// The same rarity value from Chara.Util.GetRarity supplies the suffix for both the
				// star sprite and the text sprite.
				RarityStarSp.spriteName = "rarity-stars-" + Chara.Util.GetRarity (baseData.Rarity);
				RarityTextSp.spriteName = "rarity-text-" + Chara.Util.GetRarity (baseData.Rarity);

				GameObject charaPrefab = GetUnitObj (baseData.GetGraphicPath ());
				// A new instance is created on each Rebuild and parented to charaRoot at local
				// origin. It faces along (1,0,1), loops its Idle animation, and its billboard gets
				// a fixed 90 degree X rotation instead of turning toward the camera.
				GameObject obj = GameObject.Instantiate (charaPrefab) as GameObject;
				unitController_ = obj.GetComponentInChildren<UnitController> ();
				Billboard billboard = obj.GetComponentInChildren<Billboard> ();
				unitController_.SetForward (new Vector3 (1f, 0f, 1f));
				unitController_.SetAnimationLoop (true);
				unitController_.SetAnimation ("Idle");
				billboard.SetCameraBillboard (false);
				billboard.transform.localRotation = Quaternion.Euler (90f, 0f, 0f);
				billboard.transform.localScale = new Vector3 (1.2f, 1.2f, 1.2f);
				billboard.shadowPlane.transform.localScale = new Vector3 (1, 1, 0.5f);
				obj.transform.parent = detailParam.charaRoot.transform;
				obj.transform.localPosition = new Vector3 (0f, 0f, 0f);
				obj.SetActive (true);
				// HideUI hides the menu UI here; OnPressPopPanel brings it back with ShowUI.
				CheckFavorite ();
				menuController.HideUI ();

				// Makes the next OnGUI call redraw the active tab over the refreshed labels.
				rebuildFlag = true;
			}
		}

		private void SetUnitTag(Table.UnitData inUnit)
		{
			// A race is listed when its Tag is found in the unit's Tags. Names are joined with two
			// trailing spaces each, and the label stays empty when none match.
			Table.UnitTagReference[] racesRef = Table.TableManager.GetUnitTagRef ("Race");

			TagsLabel.text = string.Empty;
			foreach (Table.UnitTagReference race in racesRef) {
				// Get Race
				if (inUnit.Tags.IndexOf (race.Tag) >= 0) {
					TagsLabel.text +=  race.Value + "  ";
				}
			}
		}

		/// <summary>
		/// The front, middle and back action strings are parsed the same way, and count ends up as
		/// the length of the longest resolved list, which sets the number of pages.
		/// </summary>
		private void SetUnitAction (Table.UnitData inUnit)
		{
			int count = 0;
			string singleAction = ParseParenthesis (inUnit.FrontAction, "()".ToCharArray ());
			string[] actionName = ParseComma (singleAction);
			Table.ActionData[] actionArr = GetActionDataArr (actionName);
			if (actionArr != null) {
				count = actionArr.Length;
			}

			singleAction = ParseParenthesis (inUnit.MiddleAction, "()".ToCharArray());
			string[] actionName2 = ParseComma (singleAction);
			Table.ActionData[] actionArr2 = GetActionDataArr (actionName2);
			if (actionArr2 != null && count < actionArr2.Length) {
				count = actionArr2.Length;
			}

			singleAction = ParseParenthesis (inUnit.BackAction, "()".ToCharArray());
			string[] actionName3 = ParseComma (singleAction);
			Table.ActionData[] actionArr3 = GetActionDataArr (actionName3);
			if (actionArr3 != null && count < actionArr3.Length) {
				count = actionArr3.Length;
			}

			int currIndex = 0;
			// When no slot has 2 or more actions, the cursor button is hidden and the index stays
			// 0. Example: front 2, middle 1, back 3 gives count 3; cursorButtonCount 4 gives index
			// 1, so front and back show entry 1 and middle is blank.
			if (count >= 2) {
				CursorButton.gameObject.SetActive (true);
				currIndex = cursorButtonCount % count;
			} else {
				CursorButton.gameObject.SetActive (false);
			}


			// A slot with no resolved actions, or with fewer actions than currIndex + 1, shows
			// empty name and description labels.
			if (actionArr != null && actionArr.Length >= 1) {
				if (currIndex < actionArr.Length) {
					ActionFrontNameLabel.text = actionArr [currIndex].GetName ();
					ActionFrontDescLabel.text = actionArr [currIndex].GetDesc ();
				} else {
					ActionFrontNameLabel.text = string.Empty;
					ActionFrontDescLabel.text = string.Empty;
				}
			} else {
				ActionFrontNameLabel.text = string.Empty;
				ActionFrontDescLabel.text = string.Empty;
			}

			if (actionArr2 != null && actionArr2.Length >= 1) {
				if (currIndex < actionArr2.Length) {
					ActionMiddleNameLabel.text = actionArr2 [currIndex].GetName ();
					ActionMiddleDescLabel.text = actionArr2 [currIndex].GetDesc ();
				} else {
					ActionMiddleNameLabel.text = string.Empty;
					ActionMiddleDescLabel.text = string.Empty;
				}
			} else {
				ActionMiddleNameLabel.text = string.Empty;
				ActionMiddleDescLabel.text = string.Empty;
			}

			if (actionArr3 != null && actionArr3.Length >= 1) {
				if (currIndex < actionArr3.Length) {
					ActionBackNameLabel.text = actionArr3 [currIndex].GetName ();
					ActionBackDescLabel.text = actionArr3 [currIndex].GetDesc ();
				} else {
					ActionBackNameLabel.text = string.Empty;
					ActionBackDescLabel.text = string.Empty;
				}
			} else {
				ActionBackNameLabel.text = string.Empty;
				ActionBackDescLabel.text = string.Empty;
			}

		}

		/// <summary>
		/// Names that resolve to no ActionData are dropped, and when none resolve the method
		/// returns null rather than an empty array, which is why every caller checks for null.
		/// </summary>
		private Table.ActionData[] GetActionDataArr(string[] inStrArr)
		{
			List <Table.ActionData> pList = new List <Table.ActionData> ();
			foreach (string str in inStrArr) {
				Table.ActionData actionData = Table.TableManager.GetActionData (str);
				if (actionData != null) {
					pList.Add (actionData);
				}
			}

			if (pList.Count == 0) {
				return null;
			}

			return pList.ToArray ();
		}


		/// <summary>
		/// RemoveEmptyEntries drops blank pieces, so "a,,b," gives ["a","b"]; surrounding spaces
		/// are not trimmed.
		/// </summary>
		private string[] ParseComma (string inStr)
		{
			string[] strArr = inStr.Split (",".ToCharArray (), StringSplitOptions.RemoveEmptyEntries);
			return strArr;
		}

		/// <summary>
		/// Removes every occurrence of each given character anywhere in the string, not only at the
		/// ends: "(a(b))" becomes "ab".
		/// </summary>
		private string ParseParenthesis (string inStr, char[] inReplaceChar)
		{
			string extValue = inStr;
			foreach(char removeChar in inReplaceChar) {
				extValue = extValue.Replace(removeChar.ToString(), string.Empty);
			}

			return extValue;
		}

		private Dictionary<Data.ElementType, string> BoardElements;
		private Dictionary<Data.ElementType, string> StatusElements;
		private Dictionary<Data.ElementType, string> NameElements;

		private void SetElement (Table.UnitData inData)
		{
			// Set Element
			if (inData.Element == "Fire") {
				_setElement (Data.ElementType.Fire);
			} else if (inData.Element == "Water") {
				_setElement (Data.ElementType.Water);
			} else if (inData.Element == "Wood") {
				_setElement (Data.ElementType.Wood);
			} else if (inData.Element == "Light") {
				_setElement (Data.ElementType.Light);
			} else if (inData.Element == "Dark") {
				_setElement (Data.ElementType.Dark);
			} else {
				_setElement (Data.ElementType.None);
			}
		}

		private void _setElement(Data.ElementType type)
		{
			// Each icon is updated on its own, and an icon whose sprite reference is unassigned is
			// skipped.
			if (BoardElements.ContainsKey (type) && BoardElementIcon != null) {
				BoardElementIcon.spriteName = BoardElements [type];
			}
			if (StatusElements.ContainsKey (type) && StatusElementIcon != null) {
				StatusElementIcon.spriteName = StatusElements [type];
			}
			if (NameElements.ContainsKey (type) && NameElementIcon != null) {
				NameElementIcon.spriteName = NameElements [type];
			}
		}

		private bool rebuildFlag;
		private string spriteSuffix;

		public UISprite BoardElementIcon;
		public UISprite StatusElementIcon;
		public UISprite NameElementIcon;

		public UISprite UpgradeButtonSelected;
		public UISprite UpgradeButtonTabSelected;

		public UISprite SkillButtonSelected;
		public UISprite SkillButtonTabSelected;

		public UISprite NormalButtonSelected;
		public UISprite NormalButtonTabSelected;

		public UISprite RarityStarSp;
		public UISprite RarityTextSp;
		public UISprite FavoriteSp;

		public GameObject UpgradeRoot;
		public GameObject SkillRoot;
		public GameObject NormalRoot;

		public UILabel SkillNameLabel;
		public UILabel SkillSPLabel;
		public UILabel SkillDescLabel;

		public UILabel LeaderSkillNameLabel;
		public UILabel LeaderSkillDescLabel;

		public UILabel ActionFrontNameLabel;
		public UILabel ActionFrontDescLabel;

		public UILabel ActionMiddleNameLabel;
		public UILabel ActionMiddleDescLabel;

		public UILabel ActionBackNameLabel;
		public UILabel ActionBackDescLabel;

		public UILabel TypeNameLabel;
		public UILabel TagsLabel;
		public UILabel CostLabel;

		public UILabel LevelCurrentLabel;
		public UILabel LevelMaxLabel;
		public UILabel LevelExtraLabel;

		public UILabel ExpTotalLabel;
		public UILabel ExpNextLabel;

		public UILabel StatusHpLabel;
		public UILabel StatusAtkLabel;
		public UILabel StatusSpdLabel;
		public UILabel StatusRcvLabel;

		public UILabel UnitNameLabel;
		private Data.UnitData unitData;

		private TabState tabState;
		protected UnitController unitController_;
		public void OnPressTabUpgrade()
		{
			// Every tab handler resets all three tabs and hides their roots first, so only the tab
			// chosen here stays visible.
			AllTabInActiveFalse ();
			tabState = TabState.Upgrade;
			UpgradeRoot.SetActive (true);
			UpgradeButtonSelected.spriteName = "board-tab-upgrade#selected" + spriteSuffix;

			// Set Tab's background to selected
			UIButton tab = UpgradeButtonTabSelected.GetComponent<UIButton>();
			tab.normalSprite = "board-tab#selected";
		}

		public void OnPressTabSkill()
		{
			AllTabInActiveFalse ();
			tabState = TabState.Skill;
			SkillRoot.SetActive (true);

			// Activate Current Tab Selected sprite
			SkillButtonTabSelected.depth = 4;
			SkillButtonSelected.spriteName = "board-tab-skills#selected" + spriteSuffix;
			// Set Skill's background to selected
			UIButton tab = SkillButtonTabSelected.GetComponent<UIButton>();
			tab.normalSprite = "board-tab#selected";
		}

		public void OnPressTabNormal()
		{
			AllTabInActiveFalse ();
			tabState = TabState.Normal;
			NormalRoot.SetActive (true);

			// Activate Current Tab Selected sprite
			NormalButtonTabSelected.depth = 4;
			NormalButtonSelected.spriteName = "board-tab-normal#selected" + spriteSuffix;
			// Set Normal's background to selected
			UIButton tab = NormalButtonTabSelected.GetComponent<UIButton>();
			tab.normalSprite = "board-tab#selected";

		}

		public void OnPressNextPage()
		{
			// Advances the page and refreshes only the action labels from the current unit's table
			// row, leaving everything else as it is.
			Table.UnitData baseData = Table.TableManager.GetUnitData (UnitData.UnitID);
			cursorButtonCount++;

			SetUnitAction(baseData);
		}

		public void OnPressFavorite()
		{
			// Only units that are not marked as friend units and are found in the user's party can
			// be toggled.
			if (UnitData.FriendUnit == 1 || !CheckFrindUnit (UnitData)) {
				return;
			}

			if (UnitData != null) {
				// toggle
				int setFavorite = 1 - detailParam.unitData.Favorite;
				menuController.ShowUIGuard (true);
				Network.UnitFavorite.Request (menuController.UserData, detailParam.unitData.InstanceID, setFavorite);
				// Both handlers are declared as null first so each lambda can refer to both of
				// them; either response removes both, so only one of them runs per request.
				NetworkController<UnitFavorite>.OnResultDelegate resultHandler = null;
				NetworkController<UnitFavorite>.OnErrorDelegate errorHandler = null;
				resultHandler = delegate(NetworkController<Network.UnitFavorite> sender) {
					AutoloadSingleton<Network.UnitFavorite>.Instance.OnResultEvent -= resultHandler;
					AutoloadSingleton<Network.UnitFavorite>.Instance.OnErrorEvent -= errorHandler;
					// The local Favorite value changes only on success, and the UI guard is lifted
					// on both the result and the error path.
					detailParam.unitData.Favorite = setFavorite;
					menuController.ShowUIGuard (false);
					CheckFavorite ();
				};

				AutoloadSingleton<Network.UnitFavorite>.Instance.OnResultEvent += resultHandler;

				errorHandler = delegate(NetworkController<Network.UnitFavorite> sender) 
				{
					AutoloadSingleton<Network.UnitFavorite>.Instance.OnResultEvent -= resultHandler;
					AutoloadSingleton<Network.UnitFavorite>.Instance.OnErrorEvent -= errorHandler;
					menuController.ShowOKDialog("Error", Common.LocalizeManager.GetLocalizeString ("SysMsg_UnitDetail_FailedCon"), "OK");
					menuController.ShowUIGuard (false);
				};

				AutoloadSingleton<Network.UnitFavorite>.Instance.OnErrorEvent += errorHandler;
			}
		}
	
		public void OnPressPopPanel()
		{
			menuController.ShowUI();
		}

		private bool CheckFrindUnit (Data.UnitData inData)
		{
			// Linear search through the user's party by InstanceID.
			Data.UnitData[] unitDataArray = menuController.UserParty.items.ToArray ();
			foreach (Data.UnitData data in unitDataArray) {
				if (data.InstanceID == inData.InstanceID) {
					return true;
				}
			}

			return false;
		}

		private void CheckFavorite()
		{
			// Hides the favorite button for friend units and for units not in the party; otherwise
			// Favorite 0 shows the off sprite and any other value shows the on sprite.
			if (UnitData.FriendUnit == 1 || !CheckFrindUnit (UnitData)) {
				FavoriteSp.gameObject.SetActive (false);
				return;
			}

			FavoriteSp.gameObject.SetActive (true);
			if (UnitData != null) {
				UIButton favorite = FavoriteSp.GetComponent<UIButton>();
				if (UnitData.Favorite == 0) {
					favorite.normalSprite = "function-btn-fav#off";
				} else {
					favorite.normalSprite = "function-btn-fav#on";
				}
			}
		}

		private void AllTabInActiveFalse()
		{
			// A tab's sprites are reset only when its tab sprite is assigned, while all three
			// roots are always hidden below.
			if (UpgradeButtonTabSelected != null) {
				// All Tab Selected sprite make it to inactive
				UIButton tab = UpgradeButtonTabSelected.GetComponent<UIButton>();
				tab.normalSprite = "board-tab#inactive";
				UpgradeButtonSelected.spriteName = "board-tab-upgrade#inactive" + spriteSuffix;
				UpgradeButtonTabSelected.depth = 3;
			}

			if (SkillButtonTabSelected != null) {
				// All Tab Selected sprite make it to inactive
				UIButton tab = SkillButtonTabSelected.GetComponent<UIButton>();
				tab.normalSprite = "board-tab#inactive";
				SkillButtonSelected.spriteName = "board-tab-skills#inactive" + spriteSuffix;
				SkillButtonTabSelected.depth = 3;
			}


			if (NormalButtonTabSelected != null) {
				// All Tab Selected sprite make it to inactive
				UIButton tab = NormalButtonTabSelected.GetComponent<UIButton>();
				tab.normalSprite = "board-tab#inactive";
				NormalButtonSelected.spriteName = "board-tab-normal#inactive" + spriteSuffix;
				NormalButtonTabSelected.depth = 3;
			}

			UpgradeRoot.SetActive (false);
			SkillRoot.SetActive (false);
			NormalRoot.SetActive (false);
		}

		public void OnTapAction()
		{
			// Plays the attack scheduler only when a model has been spawned and that model has an
			// attack scheduler.
			if (unitController_ != null && unitController_.HasScheduler (Scheduler.SchedulerType.Attack))
			{
				unitController_.BeginScheduler (Scheduler.SchedulerType.Attack, false);
			}
		}
	}
}
