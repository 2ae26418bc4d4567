/*
 * Lists the units held in town storage, lets the player multi-select them, and sells them or moves
 * them to the party through the Town network calls. GetStorageList builds ViewListArray from the
 * TownUnitStorage in login data, or first fetches it under a UI guard and stores it there. Sell
 * and take each confirm with a yes/no dialog and send the selected instance IDs. They then merge
 * the reply into login data, clear the selection, and reload the list once the result dialog is
 * closed. Each request first sets the shared Town singleton's onEnd, replacing whatever callback
 * was there.
 */
using System;
using System.Collections.Generic;

namespace Menu
{
	/// <summary>
	/// コントローラクラス
	/// </summary>
	public class TownStorageController : UnitListController
	{
		protected override void Awake()
		{
			base.Awake();

			// The cap of 30 matches the storage capacity shown in OnBuildUI.
			this.maxSelectableItem = 30;
		}
		/// <summary>
		/// 初期化
		/// </summary>
		public override void OnInit(SubMenuParam p)
		{
			// The param is ignored; the list always comes from login data or the server.
			this.GetStorageList();
		}

		protected void GetStorageList()
		{
			// Storage that is already loaded is reused, and the request is made only when none is
			// held yet.
			if (this.menuController.LoginData.TownUnitStorage != null) {
				List<Data.UnitData> uItems = new List<Data.UnitData>();

				//倉庫リストを作る
				foreach(Data.TownStorageData tsd in this.menuController.LoginData.TownUnitStorage.Items) {
					uItems.Add(tsd.Unit);
				}

				this.ViewListArray = uItems.ToArray();
				this.RebuildUI();
			} else {
				// The guard blocks input while the request is in flight and is lifted first in the
				// handler, on both success and failure.
				this.menuController.ShowUIGuard(true);
				AutoloadSingleton<Network.Town>.Instance.onEnd = delegate (Network.NetworkController<Network.Town> n)
				{
					this.menuController.ShowUIGuard(false);

					if (Network.NetworkController<Network.Town>.Status == Network.NetworkStatus.Faild) {
						// On failure the panel is popped once the dialog is dismissed, since there
						// is no list to show.
						this.menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_NetworkController_Faild"), "OK").OnPressAction = delegate(OKDialogController dialog)
						{
							this.menuController.PopPanel(null);
						};
						return;
					}

					//成功
					string result = Network.NetworkController<Network.Town>.Result;
					Data.TownStorage townStrageData = new Data.TownStorage();
					Data.AwsJsonSerializer.Serialize(result, townStrageData);
					// Storing the result here lets later GetStorageList calls skip the request.
					this.menuController.LoginData.TownUnitStorage = townStrageData;

					List<Data.UnitData> uItems = new List<Data.UnitData>();

					//倉庫リストを作る
					foreach(Data.TownStorageData tsd in townStrageData.Items) {
						UnityEngine.Debug.Log(tsd);
						UnityEngine.Debug.Log(tsd.Unit.UnitID);
						uItems.Add(tsd.Unit);
					}

					this.ViewListArray = uItems.ToArray();
					this.RebuildUI();
				};
				Network.Town.TownStorageList(this.menuController.UserData);
			}
		}

		protected override void OnBuildUI()
		{
			if (this.unitBoxSize != null) {
				this.unitBoxSize.text = "30";
			}
			// Shows party count against unit box size, and storage count against the fixed
			// capacity of 30.
			SetText("units", this.menuController.LoginData.UserParty.Items.Count, this.menuController.UserData.UnitBox);
			SetText("storage", this.menuController.LoginData.TownUnitStorage.Items.Count, 30);
		}

		protected override void OnGUI()
		{
		}

		/// <summary>
		/// リストタップ
		/// </summary>
		/// <param name="sender">Sender.</param>
		public override void OnTapIcon(ListUnitIconController sender)
		{
			// Tap toggles selection, while long tap opens the unit's details.
			this.ToggleUnitList(sender.UnitData);
		}

		public override void OnLongTapIcon(ListUnitIconController sender)
		{
			this.menuController.PushUnitDetail(sender.UnitData);
		}

		protected string[] GetSelectedInstanceIDs()
		{
			List<string> list = new List<string>();
			foreach (Data.UnitData unit in this.listParam.multiSelectedUnits) {
				list.Add(unit.InstanceID);
			}

			return list.ToArray();
		}

