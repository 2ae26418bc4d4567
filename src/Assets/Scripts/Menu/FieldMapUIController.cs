/*
 * Drives the field map overlay: the battle speed and auto-battle settings kept in PlayerPrefs,
 * badge counters for achievements and presents, the friend leader icon, boss-progress segments, a
 * scrolling sky texture and a party HP grid. Start does the first full refresh and sets isReady,
 * and Init repeats that refresh each time the submenu is opened again. Party members arrive
 * through AddUnit and RemoveUnit, which only set rebuildUnitList. OnGUI then calls
 * RebuildUnitList, which filters and sorts the units, recreates the grid icons and fills the HP
 * and SP meters and the averaged party HP bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Battle;
using Chara;
using Common;
using Data;
using Menu;
using Sound;
using Table;

namespace Menu
{
    public class FieldMapUIController : SubMenuController
    {
        /// <summary>
        /// Upper bound of the progress range when BossExpSegments is empty, because the segment
        /// search loop then never runs.
        /// </summary>
        protected const int BossExpMax = 10000;

        public GameObject partyHpButton;
        public UIGrid UnitHpListGrid;
        public GameObject UnitHpIcon;
        public GameObject emptyUnitHpIcon;        
        /// <summary>
        /// AddUnit, RemoveUnit and RebuildUnitFlag set this flag, and OnGUI clears it, so several
        /// changes in one frame cause a single rebuild.
        /// </summary>
        protected bool rebuildUnitList = false;
        public UISprite partyHpMeter;

        public GameObject shortcutButton;
        public UIButton battleAutoButton;
        public UISprite battleSpeedIcon;
        public GameObject battleSpeedButton;
        public UIButton[] battleSpeedButtons;

        public ListUnitIconController unitIcon;
        public MapNameController mapName;
        public UISprite[] midBossIcons;

        public UITexture skyTexture;
        public float skyScrollSpeed = 0.01f;
        public float skyPlayerOfsFactor = 0.1f;
        /// <summary>
        /// Accumulated horizontal UV offset of the sky. Start seeds it with a random value between
        /// 0 and 1.
        /// </summary>
        protected float skyScroll_ = 0;
        /// <summary>
        /// Update looks this up with FindObjectOfType and repeats the search every frame while it
        /// is still null.
        /// </summary>
        protected Field.PlayerController playerController_ = null;

        /// <summary>
        /// Per-member entry of the party HP grid: its data references, the grid icon made for it,
        /// and the stats that SortUnitList derives.
        /// </summary>
        protected class UnitSet
        {
            public Data.UnitData unitData = null;
            public Data.Local.UnitData localUnitData = null;
            public GameObject icon = null;
            /// <summary>
            /// SortUnitList replaces this array with the result of Chara.Util.GetSp2, so the
            /// one-element array lasts only until the first sort.
            /// </summary>
            public int[] maxSp = new int[1]; //スキルを原因とする最大SP
            public int maxHp = 0; //スキルを原因とする最大HP
            public int heal = 0; //回復量
            public float recoverWait = 0; //全回復するのに必要な秒数
            public int formationPos = 0; //フォメ中の位置
        }

        protected List<UnitSet> unitSetList = new List<UnitSet>();
        /// <summary>
        /// Set at the end of Start; Init does nothing until then.
        /// </summary>
        protected bool isReady = false;

        /// <summary>
        /// Orders UnitSet entries by ascending formationPos and places null entries after all
        /// others.
        /// </summary>
        protected class UnitComparer : System.Collections.IComparer
        {
            public int Compare(object x, object y)
            {
                if (x == null && y == null) { return 0; }
                if (x == null) { return 1; }
                if (y == null) { return -1; }
                return ((UnitSet)x).formationPos.CompareTo(((UnitSet)y).formationPos);
            }
        }

        /// <summary>
        /// Write-only; lets other code ask for a grid rebuild on the next OnGUI.
        /// </summary>
        public bool RebuildUnitFlag
        {
            set 
            { 
                rebuildUnitList = value;
            } 
        }

        #region badge
        public GameObject presentBadge = null;
        public UILabel presentBadgeNum = null;
        public GameObject achieveBadge = null;
        public UILabel achieveBadgeNum = null;
        public GameObject totalBadge = null;
        public UILabel totalBadgeNum = null;
        #endregion

        #region MonoBehavior
        /// <summary>
        /// Restores the saved speed mode (default 1) and auto-battle flag (default off), then does
        /// the same refresh as Init, except that the map name stays visible.
        /// </summary>
        protected void Start()
        {
            Battle.SpeedController.SpeedMode = PlayerPrefs.GetInt("BattleSpeedMode", 1);
            var autoMode = PlayerPrefs.GetInt("AutoBattleMode", 0);
            var flag = (autoMode == 1 ? true : false);
            this.battleAutoButton.GetComponent<UIToggleSpriteOverride>().Value = flag;
            this.SetSpeedButton();

            this.UpdateFriendIcon();
            this.UpdateStorageLabels();
            this.UpdateBossExpSegment();
            SetPresentBadgeIcon();
            SetAchieveBadgeIcon();
            SetTotalBadgeIcon();
            InitPartyHpGrid();

            InitShorcutButton();
            isReady = true;
            skyScroll_ = UnityEngine.Random.Range(0f, 1f);
        }

        public override void Init(SubMenuParam param)
        {
            if (isReady == true)
            {

                // フィールドマップをすでに表示しているなら地名テロップは
                // 出ないようにする
                this.mapName.gameObject.SetActive(false);

                // Init can be called before Start(), so it will be working
                // only when it has been already initialized
                this.UpdateFriendIcon();
                this.UpdateStorageLabels();

                this.UpdateBossExpSegment();

                SetPresentBadgeIcon();
                SetAchieveBadgeIcon();
                SetTotalBadgeIcon();

                InitPartyHpGrid();

                InitShorcutButton();
            }
        }

        /// <summary>
        /// The sky offset combines scrolling over time with a shift that follows the player's x
        /// position.
        /// </summary>
        void Update()
        {
            if (playerController_ == null)
            {
                playerController_ = FindObjectOfType<Field.PlayerController>();
            }
            float ofsX = 0;
            if (playerController_ != null)
            {
                ofsX = playerController_.gameObject.transform.position.x * skyPlayerOfsFactor;
            }
            skyScroll_ += skyScrollSpeed * Time.deltaTime;
            // Example: with skyScroll_ at 0.3, the player at x = 20 and skyPlayerOfsFactor 0.1,
            // the U offset is 0.3 + 2.0 = 2.3.
            float scrollX = skyScroll_ + ofsX;

            skyTexture.uvRect = new Rect(scrollX, 0, 1f, 1f);
        }
        #endregion // MonoBehavior

        #region badge
        // 達成数取得
        protected int GetAchiveCount()
        {
            int count = 0;

            // Returns 0 when no UserFlag data is loaded.
            if (menuController.LoginData.UserFlag != null)
            {
                Data.UserFlag userFlag = menuController.LoginData.UserFlag;

                // AchievementTable
                AchieveTable[] achieveTables = TableManager.GetAchieveTable();

                foreach (AchieveTable table in achieveTables)
                {
                    // 休眠アチーブは弾く
                    if (table.IsActive != 1)
                    {
                        continue;
                    }

                    Data.UserFlagData flagDataValue = userFlag.GetFlag(table.Type);
                    Data.UserFlagData flagDataGet = userFlag.GetFlag(table.GetFlagName());

                    // An active achievement counts when its progress flag has reached the table
                    // threshold and no flag named by GetFlagName exists yet.
                    if ((flagDataValue != null) && (flagDataValue.Value >= table.Value) && (flagDataGet == null))
                    {
                        count++;
                    }
                }

            }
            return count;
        }
        public void SetAchieveBadgeIcon()
        {
            if (achieveBadge != null && achieveBadgeNum != null)
            {
                {
                    int count = GetAchiveCount();
                    // Counts above 99 show as "99+", and a count of 0 hides the badge.
                    achieveBadgeNum.text = (count <= 99) ? count.ToString() : "99+";
                    if (count == 0)
                    {
                        achieveBadge.SetActive(false);
                    }
                    else
                    {
                        achieveBadge.SetActive(true);
                    }
                }
            }
        }
        protected int GetPresentCount()
        {
            int count = 0;

            // Counts every message whose Received is not 1; the count is 0 when UserMessage is
            // null.
            if (menuController.LoginData.UserMessage != null)
            {
                foreach (var item in menuController.LoginData.UserMessage.Items)
                {
                    //未受領で取得が可能
                    if (item.Received != 1)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        public void SetPresentBadgeIcon()
        {
            if (presentBadge != null && presentBadgeNum != null)
            {
                {
                    int count = GetPresentCount();
                    presentBadgeNum.text = (count <= 99) ? count.ToString() : "99+";
                    if (count == 0)
                    {
                        presentBadge.SetActive(false);
                    }
                    else
                    {
                        presentBadge.SetActive(true);
                    }
                }
            }
        }

        public void SetTotalBadgeIcon()
        {
            if (totalBadge != null && totalBadgeNum != null)
            {
                {
                    // The total badge adds the two counts, so 60 achievements and 50 presents show
                    // "99+" even though each count alone would show a number.
                    int count = GetAchiveCount();
                    count += GetPresentCount();

                    totalBadgeNum.text = (count <= 99) ? count.ToString() : "99+";
                    if (count == 0)
                    {
                        totalBadge.SetActive(false);
                    }
                    else
                    {
                        totalBadge.SetActive(true);
                    }
                }
            }
        }

        public void OnPressGoAchievement()
        {
            this.menuController.PushPanel(MenuController.UIPanelType.AchievementList);
        }
        public void OnPressGoMessageList()
        {
            this.menuController.PushPanel(MenuController.UIPanelType.Messages);
        }
        #endregion // badge

        public void OnPressFormationShortcut()
        {
            this.menuController.PushUnitFormation();
        }
        public void OnPressItemShortcut()
        {
            this.menuController.PushItem();
        }

        protected void UpdateStorageLabels()
        {
            SetText("storage", this.menuController.LoginData.TownUnitStorage.Items.Count ,30);
        }

        public void InitShorcutButton()
        {
            // Resets the shortcut toggle to closed in both its sprite component and its animation
            // handler on every Start and Init.
            this.shortcutButton.GetComponent<UIToggleSpriteOverride>().Value = false;
            this.shortcutButton.GetComponent<ToggleAnimationHandler>().SetValueSkilToggle(false);
        }

        public void InitPartyHpGrid()
        {
            // Visibility of the party HP grid comes from PlayerPrefs (default 1, visible) and is
            // applied to both toggle components.
            var visible = PlayerPrefs.GetInt("MapUI_PartyHPGrid_Visible", 1);
            var flag = (visible == 1 ? true : false);
            this.partyHpButton.GetComponent<UIToggleSpriteOverride>().Value = flag;
            this.partyHpButton.GetComponent<ToggleAnimationHandler>().SetValueSkilToggle(flag);
        }

        public void OnPressPartyHp()
        {
            StartCoroutine(SavePartyHpVisible());
        }

        protected IEnumerator SavePartyHpVisible()
        {
            // Reads the toggle only after the rest of the frame has run, so the saved value is its
            // state once this press has been handled.
            yield return new WaitForEndOfFrame();
            var visible = this.partyHpButton.GetComponent<UIToggleSpriteOverride>().Value;
            PlayerPrefs.SetInt("MapUI_PartyHPGrid_Visible", (visible == false ? 0 : 1));
            PlayerPrefs.Save();
        }

        #region BattleSpeed
        /// <summary>
        /// The icon shows the sprite for the current mode. Button i shows the sprite for mode i, in
        /// its highlighted form only when i equals SpeedMode, which matches the 0 to 3 mapping of
        /// the SetBattleSpeed handlers.
        /// </summary>
        protected void SetSpeedButton()
        {            
            this.battleSpeedIcon.spriteName = Battle.SpeedController.GetSpeedSpriteName(Battle.SpeedController.SpeedMode, false);
            for (int i = 0; i < battleSpeedButtons.Length; ++i)
            {
                battleSpeedButtons[i].normalSprite = Battle.SpeedController.GetSpeedSpriteName(i, (i == Battle.SpeedController.SpeedMode));
            }
        }
        
        void OnDisable()
        {
            // Closes the speed menu whenever the overlay is disabled, so the menu is closed when
            // the overlay appears again.
            CloseSpeedMenu();
        }

        public void CloseSpeedMenu()
        {
            battleSpeedButton.GetComponent<UIToggleSpriteOverride>().Value = false;
            battleSpeedButton.GetComponent<ToggleAnimationHandler>().Value = false;
        }

        public void SetBattleSpeedStep()
        {
            SetBattleSpeed(0);
        }

        public void SetBattleSpeed1()
        {
            SetBattleSpeed(1);
        }

        public void SetBattleSpeed2()
        {
            SetBattleSpeed(2);
        }

        public void SetBattleSpeed3()
        {
            SetBattleSpeed(3);
        }

        protected void SetBattleSpeed(int mode)
        {
            Battle.SpeedController.SpeedMode = mode;
            // Saves both the mode and its speed value from SpeedController.GetSpeed, then closes
            // the menu and refreshes the button sprites.
            PlayerPrefs.SetFloat("BattleSpeed", Battle.SpeedController.GetSpeed(mode));
            PlayerPrefs.SetInt("BattleSpeedMode", Battle.SpeedController.SpeedMode);
            PlayerPrefs.Save();

            CloseSpeedMenu();
            this.SetSpeedButton();
        }
        #endregion

        #region Auto
        public void ToggleAutoMode()
        {
            // Flips the stored flag (0 becomes 1, anything else becomes 0) and saves it.
            // battleAutoButton is not changed here.
            var autoMode = PlayerPrefs.GetInt("AutoBattleMode", 0);
            var flag = (autoMode == 0 ? true : false);
            PlayerPrefs.SetInt("AutoBattleMode", (flag == false ? 0 : 1));
            PlayerPrefs.Save();
            SoundManager.PlaySE((this.enabled == false ? "GS_Tick_Low01" : "GS_Tick_High01"));
        }
        #endregion
        #region FriendIcon
        public void SearchAdventurer()
        {
            // Shows the current-friend panel when a friend exists, otherwise the adventurer panel.
            if (menuController.LoginData.UserData.HasFriend())
            {
                this.menuController.PushPanel(MenuController.UIPanelType.CurrentFriend);
            }
            else
            {
                this.menuController.PushPanel(MenuController.UIPanelType.Adventurer);
            }
        }

        public void ShowFriendDetail()
        {
            if (menuController.LoginData.UserData.HasFriend())
            {
                this.menuController.PushUnitDetail(menuController.LoginData.UserData.FriendData.LeaderUnit);
            }
            else
            {
                this.menuController.PushPanel(MenuController.UIPanelType.Adventurer);
            }
        }

        public void UpdateFriendIcon()
        {
            this.unitIcon.LabelType = ListUnitIconController.LabelTypeList.None;
            // When a friend's leader is missing or not valid, only the badge is hidden and
            // unitIcon keeps whatever UnitData it already had.
            if (menuController.LoginData.UserData.HasFriend())
            {
                var unitData = menuController.LoginData.UserData.FriendData.LeaderUnit;

                if (unitData != null && unitData.IsValidUnit())
                {
                    this.unitIcon.UnitData = unitData;

                    this.unitIcon.ShowBadge(menuController.LoginData.UserData.FriendCount);
                }
                else
                {
                    this.unitIcon.HideBadge();
                }
            }
            else
            {
                this.unitIcon.UnitData = null;
                this.unitIcon.HideBadge();
            }
        }
        #endregion
        #region BossExp
        public void UpdateBossExpSegment()
        {
            int segmentMin = 0;
            int segmentMax = BossExpMax;
            int exp = menuController.UserField.BossExp;
            int index = 0; //0 not including boss

            // BossExpSegments are treated as ascending upper bounds. The loop picks the first
            // segment whose range, inclusive at both ends, contains exp; if none does, it ends on
            // the last segment. Example: segments [1000, 3000, 6000] with exp 2000 give index 1,
            // range 1000 to 3000. With exp exactly 1000, the first segment matches.
            for (int i = 0; i < menuController.BossExpSegments.Count; ++i)
            {
                segmentMin = (i != 0) ? menuController.BossExpSegments[i - 1] : 0;
                segmentMax = menuController.BossExpSegments[i];
                index = i;
                if (segmentMin <= exp && exp <= segmentMax)
                {
                    break;
                }
            }

            int segmentTotal = segmentMax - segmentMin;

            int bossNum = menuController.BossExpSegments.Count - 1;
            // Continuing the example: bossNum 2 and index 1 give bossAppeared 1, so icon 0 becomes
            // #active, icon 1 becomes #disabled, and icons from 2 onward are hidden. With index 0,
            // both icons would be #active.
            int bossAppeared = bossNum - index;

            for (int i = 0; i < midBossIcons.Length; ++i)
            {
                if (i < bossNum)
                {
                    midBossIcons[i].gameObject.SetActive(true);

                    // Removing any earlier '#' suffix before adding the new one keeps repeated
                    // calls from piling up suffixes.
                    string iconName = midBossIcons[i].spriteName.Split("#".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)[0];

                    if (i < bossAppeared)
                    {
                        midBossIcons[i].spriteName = iconName + "#active";
                    }
                    else
                    {
                        midBossIcons[i].spriteName = iconName + "#disabled";
                    }
                }
                else
                {
                    midBossIcons[i].gameObject.SetActive(false);
                }
            }

            string[] areaList = menuController.UserData.MapAreaID.Split("-".ToCharArray());
            int area = 1;
            // The area is the number after the first dash of MapAreaID, so "3-2" gives area 2.
            // Without a dash it stays 1.
            if (areaList.Length > 1) { area = int.Parse(areaList[1]); }

            string section = String.Format(LocalizeManager.GetLocalizeString("UILabel_map_area_section"), area, (index+1));
            
            // Progress within the segment as a whole percent: (2000 - 1000) / 2000 * 100 = 50 in
            // the example. An exp above the last bound gives a value above 100.
            SetText("area-progress", Mathf.Floor((float)(exp - segmentMin) / (float)(segmentTotal) * 100));
            SetText("area-name", section);
        }

        public void SetBossExp(int bossExp, bool isBossAppeared)
        { 
        }
        #endregion

        #region Units
        public void ClearUnits()
        {
            // Only empties the list; it does not set rebuildUnitList, so the grid keeps its icons
            // until the next rebuild.
            this.unitSetList.Clear();
        }

        public void AddUnit(UserDataController.PartyUnit pu)
        {
            // Only the references and formationPos are copied here; HP, heal and SP limits are
            // computed later in SortUnitList.
            var unit = new UnitSet();
            unit.unitData = pu.unit;
            unit.localUnitData = pu.localUnit;
            unit.formationPos = pu.formationPos;
            this.unitSetList.Add(unit);

            rebuildUnitList = true;
        }

        public void RemoveUnit(Data.Local.UnitData unit)
        {
            // Matches by reference and clears every matching entry instead of removing it;
            // SortUnitList later drops entries whose localUnitData is null.
            foreach (var us in unitSetList)
            {
                if (unit == us.localUnitData)
                {
                    us.localUnitData = null;
                    us.unitData = null;
                    rebuildUnitList = true;
                }
            }
        }

        protected void SortUnitList()
        {
            // Keeps only entries that still have localUnitData, recomputes their stats from the
            // unit table, and sorts them by formationPos.
            var list = new List<UnitSet>();
            foreach (var unitSet in unitSetList)
            {
                if (unitSet.localUnitData != null)
                {
                    var unitData = Table.TableManager.GetUnitData(unitSet.unitData.UnitID);

                    unitSet.maxHp = Chara.Util.CalcUnitHp(unitData, unitSet.unitData.UnitLv, unitSet.unitData.HPExt);
                    unitSet.heal = Chara.Util.CalcUnitHeal(unitData, unitSet.unitData.UnitLv, unitSet.unitData.HealExt);
                    unitSet.maxSp = Chara.Util.GetSp2(unitData);
                    // Example: maxHp 500, CurrentHP 200 and heal 30 give (500 - 200) / 30 = 10.
                    unitSet.recoverWait = (unitSet.maxHp - unitSet.localUnitData.CurrentHP) / (float)unitSet.heal;

                    list.Add(unitSet);
                }                
            }

            var array = list.ToArray();
            var comparer = new UnitComparer();
            System.Array.Sort(array, comparer);

            this.unitSetList.Clear();
            this.unitSetList.AddRange(array);
        }

        public void UpdateUnitsHp()
        {
            float hpRateSum = 0;
            int hpRateCount = 0;
            foreach (var unitSet in unitSetList)
            {
                // Icons exist only after RebuildUnitList, so units not yet placed in the grid are
                // left out of the meters and the average.
                if (unitSet.localUnitData != null && unitSet.icon != null)
                {
                    var uic = unitSet.icon.GetComponent<UnitIconController>();
                    uic.SetHp((int)(unitSet.localUnitData.CurrentHP), unitSet.maxHp);
                    uic.SetSp(unitSet.localUnitData.CurrentSp2, unitSet.maxSp);

                    hpRateSum += (unitSet.localUnitData.CurrentHP / unitSet.maxHp);
                    hpRateCount++;
                }                
            }                       

            // The party bar is the mean of each unit's HP ratio. Units at full HP and at half HP
            // give 0.75, shown as 75.
            var totalHpRate = hpRateSum / (float)hpRateCount;
            this.partyHpMeter.fillAmount = totalHpRate;
            this.partyHpMeter.color = Chara.Util.GetHpColor(totalHpRate);

            SetText("hp", Mathf.Floor(totalHpRate * 100));
        }

        public void OnGUI()
        {
            // The rebuild runs from OnGUI, and the flag is cleared right after, so later OnGUI
            // calls in the same frame do not rebuild again.
            if (rebuildUnitList)
            {
                RebuildUnitList();
                rebuildUnitList = false;
            }
        }

        protected void RebuildUnitList()
        {
            SortUnitList();

            // 現在のメンバーHP一覧削除
            for (int i = 0; i < this.UnitHpListGrid.transform.childCount; ++i)
            {
                var child = this.UnitHpListGrid.transform.GetChild(i);
                GameObject.Destroy(child.gameObject);
            }

            int position = 0;
            foreach (var unitSet in unitSetList)
            {
                //Add empty
                for (;position < unitSet.formationPos; ++position )
                {
                    NGUITools.AddChild(UnitHpListGrid.gameObject, this.emptyUnitHpIcon);
                }

                //Add unit icon
                var obj = NGUITools.AddChild(UnitHpListGrid.gameObject, this.UnitHpIcon);
                unitSet.icon = obj;

                UnitIconController unitIconCntl = obj.GetComponentInChildren<UnitIconController>();
                unitIconCntl.SetUnit(unitSet.unitData);
                position++;
            }

            // Asks the grid to lay out the new children again, then fills in the HP and SP meters
            // for the new icons.
            this.UnitHpListGrid.repositionNow = true;
            this.UpdateUnitsHp();
        }
        #endregion
    }
}
