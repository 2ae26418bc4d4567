/*
 * Drives the battle screen's controls and unit status strips: it turns button presses into calls
 * on BattleController and reflects that controller's state back into button sprites. Init
 * subscribes to HP/SP change events from each unit, syncs the rotate, auto and speed buttons, and
 * sets a flag so the next OnGUI call builds one status cell per formation slot. Cells are tracked
 * per side in dictionaries keyed by UnitController, and the change handlers use these to update
 * only the affected cell. Each OnGUI call also keeps the speed logo in step with SpeedController
 * and renumbers reserved units. The turn-end overlay, combo counter, round label, drop counters
 * and dialogs are driven through the public methods.
 */
namespace Battle
{
    using Chara;
    using Common;
    using Menu;
    using Sound;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Table;
    using UnityEngine;
    using Util;
    using Color = UnityEngine.Color;

    /// <summary>
    /// Nearly every method dereferences battleController, so it must be assigned before Init or any
    /// handler runs.
    /// </summary>
    [AddComponentMenu("Battle/UIController")]
    public class UIController : MonoBehaviour
    {
        public BattleController battleController;          // 戦闘コントローラ
        public UIButton autoModeButton;                    // 自動戦闘ボタン
        public UIButton autoModeLogo;                      // 自動戦闘ロゴ
        public UIButton rotateButton;                      // カメラ回転ボタン
        public UIButton rotateLogo;                        // カメラ回転ロゴ
        public UIButton stayButton;                        // ターンエンドボタン
        public UIButton stayLogo;                          // ターンエンドロゴ
        public UIButton comboButton;                        // 連携オフボタン
        public UIButton comboLogo;                          // 連携オフロゴ
        /// <summary>
        /// Counts ShowTurnEndUI(true) calls in manual mode; the stay button sprite toggles whenever
        /// this is a multiple of flushingTiming, so with 20 it toggles at counts 0, 20, 40 and so
        /// on.
        /// </summary>
        protected int flushingTimer;                       // switch stay button flag
        protected int flushingTiming = 20;                 // switch flag timing

        public UIButton speedButton;                        // 戦闘速度ボタン
        public UIButton speedLogo;                          // 戦闘速度ロゴ
        /// <summary>
        /// Its activeSelf is what OnPushSpeed and OnGUI read as the speed menu's open state.
        /// </summary>
        public GameObject speedMenu;                        // 2倍速、３倍速ボタンを出現
        public BattleSpeedController battleSpeedCon;       // バトルスピードコントローラー

        public UIPanel menuPanel;                          // Menuパネル
        public UIButton switchCameraButton;                // Switch Camera ボタン;
        public GameObject overLay;                         // カメラ回転用のオーバーレイ
        /// <summary>
        /// True while the turn-end overlay has been requested through SetOverLayActive(true);
        /// OnPushRotate checks it to decide whether a change of auto-rotate should show or hide the
        /// overlay at once.
        /// </summary>
        private bool overLayWaitFlag;

        // ユニットステータス関連
        public UIPanel playerStatusPanel;                   // プレイヤユニットの情報表示パネル
        public UIPanel enemyStatusPanel;                   // 敵ユニットの情報表示パネル
        public UIGrid playerStatusGrid;                    // プレイヤユニットの配置グリッド
        public UIGrid enemyStatusGrid;                     // 敵ユニットの配置グリッド
        public GameObject unitStatusCellPrefab;            // ユニットのステータスセルプレハブ
        public GameObject bossStatusCellPrefab;            // ボスのステータスセルプレハブ
        public GameObject emptyStatusCellPrefab;           // 未配置のステータスセルプレハブ
        public UILabel countTresureLabel;
        public UILabel countCoinLabel;
        public UILabel countMaterialLabel;

        // Combo表示
        public AnimationDriver playerComboDriver;          // プレイヤCombo表示コントローラ
        public AnimationDriver enemyComboDriver;           // 敵Combo表示コントローラ

        /// <summary>
        /// Filled only by BuildUnitStatusGrid, so HP, SP and status updates for a unit are dropped
        /// until a build has included it.
        /// </summary>
        protected Dictionary<UnitController, UnitStatusIconController> playerStatusDic = new Dictionary<UnitController, UnitStatusIconController>(); // ユーザステータスのDictionary
        /// <summary>
        /// Same mapping for enemy cells; slots whose unit is null or has no Data get an empty cell
        /// and no entry here.
        /// </summary>
        protected Dictionary<UnitController, UnitStatusIconController> enemyStatusDic = new Dictionary<UnitController, UnitStatusIconController>();  // 敵ステータスのDictionary

        public UILabel roundLabel;
        public UIPanel uiEffectRoot;
        /// <summary>
        /// Set by Init or through RebuildUI; OnGUI rebuilds the grids on its next call and clears
        /// it, so several requests before then cost one rebuild.
        /// </summary>
        protected bool rebuildIU = false;                  // UIを再構築するフラグ
        /// <summary>
        /// Toggled only by OnPushCombo and exposed read-only through IsComboMode.
        /// </summary>
        protected bool isComboMode;
        public TimeBarController timeBarCon;               // タイムバーコントローラ