		public void OnTapSelect()
		{
			// Works as select all or deselect all: if the selection count equals the list length
			// it clears, otherwise it adds only the missing units so none is added twice. For
			// example, with 5 listed and 2 selected it adds 3; with 5 of 5 selected it clears.
			if (this.listParam.multiSelectedUnits.Count == this.ViewListArray.Length) {
				this.listParam.multiSelectedUnits.Clear();
			} else {
				foreach (Data.UnitData unit in this.ViewListArray) {
					if (!this.listParam.multiSelectedUnits.Contains(unit)) {
						this.listParam.multiSelectedUnits.Add(unit);
					}
				}
			}

			// Cells are reloaded so their selection marks match the new set.
			this.adGrid.ReloadCell();
		}

		public void OnTapSell()
		{
			if (this.listParam.multiSelectedUnits.Count == 0) {
				return;
			}

			// The IDs are captured before the dialog, so the request sends what was selected when
			// Sell was tapped.
			string[] ids = GetSelectedInstanceIDs();

			this.menuController.ShowYesNoDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_TownStrage_Sell"), "OK", "Cancel",
			                                    delegate (YesNoDialogController u)
			                                    {
				if (u.Result == YesNoDialogController.ResultType.No) {
					return;
				}

				this.menuController.ShowUIGuard(true);
						AutoloadSingleton<Network.Town>.Instance.onEnd = delegate(Network.NetworkController<Network.Town> s)
						{
							this.menuController.ShowUIGuard(false);

							if (Network.NetworkController<Network.Town>.Status == Network.NetworkStatus.Faild) {
								this.menuController.ShowOKDialog(string.Empty, Network.NetworkController<Network.Town>.ErrorMsg, "OK");
								return;
							}
							string result = Network.NetworkController<Network.Town>.Result;
							Data.TownSellData townSellData = new Data.TownSellData();
							Data.AwsJsonSerializer.Serialize(result, townSellData);
							// Only user data and storage from the sell reply are copied into a
							// fresh login data for merging.
							Data.UserLoginData userLoginData = new Data.UserLoginData(null, null);
							userLoginData.UserData = townSellData.UserData;
							userLoginData.TownUnitStorage = townSellData.TownUnitStorage;
							this.menuController.UpdateLoginData(userLoginData);
							this.listParam.multiSelectedUnits.Clear();
							this.menuController.ShowOKDialog(string.Empty, string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_TownStrage_SoldGold"), new object[] {townSellData.SoldPrice}), "OK").OnPressAction = delegate(OKDialogController dialog)
							{
								// Refreshes the list by calling GetStorageList by name through
								// Unity's Invoke.
								this.Invoke("GetStorageList", 0);
							};
						};
				Network.Town.TownStorageSell(this.menuController.UserData, ids, false);
			});
		}

		public void OnTapTake()
		{
			if (this.listParam.multiSelectedUnits.Count == 0) {
				return;
			}

			string[] ids = GetSelectedInstanceIDs();

			// Rejects a take that would overflow the unit box: with 48 in the party, 3 selected
			// and a box of 50, 51 > 50, so the full message is shown and nothing is sent.
			if ((this.menuController.UserParty.Items.Count + ids.Length) > this.menuController.UserData.UnitBox) {
				this.menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_TownStrage_Full"), "OK");
				return;
			}

			this.menuController.ShowYesNoDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_TownStrage_Take"), "OK", "Cancel",
			                                    delegate (YesNoDialogController u)
			                                    {
				if (u.Result == YesNoDialogController.ResultType.No) {
					return;
				}

				this.menuController.ShowUIGuard(true);
				AutoloadSingleton<Network.Town>.Instance.onEnd = delegate(Network.NetworkController<Network.Town> s)
				{
					this.menuController.ShowUIGuard(false);

					if (Network.NetworkController<Network.Town>.Status == Network.NetworkStatus.Faild) {
						this.menuController.ShowOKDialog(string.Empty, Network.NetworkController<Network.Town>.ErrorMsg, "OK");
						return;
					}
					string result = Network.NetworkController<Network.Town>.Result;
					Data.UserLoginData userLoginData = new Data.UserLoginData(null, null);
					Data.AwsJsonSerializer.Serialize(result, userLoginData);
					this.menuController.UpdateLoginData(userLoginData);
					this.listParam.multiSelectedUnits.Clear();

					// The join message is formatted with the number of units taken.
					this.menuController.ShowOKDialog(string.Empty, string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_TownStrage_Join"), ids.Length), "OK").OnPressAction = delegate(OKDialogController dialog)
					{
						this.Invoke("GetStorageList", 0);
					};
				};
				Network.Town.TownStorageTake(this.menuController.UserData, ids, false);
			});
		}
	}
}
