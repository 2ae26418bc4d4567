/*
 * Shows the player's units in a sortable grid and routes taps on them according to the list
 * parameter's function and target: opening the power-up, detail or evolution panels, picking an
 * evolution material, or toggling a multi-selection. Init resolves the parameter, restores the
 * saved sort order from PlayerPrefs and calls OnInit, which loads the party's units into
 * ViewListArray and calls RebuildUI. RebuildUI sorts and filters the units and collects the IDs
 * that cannot be chosen. It then hands the list to the adaptive grid with a per-cell callback that
 * sets each icon's label, tap handlers, dim state and selection badge. The list parameter is
 * shared state: it carries the scroll position, selected units and evolution slots across panel
 * pushes and pops, and Update writes the scroll value into it every frame.
 */
using Data;
using Common;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Chara;

namespace Menu
{
    /// <summary>
    /// ユニット一覧表示のUIを管理するクラス
    /// </summary>
    public class UnitListController : SubMenuController
    {
        /// <summary>一覧表示に使用しているパラメータ</summary>
        protected UnitListParam listParam;
		
        // ここから下にUI用のメンバ変数群。主にUnityエディタから設定。
        public UITexture basePanel;
		
        /// <summary>パネルの再描画を要求されているかどうか</summary>
        protected bool resetPanel = false;
		
        /// <summary>ユニットを配置するスクロールビュー</summary>
        public UIScrollView scrollView;
		
        /// <summary>ユニットを自動配置するグリッド</summary>
        public UIAdaptiveGrid adGrid;
		
        /// <summary>ユニットのアイコンのプレハブ</summary>
        public GameObject unitIcon;
        public GameObject unitEmptyIcon;
        /// <summary>
        /// Shown only when the list function is UnitSelectMulti; RebuildUI toggles it at the end of
        /// each build.
        /// </summary>
        public GameObject multiMenu;
        /// <summary>
        /// Init checks this label for null, but SetUnitSortType writes to it without a check, so it
        /// must be assigned wherever the sort dialog can be opened.
        /// </summary>
        public UILabel sortTypeLabel;
        public UILabel unitNum;
        public UILabel unitBoxSize;

        /// <summary>ユニット一覧が再描画を要求されているかどうか</summary>
        protected bool rebuildList = false;
		
        /// <summary>ユニット一覧が描画中かどうか</summary>
        protected bool isDisplayed = false;
		
        /// <summary>表示するユニットの一覧</summary> 
        protected UnitData[] ViewListArray;
		
        /// <summary>現在のユニット一覧のソート方法</summary>
        private SortType curretSortType = SortType.Receive;
		
        /// <summary>ユニットの進化中かどうか</summary>
        protected bool waitForEvolution = false;

        /// <summary>複数選択できるユニットの最大数</summary>
        protected int maxSelectableItem = 10;

        /// <summary>ソートの一覧を初期化する
        /// 一覧と配置情報を持たせたパラメータを共通化しているので、
        /// 一旦ここで処理を分けている
        /// </summary>
        /// <param name="p">ユニットの一覧情報と配置情報を持たせたパラメータ</param>
        public override void Init(SubMenuParam p)
        {
            // A caller may pass a UnitListParam directly, or a UnitDetailParam whose saveUnitList
            // holds the list state to restore; any other type falls through to a fresh default
            // parameter.
            listParam = p as UnitListParam;
            if (listParam == null)
            {
                UnitDetailParam dp = p as UnitDetailParam;
                if (dp != null)
                {
                    listParam = dp.saveUnitList;
                }
            }

            if (listParam == null)
            {
                // From here on listParam is non-null, and the rest of the class dereferences it
                // without checking.
                listParam = new UnitListParam();
            }

            menuController.ShowRoot(MenuController.RootType.Chara);
            // Empties the grid and stops Update from saving the scroll value until RebuildUI marks
            // the list as displayed again.
            Clear();

            // ソート情報を保存から読み出して構築
            string unitListSortType = PlayerPrefs.GetString("UnitList_SortType", SortType.Receive.ToString());
            // The stored string must be a SortType member name, because Enum.Parse rejects
            // anything else; Receive is used when nothing has been saved yet.
            this.curretSortType = (SortType)Enum.Parse(typeof(SortType), unitListSortType);
            if (sortTypeLabel != null)
            {
                sortTypeLabel.text = SortDialogController.GetSortTypeName(this.curretSortType);
            }

            // ある程度ユーザーデータがそろってから、自動配置グリッドを構成する
            // 諸々のユーザーデータは、ロビーですでにダウンロード済み
            this.OnInit(p);
        }