        public BattleStatusController battleStatus;        // バトルステータス

        /// <summary>
        /// Written only by Update, with the first unit that a status cell reports.
        /// </summary>
        private UnitController unitController;              // ユニットコントローラー

        /// <summary>
        /// Setting this to true schedules a grid rebuild on the next OnGUI call.
        /// </summary>
        public bool RebuildUI { get { return this.rebuildIU; } set { this.rebuildIU = value; } }
        public bool IsComboMode { get { return this.isComboMode; } }

        public UIButton menuButton;                                 // Menuボタン
        public YesNoDialogController yesNoDialog;                   // YesNoダイアログ
        public OKDialogController okDialog;                         // OKダイアログ
        public GameObject uiGuard;                                  // UIガード

        /// <summary>初期化</summary>
        public void Init()
        {
            // Subscribes only to the units GetUnits returns now; calling Init again adds second
            // subscriptions, and each handler then runs once per subscription.
            SetupPlayerEventHandler();
            SetupEnemyEventHandler();

            // Grid building is left to OnGUI instead of being done here.
            this.rebuildIU = true;

            // The menu panel and both combo counters start hidden.
            this.menuPanel.gameObject.SetActive(false);

            this.playerComboDriver.gameObject.SetActive(false);
            this.enemyComboDriver.gameObject.SetActive(false);

            // The toggle component and both sprites are set from the same IsAutoRotate value, so
            // the button starts out matching the controller.
            UIToggleSpriteOverride rot = this.rotateLogo.GetComponent<UIToggleSpriteOverride>();
            rot.Value = battleController.IsAutoRotate;
            if (battleController.IsAutoRotate)
            {
                this.rotateButton.normalSprite = "action/action-button#active";
                this.rotateLogo.normalSprite = "action/action-rotate-label#active";
            }
            else
            {
                this.rotateButton.normalSprite = "action/action-button#normal";
                this.rotateLogo.normalSprite = "action/action-rotate-label#normal";
            }

            // The overlay starts visible only when auto-rotate is on, but the wait flag is
            // cleared, so it does not count as a pending turn-end overlay.
            this.overLay.SetActive(battleController.IsAutoRotate);
            this.overLayWaitFlag = false;
            ChangeOverLayRotation();

            // In auto mode OnPushStay only resets flushingTimer, and the overlay is then hidden.
            // In manual mode ShowTurnEndUI(false) hides it. Either way the auto button sprites
            // follow the mode.
            if (battleController.IsAutoMode == true)
            {
                OnPushStay();
                this.SetOverLayActive(false);
                ShowAutoButton(true);
            }
            else
            {
                ShowTurnEndUI(false);
                ShowAutoButton(false);
            }

            // The logo starts with the closed-menu sprite for the current SpeedMode, which is the
            // name OnGUI computes while the menu is closed; a differing name would make OnGUI call
            // SwitchBattleSpeed. MakePixelPerfect resizes the sprite to its new image.
            this.speedLogo.normalSprite = string.Format("{0}", SpeedController.GetSpeedSpriteName(SpeedController.SpeedMode, false));
            UISprite sprite = speedLogo.GetComponent<UISprite>();
            sprite.MakePixelPerfect();
            this.SetSpeedMenuActive(false);
            this.speedButton.normalSprite = "option/option-button#normal";
        }

        /// <summary>
        /// Flips the overlay 180° about Z for any camera mode other than Normal; Init and
        /// OnPushRotate call it after setting the rotate state.
        /// </summary>
        public void ChangeOverLayRotation()
        {
            if (battleController.BattleCameraMode == BattleController.CameraMode.Normal)
            {
                this.overLay.transform.localRotation = Quaternion.Euler(0, 0, 0);
            }
            else
            {
                this.overLay.transform.localRotation = Quaternion.Euler(0, 0, 180);
            }
        }

        /// <summary>プレイヤイベント登録</summary>
        public void SetupPlayerEventHandler()
        {
            // Each unit's events pass the unit itself as sender, and the handlers use it as the
            // dictionary key; the player HP handler also refreshes the dying mask.
            foreach (UnitController unit in battleController.GetUnits(AreaType.Player))
            {
                unit.OnChangeHpEvent += this.OnChangePlayerHp;
                unit.OnChangeSpEvent += this.OnChangePlayerSp;
            }
        }

        /// <summary>敵イベント登録</summary>
        public void SetupEnemyEventHandler()
        {
            foreach (UnitController unit in battleController.GetUnits(AreaType.Enemy))
            {
                unit.OnChangeHpEvent += this.OnChangeEnemyHp;
                unit.OnChangeSpEvent += this.OnChangeEnemySp;
            }
        }

