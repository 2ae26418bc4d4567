using System;
using Data;
using Menu;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The party: Footer -> Party and its panels, checked on the server's stored user and the game's panels.
	public class PartyTests : PlayerTests
	{
		// The unit count label, whose name holds a '/' that paths cannot name.
		static string Units(string panel)
		{
			foreach (UILabel label in GameObject.Find(panel).GetComponentsInChildren<UILabel>())
			{
				if (label.name == "label:units({0}/{1})")
				{
					return label.text;
				}
			}
			return null;
		}

		static bool Shown(string panel)
		{
			GameObject go = GameObject.Find(panel);
			return go != null && go.activeInHierarchy;
		}

		// "Hero" back on the map (as a returning player) once the start sequence (login bonus ...) is over. The return
		// login confirms the demo flags that the first session set (Data.UserFlag keeps unconfirmed Strict flags in a
		// static, which would otherwise reach the next test's new player and skip its name entry).
		static MenuController InMenu()
		{
			return ReturnWith(string.Empty);
		}

		// "Hero" comes back after the server granted presents (what shops, drops and hiring give elsewhere).
		static MenuController ReturnWith(string presents, Action<UserLoginData> also = null)
		{
			return ReturnWith((user, account) =>
			{
				GameServer.Rules.Grant(user, account, presents);
				if (also != null)
				{
					also(user);
				}
			});
		}

		static void OpenParty(string button, string panel)
		{
			Tap("Footer(Clone)", "OnPressParty");
			Assert.True(RunUntil(() => Shown("Party(Clone)")));
			Tap("Party(Clone)", button);
			Assert.True(RunUntil(() => Shown(panel)));
			EngineHost.Run(1f);
		}

		[Fact]
		public void UnitList_Sorts_OpensDetail_AndFavouriteFlipsOnTheServer()
		{
			MenuController menu = InMenu();
			OpenParty("OnPressList", "List(Clone)");
			Assert.Equal("4/30", Units("List(Clone)"));

			Tap("List(Clone)", "ShowSortDialog");
			Tap("SortDialog(Clone)", "PressSortHeal");
			Assert.Equal("Heal", PlayerPrefs.GetString("UnitList_SortType", ""));
			Assert.Equal("100", Label("ListUnitIcon0000/Label"));
			Assert.Equal("40", Label("ListUnitIcon0003/Label"));

			Tap("ListUnitIcon0003", "OnClick");
			Assert.True(RunUntil(() => Shown("Detail(Clone)")));
			Assert.Equal("アラン", Label("Detail(Clone)/Name"));
			Assert.Equal("400", Label("Detail(Clone)/Normal/HP"));
			Assert.Equal("30", Label("Detail(Clone)/Normal/LevelMax"));
			Tap("Detail(Clone)", "OnPressTabSkill");
			Assert.Equal("炎の導き", Label("Detail(Clone)/Skill/LeaderSkillName"));
			Assert.Equal("斬撃", Label("Detail(Clone)/Skill/FrontName"));
			Tap("Detail(Clone)", "OnPressNextPage");
			Assert.Equal("かばう", Label("Detail(Clone)/Skill/FrontName"));

			Data.UnitData alan = menu.UserParty.items.Find(u => u.UnitID == "U0101");
			Tap("Detail(Clone)", "OnPressFavorite");
			UIButton favourite = GameObject.Find("Detail(Clone)/Favorite").GetComponent<UIButton>();
			Assert.True(RunUntil(() => favourite.normalSprite == "function-btn-fav#on"));
			Assert.Equal(1, alan.Favorite);
			Assert.Equal(1, StoredUser().UserParty.items.Find(u => u.UnitID == "U0101").Favorite);

			// A unit whose master row holds no leader skill still shows its skills.
			string table = Common.Define.GetLocalTablePath(Table.TableManager.TableType.UnitData);
			string key = menu.UserData.UserID.ToString();
			Util.Crypter.SaveWithEncrypt(table, key, Util.Crypter.LoadWithDecrypt(table, key).Replace("炎の導き,(L0001)", "炎の導き,"));
			LoginAgain();
			OpenParty("OnPressList", "List(Clone)");
			Tap("ListUnitIcon0003", "OnClick");
			Assert.True(RunUntil(() => Shown("Detail(Clone)")));
			Tap("Detail(Clone)", "OnPressTabSkill");
			Assert.Equal("", Label("Detail(Clone)/Skill/LeaderSkillDesc"));
			Assert.Equal("ブレイズスラッシュ", Label("Detail(Clone)/Skill/SkillName"));
		}

		[Fact]
		public void Sell_TwoFreeUnits_RaisesGold_AndAFavouriteCannotBeChosen()
		{
			MenuController menu = ReturnWith("(Unit:U0901:1,Unit:U0901:1,Unit:U0401:1)", user => user.UserParty.items[6].Favorite = 1);
			long gold = menu.UserData.Gold;
			OpenParty("OnPressSell", "Sell(Clone)");
			Assert.Equal("7/30", Units("Sell(Clone)"));
			Tap("ListUnitIcon0004", "OnClick");
			Tap("ListUnitIcon0005", "OnClick");
			Assert.Equal("200", Label("Sell(Clone)/Price"));
			Tap("ListUnitIcon0006", "OnClick");
			Assert.True(Shown("OKDialog(Clone)"));
			Assert.Equal("200", Label("Sell(Clone)/Price"));

			Tap("Sell(Clone)", "OnTapMultiSelection");
			Assert.True(RunUntil(() => menu.UserParty.items.Count == 5));
			Assert.Equal(gold + 200, menu.UserData.Gold);
			UserLoginData stored = StoredUser();
			Assert.Equal(gold + 200, stored.UserData.Gold);
			Assert.DoesNotContain(stored.UserParty.items, u => u.UnitID == "U0901");
			Assert.Equal("5/30", Units("Sell(Clone)"));
		}

		[Fact]
		public void Materials_ListEveryRow_WithTheAmountOwned()
		{
			ReturnWith("(Material:M0002:3)");
			OpenParty("OnPressMaterial", "Material(Clone)");
			Assert.NotNull(GameObject.Find("ListMaterialIcon0002"));
			Assert.Equal("???", Label("ListMaterialIcon0000/Label"));
			Assert.Equal("x3", Label("ListMaterialIcon0001/Label"));
			Tap("ListMaterialIcon0001", "OnClick");
			Assert.Equal("鉄鉱石", Label("Material(Clone)/Name"));
		}

		[Fact]
		public void Items_UseForAll_ForOneUnit_AndAFullHpPotionIsRefused()
		{
			MenuController menu = ReturnWith("(Item:I0001:1,Item:I0004:2,Item:I0005:1)");
			Tap("Map(Clone)", "OnPressItemShortcut");
			Assert.True(RunUntil(() => Shown("Item(Clone)")));
			EngineHost.Run(1f);
			Assert.Equal("ポーション", Label("ListItemIcon(Clone)/Name#1"));
			Assert.Equal("命の種", Label("ListItemIcon(Clone)/Name#5"));

			// a potion at full HP: refused, none used
			Tap("ListItemIcon(Clone)#1", "OnPressItem");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => Shown("OKDialog(Clone)")));
			Tap("OKDialog(Clone)", "OnPressOK");
			Assert.Equal(1, StoredUser().UserItem.items.Find(i => i.ItemID == "I0001").Num);

			// ether for the whole party: SP rises, the stock falls
			Tap("ListItemIcon(Clone)#4", "OnPressItem");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => StoredUser().UserItem.items.Find(i => i.ItemID == "I0004").Num == 1));
			Assert.True(RunUntil(() => Shown("OKDialog(Clone)")));
			Tap("OKDialog(Clone)", "OnPressOK");
			menu.userDataController.SetupPartyUnits();
			Assert.All(menu.userDataController.FormedUnits, u => Assert.Equal(10, u.localUnit.CurrentSp2[0]));
			Assert.Equal("×1", Label("ListItemIcon(Clone)/Num#4"));

			// a seed of life for one unit: its HPExt rises on the server
			Tap("ListItemIcon(Clone)#5", "OnPressItem");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("ListUnitHpIcon(Clone)") != null));
			Tap("ListUnitHpIcon(Clone)#1", "OnPressUnit");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => StoredUser().UserParty.items[0].HPExt == 10));
			Assert.DoesNotContain(StoredUser().UserItem.items, i => i.ItemID == "I0005");
		}

		// Party -> PowerUp -> the target from Panel List -> its materials from Panel List (multi-select) -> the preview.
		static void ChoosePowerUp(int target, params int[] materials)
		{
			OpenParty("OnPressPowerUp", "List(Clone)");
			Tap("ListUnitIcon000" + target, "OnClick");
			Assert.True(RunUntil(() => Shown("PowerUp(Clone)")));
			Tap("PowerUp(Clone)", "OnTapMaterials");
			Assert.True(RunUntil(() => Shown("List(Clone)")));
			EngineHost.Run(1f);
			foreach (int material in materials)
			{
				Tap("ListUnitIcon000" + material, "OnClick");
			}
			Tap("List(Clone)", "OnTapMultiSelection");
			Assert.True(RunUntil(() => Shown("PowerUp(Clone)")));
			EngineHost.Run(1f);
		}

		[Fact]
		public void PowerUp_TwoMaterials_RaiseTheLevel_TakeTheMaterials_AndPayGold()
		{
			MenuController menu = ReturnWith("(Unit:U0901:1,Unit:U0901:1)");
			long gold = menu.UserData.Gold;
			ChoosePowerUp(0, 4, 5);
			Assert.Equal("2,000", Label("PowerUp(Clone)/Exp"));
			Assert.Equal("30", Label("PowerUp(Clone)/Gold"));
			Assert.Equal("10", Label("PowerUp(Clone)/Info/labelUnitLevelPrev"));

			Tap("PowerUp(Clone)", "Execute");
			Assert.True(RunUntil(() => StoredUser().UserParty.items.Count == 4));
			UserLoginData stored = StoredUser();
			Assert.Equal(10, stored.UserParty.items[0].UnitLv);
			Assert.Equal(2000, stored.UserParty.items[0].UnitExp);
			Assert.Equal(gold - 30, stored.UserData.Gold);
			Assert.True(RunUntil(() => Label("PowerUp(Clone)/Info/labelUnitLevel") == "10"));
			Assert.Equal(4, menu.UserParty.items.Count);
			Assert.Equal(gold - 30, menu.UserData.Gold);
		}

		[Fact]
		public void PowerUp_WithoutEnoughGold_IsRefused()
		{
			MenuController menu = ReturnWith("(Unit:U0901:1)", user => GameServer.Aws.Set(user.UserData, "Gold", 0L));
			ChoosePowerUp(0, 4);
			Assert.Equal("15", Label("PowerUp(Clone)/Gold"));
			Tap("PowerUp(Clone)", "Execute");
			Assert.True(RunUntil(() => Shown("OKDialog(Clone)")));
			UserLoginData stored = StoredUser();
			Assert.Equal(5, stored.UserParty.items.Count);
			Assert.Equal(1, stored.UserParty.items[0].UnitLv);
		}

		[Fact]
		public void Evolution_ListsWhatIsMissing_ThenEvolvesWithItsSacrifice_AndShowsTheResult()
		{
			MenuController menu = ReturnWith("(Unit:U0301:40,Unit:U0901:20,Material:M0001:2,Material:M0002:1)");
			long gold = menu.UserData.Gold;
			OpenParty("OnPressEvolution", "List(Clone)");
			Tap("ListUnitIcon0004", "OnClick");
			Assert.True(RunUntil(() => Shown("EvolutionConfirm(Clone)")));
			EngineHost.Run(1f);
			Assert.Equal("ゴルド", Label("EvolutionConfirm(Clone)/Current/Name"));
			Assert.Equal("長老ゴルド", Label("EvolutionConfirm(Clone)/Next/Name"));
			Assert.Equal("1,000 G", Label("EvolutionConfirm(Clone)/Gold"));
			Assert.Equal("2/2", Label("EvoMaterialIcon(Clone)/Count#1"));
			Assert.Equal("1/1", Label("EvoMaterialIcon(Clone)/Count#2"));

			// the sacrifice is not chosen yet: an OK dialog says what is missing
			Tap("EvolutionConfirm(Clone)", "Execute");
			Assert.True(Shown("OKDialog(Clone)"));
			Assert.Contains(Common.LocalizeManager.GetLocalizeString("SysMsg_EvolutionMenu_CharaShort"), Label("OKDialog(Clone)/Message"));
			Tap("OKDialog(Clone)", "OnPressOK");

			Tap("SacrificeIcon(Clone)", "OnPressIcon");
			Assert.True(RunUntil(() => Shown("List(Clone)")));
			EngineHost.Run(1f);
			Tap("ListUnitIcon0000", "OnClick");
			Assert.True(RunUntil(() => Shown("EvolutionConfirm(Clone)")));
			EngineHost.Run(1f);
			Tap("EvolutionConfirm(Clone)", "Execute");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => Shown("EvoResult(Clone)")));

			UserLoginData stored = StoredUser();
			Data.UnitData evolved = stored.UserParty.items.Find(u => u.InstanceID == "5");
			Assert.Equal("U0302", evolved.UnitID);
			Assert.Equal(1, evolved.UnitLv);
			Assert.DoesNotContain(stored.UserParty.items, u => u.UnitID == "U0901");
			Assert.Empty(stored.UserMaterial.items);
			Assert.Equal(gold - 1000, stored.UserData.Gold);

			// the evolved unit appears on the character root
			Assert.True(RunUntil(() => GameObject.Find("Menu/CharaRoot/gord2(Clone)") != null));
			Assert.False(Shown("Protector(Clone)"));
			Tap("EvoResult(Clone)", "Close");
			Assert.True(RunUntil(() => Shown("Party(Clone)")));
		}

		[Fact]
		public void UnitBook_ShowsTheOwnedEntries_WhichOpenTheDetail()
		{
			MenuController menu = InMenu();
			Tap("Footer(Clone)", "OnPressOther");
			Assert.True(RunUntil(() => Shown("Option(Clone)")));
			Tap("Option(Clone)", "OnPressGoUnitBook");
			Assert.True(RunUntil(() => Shown("UnitBook(Clone)")));
			EngineHost.Run(1f);
			Assert.Equal("No.1", Label("ListUnitIcon0000/Label"));
			Assert.Equal("No.4", Label("ListUnitIcon0003/Label"));
			Assert.Equal(string.Empty, Label("ListUnitIcon0002/Label"));
			Tap("ListUnitIcon0003", "OnClick");
			Assert.True(RunUntil(() => Shown("Detail(Clone)")));
			Assert.Equal("ルチア", Label("Detail(Clone)/Name"));
		}

		// A finger on the formation grid's cell (col + row * 4), seen by the formation root's top-down camera; off the grid for -1.
		static void Touch(int cell)
		{
			Vector3 world = cell < 0 ? new Vector3(0f, 0f, -3.5f) : new Vector3(1.5f - cell % 4, 0f, cell / 4 - 1);
			Input.mousePosition = Camera.main.WorldToScreenPoint(world);
			Input.SetMouseButton(0, true);
			EngineHost.Step();
		}

		static void Lift()
		{
			Input.SetMouseButton(0, false);
			EngineHost.Step();
			EngineHost.Step();
		}

		[Fact]
		public void Formation_DragsUnitsOffAndOn_SetsTheLeader_AndBackSaves()
		{
			MenuController menu = ReturnWith("(Unit:U0901:1)");
			OpenParty("OnPressFormation", "Formation(Clone)");
			Assert.Equal("10/30", Label("Formation(Clone)/Cost"));

			// Lucia (cell 2) dragged off the grid; the dummy dragged from the list onto cell 5
			Touch(2);
			Touch(-1);
			Lift();
			Assert.Equal("8/30", Label("Formation(Clone)/Cost"));
			Touch(-1);		// the finger on the list's fifth icon starts NGUI's drag
			Tap("FormationIcon(Clone)#5", "OnDragStart");
			Touch(5);
			Lift();
			Assert.Equal("9/30", Label("Formation(Clone)/Cost"));

			// leader mode: Marina (cell 1) leads
			Tap("Formation(Clone)", "ToggleLeaderMode");
			Touch(1);
			Lift();
			Assert.Equal("Leader", Label("Formation(Clone)/Leader/Label"));
			Assert.Equal("U0201", GameObject.Find("Formation(Clone)/Leader").GetComponent<ListUnitIconController>().UnitData.UnitID);

			Tap("Formation(Clone)", "PushBackButton");
			Assert.True(RunUntil(() => Shown("Party(Clone)")));
			FormationData page = StoredUser().UserFormation.GetFormation("N00");
			Assert.Equal("(1,2,0,0,0,5,0,0,0,0,0,0,)", page.UnitInsIDs);
			Assert.Equal("2", page.LeaderID);

			// the map's party icons follow the formation
			Tap("Footer(Clone)", "OnPressMap");
			Assert.True(RunUntil(() => Shown("Menu/Map(Clone)")));
			EngineHost.Run(1f);
			Transform icons = GameObject.Find("Map(Clone)/UnitHpList").transform;
			Assert.Equal(6, icons.childCount);
			Assert.Equal("EmptyUnitHpIcon(Clone)", icons.GetChild(2).name);
			Assert.Equal("U0901", icons.GetChild(5).GetComponentInChildren<ListUnitIconController>().UnitData.UnitID);
		}

		[Fact]
		public void Formation_Rotated_ThenSwapped_SavesEachUnitInItsCell()
		{
			InMenu();
			OpenParty("OnPressFormation", "Formation(Clone)");
			Tap("Formation(Clone)", "OnPressRotate");		// the front row goes to the back: cells 8, 9, 10
			Touch(8);
			Touch(9);
			Lift();
			Tap("Formation(Clone)", "PushBackButton");
			Assert.True(RunUntil(() => Shown("Party(Clone)")));
			Assert.Equal("(0,0,0,0,0,0,0,0,2,1,3,0,)", StoredUser().UserFormation.GetFormation("N00").UnitInsIDs);
		}

		[Fact]
		public void Formation_PvpPages_SaveTheTeamPower_AndOverTheCostIsRefused()
		{
			MenuController menu = ReturnWith("(Unit:U0601:1,Unit:U0601:1)");
			Tap("Footer(Clone)", "OnPressVS");
			Assert.True(RunUntil(() => Shown("VS(Clone)")));
			EngineHost.Run(1f);
			Tap("VS(Clone)", "OnPressFormation");
			Assert.True(RunUntil(() => Shown("Formation(Clone)") && Label("Formation(Clone)/Cost") == "10"));
			string power = Label("Formation(Clone)/TeamPower/Value");
			// page P01 is empty: it cannot be kept; back on P00
			Tap("Formation(Clone)", "PressNextFormation");
			Assert.True(RunUntil(() => Label("Formation(Clone)/Cost") == "0"));
			Assert.Equal(Color.white, GameObject.Find("Formation(Clone)/Pages/N1").GetComponent<UISprite>().color);
			Tap("Formation(Clone)", "PushBackButton");
			Assert.True(Shown("OKDialog(Clone)"));
			Tap("OKDialog(Clone)", "OnPressOK");
			Tap("Formation(Clone)", "PressPrevFormation");
			Assert.True(RunUntil(() => Label("Formation(Clone)/Cost") == "10"));
			Tap("Formation(Clone)", "PushBackButton");
			Assert.True(RunUntil(() => StoredUser().VsData.TeamPower.ToString() == power));
			Assert.Equal("P00", StoredUser().VsData.CurrentFormation);
			Assert.True(RunUntil(() => Shown("VS(Clone)")));
			Tap("Footer(Clone)", "OnPressMap");
			Assert.True(RunUntil(() => Shown("Menu/Map(Clone)")));

			Tap("Map(Clone)", "OnPressFormationShortcut");
			Assert.True(RunUntil(() => Shown("Formation(Clone)")));
			EngineHost.Run(1f);
			Touch(-1);
			Tap("FormationIcon(Clone)#5", "OnDragStart");
			Touch(3);
			Lift();
			Touch(-1);
			Tap("FormationIcon(Clone)#6", "OnDragStart");
			Touch(4);
			Lift();
			Assert.Equal("[FF0000]40[-]/30", Label("Formation(Clone)/Cost"));
			Tap("Formation(Clone)", "PushBackButton");
			Assert.True(Shown("OKDialog(Clone)"));
			Assert.Equal("(1,2,3,0,0,0,0,0,0,0,0,0)", StoredUser().UserFormation.GetFormation("N00").UnitInsIDs);
		}
	}
}