        /// <summary>一覧表示の表示情報を初期化する
        /// そのあと引數に与えられたパラメータによって、一覧表示の見た目を変更できるようにの構築部分
        /// 一覧表示の下準備
        /// </summary>
        /// <param name="p">今回は使用していないので、これをオーバーライド先で使用してる</param>
        public virtual void OnInit(SubMenuParam p)
        {
            UserParty party = menuController.LoginData.UserParty;
            // RebuildUI sorts this array in place, so it holds a separate array of the party
            // items.
            ViewListArray = party.items.ToArray();
            RebuildUI();
        }

        /// <summary>一覧表示を再構築しても大丈夫くなるように、一覧表示の見た目をすべて初期化する
        /// 使いかたとしては、一覧表示のリフレッシュ用
        /// </summary>
        protected void Clear()
        {
            // Resetting isDisplayed keeps Update from reading the grid's scroll value while the
            // grid has no content.
            adGrid.Clear();
            isDisplayed = false;
        }

        /// <summary>一覧表示を再構築する</summary>
        protected virtual void RebuildUI()
        {
            // None means each cell's label follows the sort type; the evolution screens replace it
            // below with a fixed label.
            ListUnitIconController.LabelTypeList labelOverride = ListUnitIconController.LabelTypeList.None;

            // With no array nothing is built, and the grid keeps whatever it showed before.
            if (ViewListArray == null) { return; }
			
            System.Collections.IComparer comparer = null;
            // A sort type with no case here leaves comparer null, and the units keep their party
            // order.
            switch (curretSortType)
            {
                case SortType.ID: comparer = new UnitData.IDComparer(); break;
                case SortType.Rarity: comparer = new UnitData.RarityComparer(); break;
                case SortType.Favorite: comparer = new UnitData.FavoriteComparer(); break;
                case SortType.HP: comparer = new UnitData.HPComparer(); break;
                case SortType.Attack: comparer = new UnitData.AttackComparer(); break;
                case SortType.Speed: comparer = new UnitData.SpeedComparer(); break;
                case SortType.Heal: comparer = new UnitData.HealComparer(); break;
                case SortType.Level: comparer = new UnitData.LevelComparer(); break;
                case SortType.Receive: comparer = new UnitData.ReceiveComparer(); break;
                case SortType.Element: comparer = new UnitData.ElementCpmparer(); break;
                case SortType.Type: comparer = new UnitData.TypesCpmparer(); break;
                case SortType.Cost: comparer = new UnitData.CostCpmparer(); break;
            }

            if (comparer != null)
            {
                // The sort is in place, so ViewListArray itself keeps the sorted order between
                // rebuilds.
                Array.Sort(ViewListArray, comparer);
            }

            // ユニット一覧配列をリストへ
            List<UnitData> unitList = new List<UnitData>();
            foreach (UnitData currentRankingView in ViewListArray)
            {
                unitList.Add(currentRankingView);
            }

            // ソート対象から除くインスタンスIDを特定する
            List<string> ignoreIDs = new List<string>();

            // パワーアップ画面はユニット編成画面で設定されているユニットは選択できないようにする
            if (listParam.CanSelectProtectedUnit == false ||
                (listParam.Func == UnitListFunctionType.UnitSelectMulti &&
                 listParam.Target == MenuController.UIPanelType.PowerUp))
            {
                // プライマリユニットは選択できないようにする
                if (listParam.primaryUnit != null)
                {
                    // IDs collected in ignoreIDs stay in the grid but are drawn disabled or
                    // greyed. This branch applies when protected units are not allowed, and always
                    // for multi-selection that feeds PowerUp.
                    ignoreIDs.Add(listParam.primaryUnit.InstanceID);
                }

                // ユニット編成に設定されているユニットは選択できないようにする
                Data.UserFormation userFormation = menuController.LoginData.UserFormation;
                // Every unit placed in a formation is excluded as well as the primary unit.
                ignoreIDs.AddRange(userFormation.GetInstanceIDs());
            }

            // ユニット進化画面はそれ以外に制約がある
            if (listParam.Func == UnitListFunctionType.UnitSelect &&
                listParam.Target == MenuController.UIPanelType.EvolutionConfirm)
            {
                // 進化条件を持たないユニットは選択できないようにする
                if (!listParam.SacrificeFlag)
                {
                    // Choosing the unit to evolve: any unit without an evolution is marked
                    // unselectable, but it stays visible.
                    foreach (UnitData inData in unitList)
                    {
                        if (!inData.HasEvolution())
                        {
                            // 進化条件を持たないので、選択できないようにする
                            ignoreIDs.Add(inData.InstanceID);
                        }
                    }
                }
                else
                {
                    // 生贄ユニット選択の場合は進化対象のユニット自身を除く
                    if (listParam.primaryUnit != null)
                    {
                        // The loop runs backwards so that RemoveAt does not shift elements that
                        // have not been visited yet. Unlike ignored units, the evolving unit is
                        // removed from the list entirely.
                        for (int i = (unitList.Count - 1); i >= 0; --i)
                        {
                            if (unitList[i].InstanceID == listParam.primaryUnit.InstanceID)
                            {
                                unitList.RemoveAt(i);
                            }
                        }
                    }
                }

                // Sacrifice mode narrows the list further: it keeps only the required species,
                // drops units that cannot be used as material, and greys out units that are
                // under-levelled, favourites or already placed in other slots.
                if (listParam != null &&
                   (listParam.SacrificeFlag) 
                    )
                {
                    if (listParam.RequiredUnit != null)
                    {
                        // Only units with the same UnitID as the required unit remain. For
                        // example, if RequiredUnit has UnitID 12, every unit with another UnitID
                        // is removed.
                        for (int i = (unitList.Count - 1); i >= 0; --i)
                        {
                            if (unitList[i].UnitID != listParam.RequiredUnit.UnitID)
                            {
                                unitList.RemoveAt(i);
                            }
                        }
                    }

                    // 素材にできないユニットは一覧から除く
                    for (int i = (unitList.Count - 1); i >= 0; --i)
                    {
                        // Units whose table entry has Unremovable equal to 1 are removed, not just
                        // greyed.
                        Table.UnitData unitData = Table.TableManager.GetUnitData(unitList[i].UnitID);
                        if (unitData.Unremovable == 1)
                        {
                            unitList.RemoveAt(i);
                        }
                    }

                    foreach (UnitData inData in unitList)
                    {
                        Table.UnitData unitData = Table.TableManager.GetUnitData(inData.UnitID);
                        // A unit below its table maximum level is greyed. With a maximum of 50, a
                        // level-49 copy is greyed and a level-50 copy stays selectable.
                        if (inData.UnitLv < unitData.GetLevelMax())
                        {
                            // レベルが限界に達していないユニットは選択できないようにする
                            ignoreIDs.Add(inData.InstanceID);
                        }
                    }

                    foreach (UnitData inData in unitList)
                    {
                        // RequiredUnits[SelectNum] is the slot being filled now, so here
                        // RequiredUnits must be non-null and SelectNum a valid index. A unit
                        // already placed in that same slot stays selectable, while one placed in
                        // any other slot is greyed.
                        if (listParam.RequiredUnits[listParam.SelectNum].InstanceID != inData.InstanceID)
                        {
                            foreach (UnitData unit in listParam.RequiredUnits)
                            {
                                if (unit.InstanceID == inData.InstanceID)
                                {
                                    // 他の枠で選択されている生贄は選択できないようにする
                                    ignoreIDs.Add(inData.InstanceID);
                                }
                            }
                        }

                        // Favourites are greyed in sacrifice mode; OnTapIcon refuses them with a
                        // message.
                        if (inData.Favorite != 0)
                        {
                            ignoreIDs.Add(inData.InstanceID);
                        }

                    }
                }
                
                // The evolution screens fix the label: evolvability when choosing the target,
                // level when choosing a sacrifice.
                if (!listParam.SacrificeFlag)
                {
                    // 進化対象選択時
                    labelOverride = ListUnitIconController.LabelTypeList.CanEvolution;
                }
                else
                {
                    // 生贄ユニット選択時
                    labelOverride = ListUnitIconController.LabelTypeList.Level;
                }
            }

            // The grid calls this for each cell object. It captures ignoreIDs and labelOverride
            // from this rebuild, while curretSortType and listParam are fields read at call time.
            adGrid.initAction = (GameObject go, object obj) =>
            {
                UnitData unitData = obj as UnitData;
                if (unitData == null) { return; }

                ListUnitIconController sc = go.GetComponent<ListUnitIconController>();
                if (sc == null) { return; }

                {
                    // Every setting is reset before the unit is assigned, so handlers and the
                    // disabled style from an earlier call on the same icon do not carry over.
                    sc.Display = ListUnitIconController.DisplayStyle.Normal;
                    sc.UnitData = null;
                    sc.OnTapAction = null;
                    sc.OnLongTapAction = null;
                    sc.UnitData = unitData;

                    // The label matches the sort key where a matching label exists; Favorite,
                    // Receive, Element, Type and Level all fall back to showing the level.
                    switch (curretSortType)
                    {
                        case SortType.ID: sc.LabelType = ListUnitIconController.LabelTypeList.LibraryID; break;
                        case SortType.HP: sc.LabelType = ListUnitIconController.LabelTypeList.HP; break;
                        case SortType.Attack: sc.LabelType = ListUnitIconController.LabelTypeList.Attack; break;
                        case SortType.Speed: sc.LabelType = ListUnitIconController.LabelTypeList.Speed; break;
                        case SortType.Heal: sc.LabelType = ListUnitIconController.LabelTypeList.Heal; break;
                        case SortType.Cost: sc.LabelType = ListUnitIconController.LabelTypeList.Cost; break;
                        case SortType.Rarity: sc.LabelType = ListUnitIconController.LabelTypeList.Rarity; break;
                        default: sc.LabelType = ListUnitIconController.LabelTypeList.Level; break;
                    }

                    // 上書き指定のがあったら
                    if (labelOverride != ListUnitIconController.LabelTypeList.None)
                    {
                        sc.LabelType = labelOverride;
                    }

                    // Not in ignoreIDs, so the icon gets the normal tap and long-tap handlers.
                    if (ignoreIDs.IndexOf(unitData.InstanceID) == -1)
                    {
                        // ユニット進化ではないもしくは進化可能なユニット
                        sc.OnTapAction = this.OnTapIcon;
                        sc.OnLongTapAction = this.OnLongTapIcon;
                    }
                    else
                    {
                        // 選択できないユニット
                        if (listParam.SacrificeFlag == false)
                        {
                            // 進化対象選択時
                            sc.Display = ListUnitIconController.DisplayStyle.Disabled;
                        }
                        else
                        {
                            // 生贄ユニット選択時
                            sc.SetImageColor(new Color(0.5f, 0.5f, 0.5f));
                            sc.OnTapAction = this.OnTapIcon;
                            sc.OnLongTapAction = this.OnLongTapIcon;
                        }
                    }

                    // The badge shows the 1-based selection order: the second unit in
                    // multiSelectedUnits shows 2, and an unselected unit shows no badge.
                    int index = listParam.multiSelectedUnits.IndexOf(unitData);
                    if (index == -1)
                    {
                        sc.HideBadge();
                    }
                    else
                    {
                        sc.ShowBadge(index + 1);
                    }
					
                    sc.Reload();
                }
            };

            {
                // The filtered list is copied to an array and sorted with the same comparer before
                // it is given to the grid.
                UnitData[] SortArray = unitList.ToArray();
                if (comparer != null)
                {
                    Array.Sort(SortArray, comparer);
                }

                adGrid.CellObjects = SortArray;
                // The count shown is the number of units after filtering, set against the user's
                // box size.
                SetText("units", unitList.Count, menuController.UserData.UnitBox);

                // The view returns to the top first, and then the saved scroll value is restored,
                // except in sacrifice mode or when the saved value is 0.
                scrollView.ResetPosition();

                if (listParam.SacrificeFlag == false && listParam.scrollValue > 0f)
                {
                    adGrid.SetScrollValue(listParam.scrollValue);
                }

                // From now on Update copies the grid's scroll value into listParam every frame.
                isDisplayed = true;

                if (multiMenu != null)
                {
                    multiMenu.SetActive(listParam.Func == UnitListFunctionType.UnitSelectMulti);
                }

                {
                    // アンカーを明示的にアップデートしないと、
                    // カメラが描くフレームと、ユニットアイコンの描くフレームがずれた表示になる。
                    UIPanel up = this.gameObject.GetComponent<UIPanel>();
                    up.ResetAnchors();
                    up.UpdateAnchors();
                    up.SetDirty();
                    
                    // Runs after every build that reaches this point, so subclasses can adjust the
                    // finished grid.
                    OnBuildUI();
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses; it is not called when ViewListArray is null.
        /// </summary>
        protected virtual void OnBuildUI()
        {
        }
		
        /// <summary>パネルの再描画が要求されていれば反映する</summary>
        protected virtual void OnGUI()
        {
            // OnGUI can run more than once per frame, and clearing the flag limits the SetDirty
            // call to one per request.
            if (resetPanel)
            {
                UIPanel up = this.gameObject.GetComponent<UIPanel>();
                up.SetDirty();
                resetPanel = false;
            }
        }

        /// <summary>スクロール位置を保存し、進化の通信結果を待ち受ける</summary> 
        protected virtual void Update()
        {
            if (isDisplayed)
            {
                // Saving every frame keeps the position in listParam, so it is there when the same
                // parameter comes back through Init.
                listParam.scrollValue = adGrid.GetScrollValue();
            }

            if (menuController == null) return;

            if (waitForEvolution)
            {
                // The evolution request's status is polled each frame while waitForEvolution is
                // set; any status other than success or failure leaves the wait in place.
                if (Network.NetworkController<Network.UnitEvolution>.Status == Network.NetworkStatus.Succeeded)
                {
                    // 進化に成功したらログインAPIを叩いて最新データを取得して、待ち受けを解除
                    waitForEvolution = false;
                    // On success the login data is requested again and the Menu scene is reloaded,
                    // so the list is rebuilt from fresh data.
                    Network.LoginController.Login(menuController.LoginData, false, false);
                    LoadingController.LoadLevel("Menu", LoadingController.LoadingOption.Default);
                }
                else if (Network.NetworkController<Network.UnitEvolution>.Status == Network.NetworkStatus.Faild)
                {
                    waitForEvolution = false;
                    OKDialogController dialog = menuController.ShowOKDialog("Message", Network.NetworkController<Network.UnitEvolution>.ErrorMsg);
                    OKDialogController.OnPressOKDelegate onOk = null;
                    // The handler removes itself on first use so it runs once, then lowers the UI
                    // guard.
                    onOk = (OKDialogController sender) =>
                    {
                        sender.OnPressOKEvent -= onOk;
                        menuController.ShowUIGuard(false);
                    };
                    dialog.OnPressOKEvent += onOk;
                }
            }
        }

        /// <summary>ユニット選択時のトグル切り替え</summary>
        protected virtual void ToggleUnitList(UnitData unit)
        {
            // Toggles membership: a selected unit is removed; otherwise it is added only while
            // fewer than maxSelectableItem units are chosen, so with 10 already chosen an eleventh
            // tap does nothing.
            if (listParam.multiSelectedUnits.Contains(unit))
            {
                listParam.multiSelectedUnits.Remove(unit);
            }
            else if (listParam.multiSelectedUnits.Count < this.maxSelectableItem)
            {
                listParam.multiSelectedUnits.Add(unit);
            }

            // The cells are reloaded so the badges match the new selection order.
            adGrid.ReloadCell();
        }

        /// <summary>ユニットのアイコンをクリックしたとき</summary>
        public virtual void OnTapIcon(ListUnitIconController sender)
        {
            // Single selection is dispatched by the target panel; every other function falls
            // through to toggling the multi-selection.
            if (listParam.Func == UnitListFunctionType.UnitSelect)
            {
                if (listParam.Target == MenuController.UIPanelType.PowerUp)
                {
                    // 強化しようとしている
                    PowerUpParam param = new PowerUpParam();
                    param.TargetUnit = sender.UnitData;
                    // Power-up starts with the tapped unit as the target and an empty material
                    // list.
                    param.MaterialUnits = new List<UnitData>();
                    menuController.PushPanel(MenuController.UIPanelType.PowerUp, param);
                }
                else if (listParam.Target == MenuController.UIPanelType.Detail)
                {
                    menuController.PushUnitDetail(sender.UnitData);
                }
                else if (listParam.Target == MenuController.UIPanelType.EvolutionConfirm)
                {
                    if (listParam != null)
                    {
                        if (listParam.SacrificeFlag == false)
                        {
                            // 進化しようとしている
                            listParam.primaryUnit = sender.UnitData;
                            listParam.RequiredUnits = null;
                            menuController.PushPanel(MenuController.UIPanelType.EvolutionConfirm, listParam);
                        }
                        else
                        {
                            //生け贄を選んだときにチェック
                            if (CheckFavorite(sender.UnitData))
                            {
                                menuController.ShowOKDialog(string.Empty,
                                    LocalizeManager.GetLocalizeString("SysMsg_UnitListCon_Fav")
                                );
                                return;
                            }

                            if (CheckFormation(sender.UnitData))
                            {
                                menuController.ShowOKDialog(string.Empty,
                                    LocalizeManager.GetLocalizeString("SysMsg_UnitListCon_Fo")
                                );
                                return;
                            }

                            if (CheckLV(sender.UnitData))
                            {
                                menuController.ShowOKDialog(string.Empty,
                                    LocalizeManager.GetLocalizeString("SysMsg_UnitListCon_Lo")
                                );
                                return;
                            }

                            // The slot check runs only when slots exist, because
                            // CheckSelectSacrifice indexes RequiredUnits.
                            if (listParam.RequiredUnits != null)
                                if (CheckSelectSacrifice(sender.UnitData))
                                {
                                    menuController.ShowOKDialog(string.Empty,
                                    LocalizeManager.GetLocalizeString("SysMsg_UnitListCon_Al")
                                );
                                    return;
                                }

                            // 生贄を選んでいる
                            listParam.SacrificeUnit = sender.UnitData;
                            listParam.SacrificeFlag = false;
                            menuController.PopPanel(listParam);
                        }
                    }
                    else
                    {
                        listParam.primaryUnit = sender.UnitData;
                        menuController.PushPanel(MenuController.UIPanelType.EvolutionConfirm, listParam);

                    }
                }
            }
            else
            {
                ToggleUnitList(sender.UnitData);
            }
        }

        /// <summary>
        /// Any nonzero Favorite value counts as a favourite.
        /// </summary>
        private bool CheckFavorite(UnitData inData)
        {
            if (inData.Favorite != 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns true when the unit's instance ID appears anywhere in the current formation.
        /// </summary>
        private bool CheckFormation(UnitData inData)
        {
            // 編成にこのユニットが含まれていないかチェック
            string[] formations = menuController.UserFormation.GetInstanceIDs();
            bool check = false;
            foreach (string iid in formations)
            {
                if (iid == inData.InstanceID)
                {
                    check = true;
                    break;
                }
            }
            return check;
        }

        /// <summary>
        /// Returns true, meaning the unit cannot be used, while its level is below the table
        /// maximum.
        /// </summary>
        private bool CheckLV(UnitData inData)
        {
            Table.UnitData unitData = Table.TableManager.GetUnitData(inData.UnitID);
            if (unitData.GetLevelMax() > inData.UnitLv)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns true only when the unit sits in a slot other than SelectNum, so picking the unit
        /// already in the current slot again is allowed.
        /// </summary>
        private bool CheckSelectSacrifice(UnitData inData)
        {
            bool check = false;

            if (listParam.RequiredUnits[listParam.SelectNum].InstanceID != inData.InstanceID)
            {
                foreach (UnitData unit in listParam.RequiredUnits)
                {
                    if (unit.InstanceID == inData.InstanceID)
                    {
                        check = true;
                        break;
                    }
                }
            }
            return check;
        }

        /// <summary>ユニットのアイコンを長押ししたとき</summary>
        public virtual void OnLongTapIcon(ListUnitIconController sender)
        {
            // The detail panel also receives listParam, whereas the Detail target path passes only
            // the unit.
            menuController.PushUnitDetail(sender.UnitData, listParam);
        }
		
        /// <summary>一覧表示で決定したとき</summary>
        public virtual void OnTapMultiSelection()
        {
            // 確定ボタンを押したとき
            PowerUpParam param = new PowerUpParam();
            param.TargetUnit = listParam.primaryUnit;
            // The same list object is passed on, so the power-up panel sees the exact selection
            // held here.
            param.MaterialUnits = listParam.multiSelectedUnits;
            menuController.PopPanel(param);
        }

        /// <summary>ソート方法のダイアログを開く</summary>
        public void ShowSortDialog()
        {
            // The callback runs when the dialog reports a choice, and it applies the chosen sort
            // type.
            menuController.ShowSortDialog((SortDialogController sender) =>
            {
                this.SetUnitSortType(sender.Type);
            });
        }
		
        /// <summary>ユニットリストのソートタイプを保存し、ユニットリストを更新する</summary>
        protected void SetUnitSortType(SortType type)
        {
            this.curretSortType = type;
            this.sortTypeLabel.text = SortDialogController.GetSortTypeName(type);
			
            // 保存
            PlayerPrefs.SetString("UnitList_SortType", type.ToString());
            // Save writes the choice to disk right away, so Init can restore it on the next visit.
            PlayerPrefs.Save();
			
            // 再描画
            RebuildUI();
        }
    }
}