        /// <summary>ターンエンドの時のUI表示</summary>
        /// <param name="visible"></param>
        public void ShowTurnEndUI(bool visible)
        {
            // In manual mode each visible call advances flushingTimer and blinks the stay button
            // at multiples of flushingTiming. In auto mode a visible call pins the stay button to
            // its normal sprite. In both modes the overlay follows visible, but
            // SetOverLayActive(true) shows it only when auto-rotate is on.
            if (battleController.IsAutoMode == false) // オートモードはOFF
            {
                if (visible)
                {
                    if (this.flushingTimer % this.flushingTiming == 0)
                    {
                        FlushingRotAndStayBtn();
                    }
                    this.flushingTimer++;
                    this.SetOverLayActive(true);
                }
                else
                {
                    this.SetOverLayActive(false);
                }
            }
            else // オートモードはON
            {
                if (visible)
                {
                    stayButton.normalSprite = "action/action-button#normal";
                    this.SetOverLayActive(true);
                }
                else
                {
                    this.SetOverLayActive(false);
                }
            }
        }

        /// <summary>
        /// Passes straight to the action mediator and changes no UI state.
        /// </summary>
        public void StepActionPlay()
        {
            battleController.ActionMediator.StepActionPlay();
        }

        /// <summary>
        /// Hiding also clears overLayWaitFlag. Showing sets the flag even when auto-rotate is off
        /// and the overlay stays hidden, so a later OnPushRotate can reveal it.
        /// </summary>
        public void SetOverLayActive(bool inFlag = false)
        {
            if (!inFlag)
            {
                overLay.SetActive(false);
                overLayWaitFlag = false;
                return;
            }
            overLay.SetActive(battleController.IsAutoRotate);
            overLayWaitFlag = true;
        }


        /// <summary>
        /// LEFT/RIGHTボタン用の点滅
        /// </summary>
        public void FlushingRotAndStayBtn()
        {
            // Blinks by comparing the sprite name: the normal name switches to active, and any
            // other name, including active, switches back to normal.
            if (this.stayButton.normalSprite == "action/action-button#normal")
            {
                this.stayButton.normalSprite = "action/action-button#active";
            }
            else
            {
                this.stayButton.normalSprite = "action/action-button#normal";
            }
        }

        /// <summary>待機ボタンを押した時の処理</summary>
        public void OnPushStay()
        {
            // Closes the speed popup first, as most button handlers here do.
            SetSpeedMenuActive(false);

            // Manual mode ends the wait: units stay in place, or are rotated when auto-rotate is
            // on, and the turn-end overlay is hidden. Auto mode only restarts the blink counter.
            if (!battleController.IsAutoMode)
            {
                if (!battleController.IsAutoRotate)
                {
                    battleController.StayUnits();
                }
                else
                {
                    battleController.RotateUnits();

                }
                this.ShowTurnEndUI(false);
            }
            else
            {
                this.flushingTimer = 0;
            }
        }

        /// <summary>回転ボタンを押下した時の処理</summary>
        public void OnPushRotate()
        {
            SetSpeedMenuActive(false);

            // 自動回転のボタン表示状態セット
            UIToggleSpriteOverride ro = rotateLogo.GetComponent<UIToggleSpriteOverride>();
            // The toggle component receives the state read before SetAutoRotate flips it below.
            ro.Value = battleController.IsAutoRotate;

            if (!battleController.IsAutoRotate)
            {
                battleController.SetAutoRotate(true);
                rotateButton.normalSprite = "action/action-button#active";
                rotateLogo.normalSprite = "action/action-rotate-label#active";
            }
            else
            {
                battleController.SetAutoRotate(false);
                rotateButton.normalSprite = "action/action-button#normal";
                rotateLogo.normalSprite = "action/action-rotate-label#normal";
            }
            // The overlay follows the new auto-rotate value at once only while a turn-end overlay
            // is pending; otherwise it is left for the next SetOverLayActive call.
            if (overLayWaitFlag)
            {
                overLay.SetActive(battleController.IsAutoRotate);
            }
            ChangeOverLayRotation();
            // Restarting at 0 makes the next ShowTurnEndUI(true) toggle the stay button straight
            // away, since 0 % flushingTiming is 0.
            this.flushingTimer = 0;
        }

