/*
 * Shows the unit book as a grid of every table unit with a positive LibraryID, sorted by
 * LibraryID. Init clears the grid and then either requests the user's book from the server or
 * builds straight away from the book already held in login data. The network reply is merged
 * through UpdateLoginData and then triggers a rebuild. Each cell is styled by whether the book has
 * an entry for its unit and whether that unit is owned, and only owned units respond to taps. Once
 * the grid is built, Update copies its scroll value into the param, so a later Init given the same
 * param can restore the position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Menu
{
	/// <summary>
	/// UnitBook.
	/// </summary>
	public class UnitBookParam : SubMenuParam
	{
		/// <summary>
		/// Written by Update while the grid is displayed; RebuildUI applies it only when it is
		/// greater than zero, so 0 leaves the grid at the top.
		/// </summary>
		public float scrollValue = 0f;
	}

	public class UnitBookController : SubMenuController
	{
		public UIScrollView scrollView;
		public UIAdaptiveGrid adGrid;

		protected UnitBookParam param;
		/// <summary>
		/// False from Clear until RebuildUI has assigned cells, so Update cannot overwrite the
		/// saved scroll value while the book is still being fetched.
		/// </summary>
		protected bool isDisplayed = false;

		/// <summary>
		/// Init the specified p.
		/// </summary>
		/// <param name="p">P.</param>
		public override void Init(SubMenuParam p)
		{
			// A null or wrongly typed param falls back to a fresh one with scroll value 0.
			this.param = p as UnitBookParam;
			if (this.param == null) {
				this.param = new UnitBookParam();
			}

			this.menuController.ShowRoot(MenuController.RootType.Chara);

			this.Clear();

			// The book is requested only when login data has none; later visits reuse the held
			// copy.
			if (this.menuController.LoginData.UserUnitBook == null) {
				this.GetUserBook();
			} else {
				this.RebuildUI();
			}
		}

		protected void Clear()
		{
			adGrid.Clear();
			this.isDisplayed = false;
		}

		/// <summary>
		/// Gets the user unit book.
		/// </summary>
		protected void GetUserBook()
		{
			// The whole reply is deserialized into a new UserLoginData and merged, and RebuildUI
			// then reads the book back from LoginData.
			AutoloadSingleton<Network.Book>.Instance.AttachResultEvent(delegate (Network.NetworkController<Network.Book> sender)
			{
				Debug.Log("Response!");
				string result = Network.NetworkController<Network.Book>.Result;
				Data.UserLoginData userLoginData = new Data.UserLoginData(null, null);
				Data.AwsJsonSerializer.Serialize(result, userLoginData);
				this.menuController.UpdateLoginData(userLoginData);

				this.RebuildUI();
			});

			AutoloadSingleton<Network.Book>.Instance.AttachErrorEvent(delegate (Network.NetworkController<Network.Book> sender)
			{

			});

			Network.Book.Request(this.menuController.UserData.UserID);

			Debug.Log("Request!");
		}


		/// <summary>
		/// Rebuilds the UI.
		/// </summary>
		protected void RebuildUI()
		{
			Table.UnitData[] unit_array = Table.TableManager.GetUnitData();

			// リストに表示するもののみ表示する
			List<Table.UnitData> list = new List<Table.UnitData>();
			Data.UserUnitBook CurrentBook = this.menuController.LoginData.UserUnitBook;

			// If the reply carried no book, the request is sent again instead of building an empty
			// grid.
			if (CurrentBook == null) {
				Debug.Log("Not found.");
				this.GetUserBook();
				return;
			}

			Dictionary<string, Data.UserUnitBookData> bookDict = CurrentBook.GetDictionary();

			foreach (Table.UnitData unit in unit_array) {
				// Units with LibraryID 0 or below get no cell at all.
				if (unit.LibraryID <= 0) {
					continue;
				}

				list.Add(unit);
			}

			// LibraryIDで整列する
			Table.UnitData[] displayUnitArray = list.ToArray();
			Array.Sort(displayUnitArray, new Table.UnitData.LibraryIDComparer());

			// Runs once per cell with its unit; display, data and both tap actions are reset first
			// so nothing from an earlier call on the same GameObject remains.
			adGrid.initAction = delegate(GameObject go, object obj)
			{
				Table.UnitData unitData_ = obj as Table.UnitData;
				if (unitData_ == null) {
					return;
				}

				ListUnitIconController listUnitIconController = go.GetComponent<ListUnitIconController>();
				if (listUnitIconController == null) {
					return;
				}

				listUnitIconController.Display = ListUnitIconController.DisplayStyle.Normal;
				listUnitIconController.UnitData = null;
				listUnitIconController.OnTapAction = null;
				listUnitIconController.OnLongTapAction = null;

				// モンスター図鑑にマッチしているか
				if (bookDict.ContainsKey(unitData_.UnitID)) {
					if (bookDict[unitData_.UnitID].Owned > 0) {
						// 出現しているモンスター
						listUnitIconController.LabelType = ListUnitIconController.LabelTypeList.LibraryID;
						listUnitIconController.Display = ListUnitIconController.DisplayStyle.Normal;

						listUnitIconController.OnTapAction = delegate (ListUnitIconController sender)
						{
							this.OnTapIcon(sender);
						};

						listUnitIconController.OnLongTapAction = delegate (ListUnitIconController sender)
						{
							this.OnLongTapIcon(sender);
						};
					} else {
						// 出現していないモンスター
						listUnitIconController.LabelType = ListUnitIconController.LabelTypeList.LibraryID;
						listUnitIconController.Display = ListUnitIconController.DisplayStyle.Disabled;
					}

					// Both book cases attach the unit, while the placeholder keeps UnitData null
					// and refreshes through Reload instead.
					listUnitIconController.UnitData = new Data.UnitData(unitData_);
				} else {
					// フォーマット用なので何も表示しない
					listUnitIconController.Display = ListUnitIconController.DisplayStyle.None;
					listUnitIconController.LabelType = ListUnitIconController.LabelTypeList.Custom;
					listUnitIconController.LabelText = string.Empty;
					listUnitIconController.Reload();
				}
			};

			this.adGrid.CellObjects = displayUnitArray;

			// The position is reset before the saved value is applied, so a saved value of 0 still
			// starts at the top.
			scrollView.ResetPosition();
			if (this.param.scrollValue > 0) {
				this.adGrid.SetScrollValue(this.param.scrollValue);
			}
			this.isDisplayed = true;
		}

		/// <summary>
		/// Tap and long tap both open the detail screen for the cell's unit.
		/// </summary>
		public void OnTapIcon(ListUnitIconController sender)
		{
			menuController.PushUnitDetail(sender.UnitData);
		}

		public void OnLongTapIcon(ListUnitIconController sender)
		{
			menuController.PushUnitDetail(sender.UnitData);
		}
			
		protected void Update()
		{
			if (this.isDisplayed) {
				param.scrollValue = this.adGrid.GetScrollValue();
			}
		}
	}
}