        public void OnPushCombo(){

            SetSpeedMenuActive(false);

            // One-time explanation: while the stored flag is 0, the game is paused and an OK
            // dialog is shown; its callback stores 1 and resumes, so the dialog does not appear
            // again. The combo toggle below still runs immediately, without waiting for the
            // dialog.
            if (PlayerPrefs.GetInt("BattleTutorial_ComboButton", 0) == 0)
            {
                battleController.PauseGame();
                ShowOKDialog("Information", LocalizeManager.GetLocalizeString("SysMsg_BattleUICont_ComboDesc"), "OK",
                    delegate(OKDialogController obj)
                    {
                        PlayerPrefs.SetInt("BattleTutorial_ComboButton", 1);
                        PlayerPrefs.Save();
                        battleController.ResumeGame();
                    });
            }

            // Flips isComboMode and swaps both sprites to match; BattleController is not told
            // here, and the mode is exposed only through IsComboMode.
            if (!isComboMode)
            {
                this.comboButton.normalSprite = "action/action-button#active";
                this.comboLogo.normalSprite = "action/action-rally-label#active";
                isComboMode = true;
            }
            else
            {
                this.comboButton.normalSprite = "action/action-button#normal";
                this.comboLogo.normalSprite = "action/action-rally-label#normal";
                isComboMode = false;
            }

        }

        public void PlayPositive()
        {
            SoundManager.PlaySE("GS_Select_Positive");
        }

        public void PlayNegative()
        {
            SoundManager.PlaySE("GS_Select_Negative");
        }


        public void ToggleAutoMode()
        {
            SetSpeedMenuActive(false);

            // The new mode is set before OnPushStay so that call sees it. Switching to manual ends
            // the current wait through StayUnits or RotateUnits; switching to auto only resets the
            // blink counter.
            bool flag = !battleController.IsAutoMode;

            battleController.SetAutoMode(flag);
            OnPushStay();

            ShowAutoButton(flag);
        }

        /// <summary>
        /// Only sets the option button and auto logo sprites for the given state; the mode itself
        /// is not changed here.
        /// </summary>
        protected void ShowAutoButton(bool enabled)
        {
            SetSpeedMenuActive(false);

            if (enabled)
            {
                this.autoModeButton.normalSprite = "option/option-button#active";
                this.autoModeLogo.normalSprite = "option/option-auto-button#active";
            }
            else
            {
                this.autoModeButton.normalSprite = "option/option-button#normal";
                this.autoModeLogo.normalSprite = "option/option-auto-button#normal";
            }
        }

        /// <summary>クエスト中断 ボタンを押下した時の処理</summary>
        public void OnPushQuit()
        {
            SetSpeedMenuActive(false);
            Sound.SoundManager.PlayBGM(string.Empty, 0f, 0f);

            battleController.QuitBattle();
        }

        /// <summary>
        /// 速度変更ボタンを押した時の処理
        /// </summary>
        public void OnPushSpeed()
        {
            // Opening writes the open-menu sprite to the logo at once, so OnGUI finds no mismatch
            // and does not switch speed on opening. Closing leaves the logo as it is for OnGUI to
            // compare.
            if (!this.speedMenu.activeSelf)
            {
                this.SetSpeedMenuActive(true);
                speedLogo.normalSprite = string.Format("{0}", SpeedController.GetSpeedSpriteName(SpeedController.SpeedMode, true));
                this.speedButton.normalSprite = "option/option-button#active";
            }
            else
            {
                this.SetSpeedMenuActive(false);
            }
        }

        /// <summary>
        /// The popup's activeSelf, set here, is the menu state that OnPushSpeed and OnGUI read.
        /// </summary>
        private void SetSpeedMenuActive(bool inCheck)
        {
            this.speedMenu.SetActive(inCheck);
        }


        /// <summary>
        /// Receives one GetCharaUnit handler per status cell each time BuildUnitStatusGrid runs;
        /// handlers are only ever added to it.
        /// </summary>
        private event Func<UnitController> unitFunc;

        private void Update()
        {
            // While the battle status view is hidden, asks each registered cell for its unit in
            // subscription order, keeps the first non-null answer in unitController and stops
            // there. If every cell returns null, unitController ends up null.
            if (!this.battleStatus.gameObject.activeSelf && this.unitFunc != null) {
                foreach (Delegate d in this.unitFunc.GetInvocationList()) {
                    Func<UnitController> func = (Func<UnitController>)d;
                    if(func != null) {
                        this.unitController = func();
                        if (this.unitController != null) {
                            return;
                        }
                    }
                }
            }
        }
        private void OnGUI()
        {
            // The flag is cleared after building, so repeated OnGUI calls rebuild only once per
            // request.
            if (this.rebuildIU)
            {
                this.BuildUnitStatusGrid();
                this.rebuildIU = false;
            }

            // Compares the logo with the sprite name for the current SpeedMode and the popup's
            // open state. Any difference calls SwitchBattleSpeed and rewrites the logo, so the
            // check settles on the next call. A difference arises when SpeedMode changes, or when
            // the popup closes through SetSpeedMenuActive(false) while the logo still holds the
            // open-menu name.
            if (speedLogo.normalSprite != SpeedController.GetSpeedSpriteName(SpeedController.SpeedMode, this.speedMenu.activeSelf))
            {
                this.battleController.SwitchBattleSpeed();
                this.speedLogo.normalSprite = string.Format("{0}", SpeedController.GetSpeedSpriteName(SpeedController.SpeedMode, this.speedMenu.activeSelf));
                UISprite sprite = this.speedLogo.gameObject.GetComponent<UISprite>();
                sprite.MakePixelPerfect();
            }

            // While the popup is closed, the speed button is forced back to normal on every call;
            // OnPushSpeed sets it to active on opening.
            if (!this.speedMenu.activeSelf)
            {
                this.speedButton.normalSprite = "option/option-button#normal";
            }

            // Reserve numbers are rewritten on every OnGUI call.
            SetReserveUnit();
        }

        /// <summary>ユニットのステータス表示をリビルドする</summary>
        protected void BuildUnitStatusGrid()
        {
            // プレイヤユニットのUI
            this.playerStatusDic.Clear();
            // Destroy only takes effect later in the frame, so the old children are also detached
            // at once to keep them out of the grid while new cells are added and repositioned.
            foreach (Transform child in this.playerStatusGrid.GetChildList())
            {
                Destroy(child.gameObject);
            }
            playerStatusGrid.transform.DetachChildren();

            // 敵ユニットのUI
            this.enemyStatusDic.Clear();
            foreach (Transform child in this.enemyStatusGrid.GetChildList())
            {
                Destroy(child.gameObject);
            }
            enemyStatusGrid.transform.DetachChildren();

            // UIの向き
            if (battleController.BattleUIMode == BattleController.UIMode.Normal)
            {
                // Any UI mode other than Normal turns both panels, and each cell below, 180° about
                // Z.
                this.playerStatusPanel.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                this.enemyStatusPanel.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
            }
            else
            {
                this.playerStatusPanel.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
                this.enemyStatusPanel.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
            }

            // One cell is made per formation slot, in order, and a null slot becomes an empty cell
            // so the positions are kept. A player unit without Data still gets a full cell, but
            // without HP, SP or status values.
            UnitController[] playerList = battleController.FormationController.GetUnits(AreaType.Player);
            foreach (UnitController unit in playerList)
            {
                if (unit != null)
                {
                    // プレイヤユニットのセルオブジェクトを作成
                    GameObject statusObj = NGUITools.AddChild(this.playerStatusGrid.gameObject, this.unitStatusCellPrefab);
                    UnitStatusIconController statusCon = statusObj.GetComponent<UnitStatusIconController>();
                    // The cell keeps its unit, and its GetCharaUnit joins unitFunc for Update to
                    // poll.
                    statusCon.CharaUnit = unit;
                    unitFunc += statusCon.GetCharaUnit;
                    if (battleController.BattleUIMode == BattleController.UIMode.Normal)
                    {
                        statusObj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                    }
                    else
                    {
                        statusObj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
                    }

                    if (unit.Data != null)
                    {
                        statusCon.SetHp(unit.CurrentHP, unit.MaxHP);
                        statusCon.SetSp(unit.LocalData.CurrentSp2, unit.Data.SkillPoint2);
                        statusCon.SetStatusIconList(unit.GetStatusIcons());
                        statusCon.ShowDyingMask(unit.isDying);
                    }


                    // デリゲートの登録
                    UIButton statusButton = statusObj.GetComponent<UIButton>();
                    // The NGUI EventDelegate is bound by name to OnTapUnit, and its single
                    // UnityEngine.Object parameter is filled with this unit, so a tap reports
                    // which unit it came from.
                    EventDelegate eventDetl = new EventDelegate(this, "OnTapUnit");

                    eventDetl.parameters[0].obj = unit;

                    statusButton.onClick.Add(eventDetl);

                    // Add throws if the same unit appears twice in the formation, which stops the
                    // rest of the build.
                    this.playerStatusDic.Add(unit, statusCon);

                    // Restores the reservation marker for skill index 0 on the rebuilt cell.
                    playerStatusDic[unit].ShowReserveSkill(battleController.IsSkillReserved(unit, 0));

                    if (unit != null && unit.Data != null)
                    {
                        // The icon gets a new Data.UnitData built from the table row for the
                        // unit's ID; its label is then cleared and its tint reset to white.
                        Table.UnitData unitData = TableManager.GetUnitData(unit.Data.UnitID);
                        Data.UnitData accData = new Data.UnitData(unitData);
                        playerStatusDic[unit].unitIconController.UnitData = accData;
                    }
                    playerStatusDic[unit].unitIconController.SetUnitLabel(string.Empty);
                    playerStatusDic[unit].unitIconController.SetImageColor(Color.white);
                }
                else
                {
                    // 空セルオブジェクトを作成
                    NGUITools.AddChild(this.playerStatusGrid.gameObject, this.emptyStatusCellPrefab);
                }
            }

            // Enemy cells are added in reverse formation order, so slots [E1, null, E3] become
            // cells E3, empty, E1. A unit without Data also gets an empty cell, so the inner Data
            // check below always passes.
            UnitController[] enemyList = battleController.FormationController.GetUnits(AreaType.Enemy);
            List<UnitController> reversedEnemyList = new List<UnitController>(enemyList);
            reversedEnemyList.Reverse();
            foreach (UnitController unit in reversedEnemyList)
            {
                if (unit != null && unit.Data != null)
                {
                    // 敵ユニットのセルオブジェクトを作成
                    GameObject statusObj = null;
                    // Units whose ID starts with "B" use the boss cell prefab; all others use the
                    // normal one.
                    if (!unit.Data.UnitID.StartsWith("B"))
                    {
                        statusObj = NGUITools.AddChild(this.enemyStatusGrid.gameObject, this.unitStatusCellPrefab);
                    }
                    else
                    {
                        statusObj = NGUITools.AddChild(this.enemyStatusGrid.gameObject, this.bossStatusCellPrefab);
                    }
                    UnitStatusIconController statusCon = statusObj.GetComponent<UnitStatusIconController>();
                    statusCon.CharaUnit = unit;
                    unitFunc += statusCon.GetCharaUnit;
                    if (battleController.BattleUIMode == BattleController.UIMode.Normal)
                    {
                        statusObj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                    }
                    else
                    {
                        statusObj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
                    }

                    if (unit.Data != null)
                    {
                        statusCon.SetHp(unit.CurrentHP, unit.MaxHP);
                        statusCon.SetSp(unit.LocalData.CurrentSp2, unit.Data.SkillPoint2);
                        statusCon.SetStatusIconList(unit.GetStatusIcons());
                        statusCon.ShowDyingMask(unit.isDying);
                    }

                    // デリゲートの登録
                    UIButton statusButton = statusObj.GetComponent<UIButton>();
                    EventDelegate eventDetl = new EventDelegate(this, "OnTapUnit");

                    eventDetl.parameters[0].obj = unit;

                    statusButton.onClick.Add(eventDetl);

                    this.enemyStatusDic.Add(unit, statusCon);

                    // Enemy icon data is set without a further Data check, because the outer
                    // condition already requires it.
                    Table.UnitData unitData = TableManager.GetUnitData(unit.Data.UnitID);
                    Data.UnitData accData = new Data.UnitData(unitData);
                    enemyStatusDic[unit].unitIconController.UnitData = accData;
                    enemyStatusDic[unit].unitIconController.SetUnitLabel(string.Empty);
                    enemyStatusDic[unit].unitIconController.SetImageColor(Color.white);
                }
                else
                {
                    // 空セルオブジェクトを作成
                    NGUITools.AddChild(this.enemyStatusGrid.gameObject, this.emptyStatusCellPrefab);
                }
            }

            // Asks NGUI's UIGrid to lay out the new children on its next update.
            this.playerStatusGrid.repositionNow = true;
            this.enemyStatusGrid.repositionNow = true;
        }

        /// <summary>プレイヤユニットのHP変化通知</summary>
        public void OnChangePlayerHp(UnitController sender)
        {
            // Events can arrive for units that have no cell yet, such as before the first OnGUI
            // build, so they are ignored; the build reads the current values anyway.
            if (this.playerStatusDic.ContainsKey(sender))
            {
                this.playerStatusDic[sender].SetHp(sender.CurrentHP);
                this.playerStatusDic[sender].ShowDyingMask(sender.isDying);
            }
        }

        /// <summary>プレイヤユニットのSP変化通知</summary>
        public void OnChangePlayerSp(UnitController sender)
        {
            if (this.playerStatusDic.ContainsKey(sender))
            {
                this.playerStatusDic[sender].SetSp(sender.LocalData.CurrentSp2);
            }
        }

        /// <summary>敵ユニットのHP変化通知</summary>
        public void OnChangeEnemyHp(UnitController sender)
        {
            // Enemy HP changes update only the HP, not the dying mask.
            if (this.enemyStatusDic.ContainsKey(sender))
            {
                this.enemyStatusDic[sender].SetHp(sender.CurrentHP);
            }
        }

        /// <summary>敵ユニットのSP変化通知</summary>
        public void OnChangeEnemySp(UnitController sender)
        {
            if (this.enemyStatusDic.ContainsKey(sender))
            {
                this.enemyStatusDic[sender].SetSp(sender.LocalData.CurrentSp2);
            }
        }

        /// <summary>
        /// Calling both means the caller needn't know the unit's side; each handler's ContainsKey
        /// guard skips units its dictionary doesn't hold.
        /// </summary>
        public void UpdateUnitSP(UnitController unit)
        {
            OnChangePlayerSp(unit);
            OnChangeEnemySp(unit);
        }

        /// <summary>プレイヤユニットのステータスUI更新通知</summary>
        public void OnUpdatePlayerStatus(UnitController sender)
        {
            if (this.playerStatusDic.ContainsKey(sender))
            {
                this.playerStatusDic[sender].SetStatusIconList(sender.GetStatusIcons());
            }
        }

        /// <summary>敵ユニットのステータスUI更新通知</summary>
        public void OnUpdateEnemyStatus(UnitController sender)
        {
            if (this.enemyStatusDic.ContainsKey(sender))
            {
                this.enemyStatusDic[sender].SetStatusIconList(sender.GetStatusIcons());
            }
        }

        /// <summary>
        /// Same side-agnostic pattern as UpdateUnitSP, for status icons.
        /// </summary>
        public void UpdateUnitStatus(UnitController unit)
        {
            OnUpdatePlayerStatus(unit);
            OnUpdateEnemyStatus(unit);
        }

        /// <summary>
        /// Reserveユニットに番号振る
        /// </summary>
        private void SetReserveUnit()
        {
            // Numbers player reserve units in mediator order, counting only units that have a
            // player cell; reserves [A, enemy, B] label A "1" and B "2". Nothing is changed when
            // the mediator returns null.
            UnitController[] reserveUnits = battleController.ActionMediator.GetReserveUnits();
            if (reserveUnits != null)
            {
                int number = 0;
                foreach (UnitController unit in reserveUnits)
                {
                    if (this.playerStatusDic.ContainsKey(unit))
                    {
                        number++;
                        this.playerStatusDic[unit].reserveNumLabel.text = number.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Shows one side's combo counter, with the other side's visibility set to the opposite of
        /// visible.
        /// </summary>
        public void SetCombo(bool visible, int combo, float scale, bool isPlayer) {
            bool start = false;
            if (isPlayer) {
                if (!this.playerComboDriver.Display()) {
                    start = true;
                }
                this.playerComboDriver.Display(visible);
                this.enemyComboDriver.Display(!visible);
                this.playerComboDriver.SetParameter("Combo", combo.ToString());
                // ComboOld is one less than combo, so 5 gives "4". Bonus has one decimal, so 1.5
                // gives "x1.5" and 2 gives "x2.0".
                this.playerComboDriver.SetParameter("ComboOld", (combo - 1).ToString());
                this.playerComboDriver.SetParameter("Bonus", string.Format("x{0:f1}", scale));
                // Start plays when this counter was hidden before the call, Next when it was
                // already showing.
                this.playerComboDriver.Play(!start ? "Next" : "Start");
            }
            else {
                if (!this.enemyComboDriver.Display()) {
                    start = true;
                }
                this.playerComboDriver.Display(!visible);
                this.enemyComboDriver.Display(visible);
                this.enemyComboDriver.SetParameter("Combo", combo.ToString());
                this.enemyComboDriver.SetParameter("ComboOld", (combo - 1).ToString());
                this.enemyComboDriver.SetParameter("Bonus", string.Format("x{0:f1}", scale));
                this.enemyComboDriver.Play(!start ? "Next" : "Start");
            }
        }

        /// <summary>
        /// Round 2 of 3 shows "BATTLE 2/3"; the text is set even when the label is hidden.
        /// </summary>
        public void SetRound(bool visible, int round = 1, int total = 1)
        {
            this.roundLabel.gameObject.SetActive(visible);
            this.roundLabel.text = string.Format("BATTLE {0}/{1}", round, total);
        }

        public void ToggleMenu()
        {
            if (!this.menuPanel.gameObject.activeSelf)
            {
                // Opening during EndTurn in manual mode leaves the game running and enables the
                // camera switch; any other time the game is paused and the switch disabled.
                // Closing always calls ResumeGame, including after an EndTurn opening that did not
                // pause.
                if (battleController.CurrentPhase == BattleController.Phase.EndTurn && !battleController.IsAutoMode)
                {
                    switchCameraButton.isEnabled = true;
                }
                else
                { 
                    switchCameraButton.isEnabled = false;
                    battleController.PauseGame();
                }
                this.ShowMenu(true);
            }
            else
            {
                battleController.ResumeGame();
                this.ShowMenu(false);
            }

        }

        protected void ShowMenu(bool visible)
        {
            this.menuPanel.gameObject.SetActive(visible);
        }

        public void OnLongTapUnit(UnityEngine.Object unitObj)
        {
        }

        public void OnTapUnit(UnityEngine.Object unitObj)
        {
            // The cast expects the UnitController attached to the cell's EventDelegate; any other
            // object throws InvalidCastException.
            UnitController unit = (UnitController)unitObj;

            // Taps are ignored while paused, for example while the combo explanation dialog is
            // open.
            if (battleController.IsPaused)
                return;

            // Only skill index 0 can be reserved. It needs a positive cost and current SP at or
            // above that cost: with cost 5, 5 SP toggles the skill and 4 SP does nothing. The
            // marker follows the state that ToggleSkill returns.
            if (unit.Data.SkillPoint2[0] > 0)
            {
                if (unit.LocalData.CurrentSp2[0] >= unit.Data.SkillPoint2[0])
                {
                    bool flag = battleController.ToggleSkill(unit, 0);
                    if (this.playerStatusDic.ContainsKey(unit))
                    {
                        this.playerStatusDic[unit].ShowReserveSkill(flag);
                    }
                    Common.Debug.Log("SkillReserved:" + flag + " UnitID:" + unit.Data.UnitID);
                }
            }
        }

        public void ResetSkill()
        {
            foreach (UnitController unit in battleController.GetUnits(AreaType.Player))
            {
                // Indexes without a ContainsKey check, so every current player unit must have a
                // cell or this throws KeyNotFoundException.
                playerStatusDic[unit].ShowReserveSkill(false);
            }
        }

        public void SetCountDrops(Data.BattleData inBattle)
        { 
            // The coin label gets the comma-grouped money, the material label the count of dropped
            // unit entries, and the treasure label the count of dropped items plus dropped
            // materials.
            this.countCoinLabel.text = this.GetCoinNum(inBattle.DroppedMoney);
            this.countMaterialLabel.text = this.GetTresureNum(inBattle);
            this.countTresureLabel.text = this.GetItemNum(inBattle);
        }

        private string GetTresureNum(Data.BattleData inBattle)
        {
            // Counts entries in the list, not quantities within them.
            IList<Data.DropItemSet> material_list = inBattle.DroppedUnits.Items;
            int returnValue = 0;
            foreach (Data.DropItemSet m in material_list)
            {
                returnValue += 1;
            }
            return returnValue.ToString();
        }

        private string GetItemNum(Data.BattleData inBattle)
        {
            IList<Data.DropItemSet> item_list = inBattle.DroppedItems.Items;
            IList<Data.DropItemSet> material_list = inBattle.DroppedMaterials.Items;
            int returnValue = 0;
            foreach (Data.DropItemSet i in item_list)
            {
                returnValue += 1;
            }
            foreach (Data.DropItemSet m in material_list)
            {
                returnValue += 1;
            }
            return returnValue.ToString();
        }


        private string GetCoinNum(int coinVal)
        {
            // Zero and negative values both show "0".
            if (coinVal <= 0)
            {
                return "0";
            }
            String str = coinVal.ToString();
            char[] chr = str.ToCharArray();
            List<Char> cList = new List<char>();
            foreach (Char s in chr)
            {
                cList.Add(s);
            }
            // Digits are reversed so grouping starts at the ones place; a comma follows every
            // third digit unless that digit is the last, and the result is reversed back. 1234567
            // becomes 7654321, then 765,432,1, and returns 1,234,567. 123456 gets no leading comma
            // because index 5 is the last.
            cList.Reverse();
            List<Char> newList = new List<char>();
            int cnt = 0;
            for (int i = 0; i < cList.Count; i++)
            {
                newList.Add(cList[i]);
                if (cnt % 3 == 2 && i != cList.Count - 1 && (i % 3 != 1))
                {
                    newList.Add(',');
                }
                cnt++;
            }
            newList.Reverse();
            return new string(newList.ToArray());
        }

        public void DisableMenu()
        {
            // Disables only the menu button; a panel that is already open stays open.
            this.menuButton.isEnabled = false;
        }

        /// <summary>YesNoダイアログ表示</summary>
        /// <param name="title">タイトル</param>
        /// <param name="msg">メッセージ</param>
        /// <param name="buttonL">左ボタンラベル</param>
        /// <param name="buttonR">右ボタンラベル</param>
        /// <param name="callback">ボタン押下時のコールバック</param>
        public void ShowYesNoDialog(string title, string msg, string buttonL, string buttonR, System.Action<YesNoDialogController> callback)
        {
            this.yesNoDialog.gameObject.SetActive(true);

            this.yesNoDialog.SetMessage(title, msg);
            // SetButtonLabel receives the right label first, then the left.
            this.yesNoDialog.SetButtonLabel(buttonR, buttonL);
            // Assigning replaces any earlier callback rather than adding to it.
            this.yesNoDialog.OnPressEvent = callback;
        }

        /// <summary>OKダイアログ表示</summary>
        /// <param name="title">タイトル</param>
        /// <param name="msg">メッセージ</param>
        /// <param name="button">ボタンラベル</param>
        /// <param name="callback">ボタン押下時のコールバック</param>
        public void ShowOKDialog(string title, string msg, string button, System.Action<OKDialogController> callback)
        {
            // The dialog is activated before it is filled; OnPushCombo's callback set here stores
            // its flag and resumes the game.
            this.okDialog.gameObject.SetActive(true);

            this.okDialog.SetMessage(title, msg);
            this.okDialog.SetButtonLabel(button);
            this.okDialog.OnPressAction = callback;
        }



        public void ShowUIGuard(bool enable)
        {
            this.uiGuard.SetActive(enable);
        }

        public void SwitchCamera()
        {
            battleController.SwitchCamera();
        }



    }
}
