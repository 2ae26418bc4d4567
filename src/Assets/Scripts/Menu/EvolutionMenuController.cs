/*
 * Drives the screen where one unit is evolved into its next form. Init works out which sacrifice
 * unit fills each required slot. The first OnGUI after Init then builds the screen: sacrifice and
 * material icons, the gold cost, and current versus next stats. While it builds, it records each
 * unmet requirement in evoRequirements, which Execute later reads to explain a refusal or to
 * confirm and send the request. Update polls the sacrifice icons each frame. A pressed icon pushes
 * the unit list so a unit can be chosen for that slot, and that unit comes back through
 * UnitListParam into the next Init.
 */
namespace Menu
{
	using Chara;
	using Data;
	using Network;
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using UnityEngine;

	public class EvolutionMenuController : SubMenuController
	{
		protected const int EvolutionMaterialMax = 10;

		/// <summary>
		/// Bit set of unmet requirements. RebuildUI resets and refills it, and Execute reads it, so
		/// Execute reflects the state at the last rebuild.
		/// </summary>
		private EvolutionMenuController.EvoRequirements evoRequirements;

		public GameObject currentIcon;

		public GameObject nextIcon;

		public GameObject targetButton;

		public UIGrid materialsGrid;

		public GameObject targetIcon;

		public GameObject emptyIcon;

		public GameObject materialIcon;

		public GameObject sacrificeIcon;

		public UILabel requiredGold;

		public GameObject executeButton;

		public UILabel currentHP;

		public UILabel currentATK;

		public UILabel currentHEAL;

		public UILabel currentSPD;

		public UILabel currentName;

		public UILabel currentLv;

		public UILabel currentLvMax;

		public UISprite currentRare;

		public UILabel currentWeaponEvo;

		public UILabel currentLimitBreak;

		public UILabel nextHP;

		public UILabel nextATK;

		public UILabel nextHEAL;

		public UILabel nextSPD;

		public UILabel nextName;

		public UILabel nextLv;

		public UILabel nextLvMax;

		public UISprite nextRare;

		public UILabel nextWeaponEvo;

		public UILabel nextLimitBreak;

		public GameObject tutorialEvoObj;

		private UnitData targetUnitData;

		/// <summary>
		/// Set by Init and cleared by OnGUI, so the screen is built once per Init, on the first GUI
		/// pass.
		/// </summary>
		protected bool rebuildUI;

		/// <summary>
		/// One entry per sacrifice the evolution costs. An entry whose InstanceID is empty is an
		/// unfilled slot; RebuildUI greys it out, and EvoRequest sends its InstanceID as is.
		/// </summary>
		private UnitData[] requiredUnits;

		/// <summary>
		/// Icons created by the last RebuildUI, in the order they were added; Update polls them for
		/// presses.
		/// </summary>
		private List<ListSacrificeIconController> sacrificeList;

		/// <summary>
		/// Holds the unit of the most recently pressed sacrifice icon.
		/// </summary>
		private ListSacrificeIconController sacrificeIconController;

		private UnitListParam unitListParam;

		/// <summary>
		/// Backing delegate for SacrificeFunc. Update calls each handler in turn until one returns
		/// a unit.
		/// </summary>
		private Func<UnitData> sacrificeFuncHandlers;

		public event Func<UnitData> SacrificeFunc
		{
			// The synchronized accessors lock the instance while a handler is combined in or
			// removed.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				sacrificeFuncHandlers += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				sacrificeFuncHandlers -= value;
			}
		}

		public EvolutionMenuController()
		{
		}

		public override void Init(SubMenuParam param)
		{
			// A param of any other type leaves unitListParam null, and the slot setup below is
			// skipped.
			this.unitListParam = (param as UnitListParam);
			this.rebuildUI = true;
			this.sacrificeList = new List<ListSacrificeIconController>();
			this.sacrificeIconController = new ListSacrificeIconController();
			this.sacrificeIconController.UnitData = new UnitData();

			// The tutorial object is shown only while the stored flag is 0. The flag is set to 1
			// and saved at once, so it appears on first entry only.
			int bColortutorialEvo = PlayerPrefs.GetInt("tutorialEvo", 0);
			if (tutorialEvoObj != null && bColortutorialEvo == 0)
			{
				tutorialEvoObj.SetActive(true);
				PlayerPrefs.SetInt("tutorialEvo", 1);
				PlayerPrefs.Save();
			}

			if (this.unitListParam != null)
			{
				Table.UnitData unitData = Table.TableManager.GetUnitData(this.unitListParam.primaryUnit.UnitID);
				Data.UnitData[] evoCostSacrifice = unitData.GetEvoCostSacrifice();

				// A null sacrifice list means the evolution needs no units, and RebuildUI then
				// creates no sacrifice icons.
				if (evoCostSacrifice == null)
				{
					this.requiredUnits = null;
				}
				else
				{
					// No earlier slot state means first entry. Each slot starts as the table's
					// placeholder, unless a unit was chosen on the list screen and its UnitID
					// matches that slot.
					if (this.unitListParam.RequiredUnits == null)
					{
						this.requiredUnits = new Data.UnitData[evoCostSacrifice.Length];

						for (int i = 0; i < evoCostSacrifice.Length; i++)
						{
							if (this.unitListParam.SacrificeUnit != null)
							{
								if (this.unitListParam.SacrificeUnit.UnitID == evoCostSacrifice[i].UnitID)
								{
									this.requiredUnits[i] = this.unitListParam.SacrificeUnit;
									// The chosen unit is replaced with a fresh UnitData once
									// placed, so the same choice is not applied to a later slot or
									// on the next Init.
									this.unitListParam.SacrificeUnit = new UnitData();
								}
								else
								{
									this.requiredUnits[i] = evoCostSacrifice[i];
								}
							}
							else
							{
								this.requiredUnits[i] = evoCostSacrifice[i];
							}
						}
					}
					else
					{
						// Returning from the list screen: earlier choices are kept. A slot whose
						// unit has a nonzero Favorite reverts to the table placeholder.
						for (int j = 0; j < this.requiredUnits.Length; j++)
						{
							if (this.unitListParam.RequiredUnits[j].Favorite == 0)
							{
								this.requiredUnits[j] = this.unitListParam.RequiredUnits[j];
							}
							else
							{
								this.requiredUnits[j] = evoCostSacrifice[j];
							}
						}

						// A unit picked for slot SelectNum overwrites that slot, then is cleared
						// so it applies once.
						if (this.unitListParam.SacrificeUnit != null && this.unitListParam.SacrificeUnit.UnitID != string.Empty)
						{
							this.requiredUnits[this.unitListParam.SelectNum] = this.unitListParam.SacrificeUnit;
							this.unitListParam.SacrificeUnit = new UnitData();
						}
					}
				}
			}
		}

		protected void OnPressErrorDialogOK(OKDialogController sender)
		{
			this.menuController.ShowUIGuard(false);
			sender.OnPressOKEvent -= this.OnPressErrorDialogOK;
		}

		/// <summary>
		/// Opens the detail panel with the level raised to the table's LevelMax, so the preview
		/// shows the unit at full level. The passed object itself is changed.
		/// </summary>
		public void ShowUnitDetail(UnitData unit)
		{
			Table.UnitData tableUnit = Table.TableManager.GetUnitData(unit.UnitID);

			if (tableUnit != null && unit.UnitLv < tableUnit.LevelMax)
			{
				unit.UnitLv = tableUnit.LevelMax;
			}

			this.menuController.PushUnitDetail(unit, null);
		}

		public void ShowCurrentUnitDetail(UnitData unit)
		{
			this.menuController.PushUnitDetail(unit, null);
		}

		public void Update()
		{
			// Icon presses are turned into a trip to the unit list. The param carries the slot
			// index (SelectNum), the current slots and EvolutionConfirm as the return target, so
			// Init can place the chosen unit on return.
			if (this.requiredUnits != null && 1 <= this.sacrificeList.Count)
			{
				int index = 0;

				using (List<ListSacrificeIconController>.Enumerator enumerator = this.sacrificeList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ListSacrificeIconController sacrifice = enumerator.Current;

						if (sacrifice.IsPressFlag)
						{
							this.sacrificeIconController.UnitData = sacrifice.UnitData;
							this.unitListParam.SacrificeFlag = true;
							// The flag is cleared before the panel push so the same press is not
							// handled again next frame.
							sacrifice.IsPressFlag = false;
							this.unitListParam.Func = UnitListFunctionType.UnitSelect;
							this.unitListParam.Target = MenuController.UIPanelType.EvolutionConfirm;
							this.unitListParam.RequiredUnit = sacrifice.UnitData;
							this.unitListParam.RequiredUnits = this.requiredUnits;
							this.unitListParam.SelectNum = index;
							this.menuController.PushPanel(MenuController.UIPanelType.List, this.unitListParam, false);
						}

						index++;
					}
				}
			}

			// Each frame, every subscribed handler is called in order. The first non-null unit
			// opens its detail, and the rest are skipped that frame.
			if (this.sacrificeFuncHandlers != null)
			{
				UnitData unitData = null;
				Func<UnitData> func;

				foreach (Func<UnitData> handler in this.sacrificeFuncHandlers.GetInvocationList())
				{
					func = handler;

					if (func != null)
					{
						unitData = func();

						if (unitData != null)
						{
							this.PushUnitDetail(unitData);
							break;
						}
					}
				}
			}
		}

		private void OnGUI()
		{
			if (this.rebuildUI)
			{
				this.rebuildUI = false;
				this.RebuildUI();
			}
		}

		/// <summary>
		/// Rebuilds every widget from the primary unit's table data. It returns early, with no
		/// changes, when there is no primary unit or no evolution target. Each failed check sets
		/// canEvolve false and adds a bit to evoRequirements. Sacrifices are laid out first, then
		/// materials, then empty icons to fill the last grid row.
		/// </summary>
		protected void RebuildUI()
		{
			if (this.unitListParam.primaryUnit == null)
			{
				return;
			}

			Data.UserData userData = this.menuController.LoginData.UserData;
			Data.UserMaterial userMaterial = this.menuController.LoginData.UserMaterial;
			Dictionary<string, UserMaterialData> ownedMaterials = new Dictionary<string, Data.UserMaterialData>();
			Table.UnitData unitData = Table.TableManager.GetUnitData(this.unitListParam.primaryUnit.UnitID);
			if (unitData.GetEvolveTo() == null)
			{
				return;
			}

			Table.UnitData nextUnitData = Table.TableManager.GetUnitData(unitData.GetEvolveTo());
			int evoCost = unitData.EvoCost;
			bool canEvolve = true;
			this.evoRequirements = 0;

			foreach (UserMaterialData ownedMaterial in userMaterial.Items)
			{
				// Indexes the player's materials by ItemID for the count lookups below.
				// Dictionary.Add throws if an ItemID appears twice.
				ownedMaterials.Add(ownedMaterial.ItemID, ownedMaterial);
			}

			for (int i = 0; i < this.targetButton.transform.childCount; i++)
			{
				// Destroy only takes effect at the end of the frame, so the children are also
				// detached to keep the old icons out of the rebuilt layout.
				UnityEngine.Object.Destroy(this.targetButton.transform.GetChild(i).gameObject);
			}

			this.targetButton.transform.DetachChildren();

			foreach (Transform child in this.materialsGrid.GetChildList())
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}

			this.materialsGrid.transform.DetachChildren();

			// Calculate evolution gold cost
			this.requiredGold.text = string.Format("{0} G", this.GetCommaNum(evoCost));

			if (userData.Gold < evoCost)
			{
				canEvolve = false;
				this.evoRequirements |= EvolutionMenuController.EvoRequirements.Gold;
			}

			Data.UserMaterialData[] evoCostMaterials = unitData.GetEvoCostMaterials();
			GameObject currentIconObject = this.currentIcon;
			currentIconObject.GetComponent<ListUnitIconController>().UnitData = this.unitListParam.primaryUnit;
			// Tapping the current icon shows the unit as it is, while the next icon goes through
			// PushUnitDetail, which raises the level to max.
			currentIconObject.GetComponent<ListUnitIconController>().unitDataAction = new System.Action<Data.UnitData>(this.ShowCurrentUnitDetail);
			GameObject nextIconObject = this.nextIcon;
			ListUnitIconController nextIconController = nextIconObject.GetComponent<ListUnitIconController>();
			this.targetUnitData = new UnitData(nextUnitData);
			nextIconController.UnitData = this.targetUnitData;
			nextIconController.unitDataAction = new System.Action<Data.UnitData>(this.PushUnitDetail);
			this.sacrificeList.Clear();

			IList<UnitData> partyUnits = this.menuController.UserParty.Items;
			int iconCount = 0;
			int columnCount = 5;

			if (this.requiredUnits != null)
			{
				UnitData[] units = this.requiredUnits;

				for (int j = 0; j < units.Length; j++)
				{
					UnitData requiredUnit = units[j];
					Table.UnitData requiredTableData = Table.TableManager.GetUnitData(requiredUnit.UnitID);

					if (requiredTableData == null)
					{
						continue;
					}

					GameObject sacrificeObject = NGUITools.AddChild(this.materialsGrid.gameObject, this.sacrificeIcon);
					ListSacrificeIconController listSacrificeIconController = sacrificeObject.GetComponent<ListSacrificeIconController>();
					// Each sacrifice icon's GetUnit is added to SacrificeFunc, so Update can open
					// that icon's unit detail when it returns one.
					SacrificeFunc += listSacrificeIconController.GetUnit;
					string iconPath = Util.GetIconPath(requiredTableData.GetGraphicPath());
					if (listSacrificeIconController.sacrificeIconTex != null)
					{
						Texture mainTexture = AssetLoader.Load<Texture>(iconPath + ".png");
						if (mainTexture == null)
						{
							mainTexture = AssetLoader.Load<Texture>(Chara.Util.DummyIconPath + ".png");
						}
						listSacrificeIconController.sacrificeIconTex.mainTexture = mainTexture;
						// Gray out the requirement icon if it's empty
						if (requiredUnit.InstanceID != string.Empty)
						{
							listSacrificeIconController.sacrificeIconTex.color = new Color32(255, 255, 255, 255);
						}
						else
						{
							listSacrificeIconController.sacrificeIconTex.color = new Color32(100, 100, 100, 255);
							canEvolve = false;
							this.evoRequirements |= EvolutionMenuController.EvoRequirements.Sacrifices;
						}
					}
					listSacrificeIconController.sacrificeElementSp.spriteName = string.Format("icon-element-{0}-{1}", Util.GetElementName(requiredTableData.Element), Util.GetFrameName(requiredTableData.Rarity));
					listSacrificeIconController.sacrificeFrameSp.spriteName = string.Format("icon-character-{0}-{1}", Util.GetLegendaryTag(requiredTableData.Tags), Util.GetFrameName(requiredTableData.Rarity));
					listSacrificeIconController.sacrificeRareSp.spriteName = string.Format("icon-rarity-{0}", Util.GetRarity(requiredTableData.Rarity));
					int ownedCount = 0;
					// Counts party units of the required type, leaving out the unit being evolved,
					// as the number of candidates for this slot. With none, the icon is made
					// inactive.
					foreach (UnitData partyUnit in partyUnits)
					{
						if (partyUnit.UnitID == requiredUnit.UnitID && partyUnit.InstanceID != this.unitListParam.primaryUnit.InstanceID)
						{
							ownedCount++;
						}
					}

					if (ownedCount <= 0)
					{
						listSacrificeIconController.IsActive = false;
					}

					// Unfilled slots (empty or "0" InstanceID) show the candidate count. Filled
					// slots show the chosen unit's level.
					if (requiredUnit.InstanceID == string.Empty || requiredUnit.InstanceID == "0")
					{
						listSacrificeIconController.sacrificeLabel.text = string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_EvolutionMenu_UnitCount"), ownedCount);
					}
					else
					{
						listSacrificeIconController.sacrificeLabel.text = "LV." + requiredUnit.UnitLv;
						Table.UnitData requiredLevelData = Table.TableManager.GetUnitData(requiredUnit.UnitID);

						// Red means the level is at or past the max plus LvExt. Yellow means it is
						// at or past the base max only. Example: max 50, LvExt 5, level 52 gives
						// yellow.
						if (requiredUnit.UnitLv >= requiredLevelData.GetLevelMax() + requiredUnit.LvExt)
						{
							listSacrificeIconController.sacrificeLabel.color = Color.red;
						}
						else if (requiredUnit.UnitLv >= requiredLevelData.GetLevelMax())
						{
							listSacrificeIconController.sacrificeLabel.color = Color.yellow;
						}
					}
					listSacrificeIconController.Init(this.menuController, requiredUnit);
					sacrificeList.Add(listSacrificeIconController);
					iconCount++;
				}
			}

			if (evoCostMaterials != null)
			{
				UserMaterialData[] materials = evoCostMaterials;

				for (int k = 0; k < materials.Length; k++)
				{
					UserMaterialData userMaterialData = materials[k];
					string folder = "Item/";
					Table.MaterialData materialData = Table.TableManager.GetMaterialData(userMaterialData.ItemID);

					if (materialData == null)
					{
						continue;
					}

					GameObject materialObject = NGUITools.AddChild(this.materialsGrid.gameObject, this.materialIcon);
					string path = folder + materialData.GraphicPath;
					Common.Debug.Log(path);
					UITexture materialTexture = materialObject.GetComponent<UITexture>();

					if (materialTexture != null)
					{
						Texture mainTexture2 = AssetLoader.Load<Texture>(path + ".png");

						if (mainTexture2 == null)
						{
							mainTexture2 = AssetLoader.Load<Texture>(Chara.Util.DummyIconPath + ".png");
						}
						materialTexture.mainTexture = mainTexture2;
					}
					UILabel countLabel = materialObject.GetComponentInChildren<UILabel>();
					if (countLabel != null)
					{
						int ownedNum = 0;

						if (ownedMaterials.ContainsKey(userMaterialData.ItemID))
						{
							ownedNum = ownedMaterials[userMaterialData.ItemID].Num;
						}
						// Shown as owned/required, e.g. "3/5". An item the player has none of
						// counts as 0, which also marks materials as short.
						countLabel.text = ownedNum.ToString() + "/" + userMaterialData.Num.ToString();

						if (ownedNum < userMaterialData.Num)
						{
							canEvolve = false;
							this.evoRequirements |= EvolutionMenuController.EvoRequirements.Materials;
						}
					}
					UnitListIconButton iconButton = materialObject.GetComponent<UnitListIconButton>();
					if (iconButton != null)
					{
						// Material icons reuse the unit icon frame: the frame becomes the plain
						// item sprite, and the rarity and element sprites are set to "None".
						UISprite frameSprite = iconButton.listCharaFrame.GetComponent<UISprite>();
						frameSprite.spriteName = "icon-item-normal";
						UISprite rareSprite = iconButton.listCharaRere.GetComponent<UISprite>();
						rareSprite.spriteName = "None";
						UISprite elementSprite = iconButton.listCharaElement.GetComponent<UISprite>();
						elementSprite.spriteName = "None";
					}
					iconCount++;
				}
			}
			// Both stat columns are worked out at the level cap plus the unit's LvExt, so the
			// player compares the two forms at full level.
			int currentLevelMax = unitData.GetLevelMax() + this.unitListParam.primaryUnit.LvExt;
			int nextLevelMax = nextUnitData.GetLevelMax() + this.unitListParam.primaryUnit.LvExt;

			if (this.currentHP != null)
			{
				this.currentHP.text = Util.CalcUnitHp(unitData, currentLevelMax, 0).ToString();
			}

			if (this.currentATK != null)
			{
				this.currentATK.text = Util.CalcUnitAttack(unitData, currentLevelMax, 0).ToString();
			}

			if (this.currentHEAL != null)
			{
				this.currentHEAL.text = Util.CalcUnitHeal(unitData, currentLevelMax, 0).ToString();
			}

			if (this.currentSPD != null)
			{
				this.currentSPD.text = Util.CalcUnitSpeed(unitData, currentLevelMax, 0).ToString();
			}

			if (this.currentName != null)
			{
				this.currentName.text = unitData.UnitName;
			}

			if (this.currentLv != null)
			{
				this.currentLv.text = this.unitListParam.primaryUnit.UnitLv.ToString();
			}

			if (this.currentLvMax != null)
			{
				this.currentLvMax.text = (unitData.GetLevelMax() + this.unitListParam.primaryUnit.LvExt).ToString();
			}

			if (this.currentRare != null)
			{
				this.currentRare.spriteName = "rea" + unitData.Rarity.ToString();
			}

			if (this.currentLimitBreak != null)
			{
				int calcCharaLimitBreakMax = Util.GetCalcCharaLimitBreakMax(unitData);
				Data.UnitData primaryUnit = this.unitListParam.primaryUnit;
				this.currentLimitBreak.text = string.Format("{0}/{1}", primaryUnit.LvExt.ToString(), calcCharaLimitBreakMax.ToString());
			}

			if (this.currentWeaponEvo != null)
			{
				Chara.CalcCharaEvo calcCharaEvoMax = Util.GetCalcCharaEvoMax(unitData);
				this.currentWeaponEvo.text = string.Format("{0}/{1}", calcCharaEvoMax.count.ToString(), calcCharaEvoMax.max.ToString());
			}

			if (this.nextHP != null)
			{
				this.nextHP.text = Util.CalcUnitHp(nextUnitData, nextLevelMax, 0).ToString();
			}

			if (this.nextATK != null)
			{
				this.nextATK.text = Util.CalcUnitAttack(nextUnitData, nextLevelMax, 0).ToString();
			}

			if (this.nextHEAL != null)
			{
				this.nextHEAL.text = Util.CalcUnitHeal(nextUnitData, nextLevelMax, 0).ToString();
			}

			if (this.nextSPD != null)
			{
				this.nextSPD.text = Util.CalcUnitSpeed(nextUnitData, nextLevelMax, 0).ToString();
			}

			if (this.nextName != null)
			{
				this.nextName.text = nextUnitData.UnitName;
			}

			if (this.nextLv != null)
			{
				// The next form's level label shows its level cap, the same value as nextLvMax
				// below.
				this.nextLv.text = nextLevelMax.ToString();
			}

			if (this.nextLvMax != null)
			{
				this.nextLvMax.text = (nextUnitData.GetLevelMax() + this.unitListParam.primaryUnit.LvExt).ToString();
			}

			if (this.nextRare != null)
			{
				this.nextRare.spriteName = "rea" + nextUnitData.Rarity.ToString();
			}

			if (this.nextLimitBreak != null)
			{
				int nextLimitBreakMax = Util.GetCalcCharaLimitBreakMax(nextUnitData);
				Data.UnitData evolvingUnit = this.unitListParam.primaryUnit;
				this.nextLimitBreak.text = string.Format("{0}/{1}", evolvingUnit.LvExt.ToString(), nextLimitBreakMax.ToString());
			}

			if (this.nextWeaponEvo != null)
			{
				Chara.CalcCharaEvo nextEvoMax = Util.GetCalcCharaEvoMax(nextUnitData);
				this.nextWeaponEvo.text = string.Format("{0}/{1}", nextEvoMax.count.ToString(), nextEvoMax.max.ToString());
			}

			// A low level is only recorded for the Execute message. It does not clear canEvolve,
			// so the button look depends on canEvolve and CanEvolution().
			if (!this.unitListParam.primaryUnit.IsExceededMaxLevel())
			{
				this.evoRequirements |= EvolutionMenuController.EvoRequirements.UnitLv;
			}

			UIButton executeUIButton = this.executeButton.GetComponent<UIButton>();

			if (executeUIButton)
			{
				if (canEvolve && this.unitListParam.primaryUnit.CanEvolution())
				{
					executeUIButton.normalSprite = "button-single-danger#normal";
				}
				else
				{
					executeUIButton.normalSprite = "button-single#disabled";
				}
			}

			// Debug
			if (iconCount >= 6)
			{
				Common.Debug.LogError("Material is six or more over");
			}
			// Fill UnitList Blank
			int blankCount = columnCount - iconCount % columnCount;

			if (blankCount == columnCount)
			{
				blankCount = 0;
			}

			for (int i = 0; i < blankCount; i++)
			{
				NGUITools.AddChild(this.materialsGrid.gameObject, this.emptyIcon);
			}
			this.materialsGrid.repositionNow = true;
		}

		public void OnTapMaterials()
		{
		}

		/// <summary>
		/// If any requirement bit is set, shows one dialog listing a localized line per unmet
		/// requirement, in the order level, gold, materials, sacrifices. Otherwise it asks for
		/// confirmation and sends the request only on Yes.
		/// </summary>
		public void Execute()
		{
			if (this.evoRequirements != 0)
			{
				string message = string.Empty;

				if ((this.evoRequirements & EvolutionMenuController.EvoRequirements.UnitLv) != 0)
				{
					message += (Common.LocalizeManager.GetLocalizeString("SysMsg_EvolutionMenu_LvShort") + "\n\n");
				}

				if ((this.evoRequirements & EvolutionMenuController.EvoRequirements.Gold) != 0)
				{
					message += (Common.LocalizeManager.GetLocalizeString("SysMsg_EvolutionMenu_GoldShort") + "\n\n");
				}

				if ((this.evoRequirements & EvolutionMenuController.EvoRequirements.Materials) != 0)
				{
					message += (Common.LocalizeManager.GetLocalizeString("SysMsg_EvolutionMenu_MatShort") + "\n\n");
				}

				if ((this.evoRequirements & EvolutionMenuController.EvoRequirements.Sacrifices) != 0)
				{
					message += (Common.LocalizeManager.GetLocalizeString("SysMsg_EvolutionMenu_CharaShort") + "\n\n");
				}
				this.menuController.ShowOKDialog("Information", message, "OK", null);
			}
			else
			{
				this.menuController.ShowYesNoDialog("Confirm", Common.LocalizeManager.GetLocalizeString("SysMsg_EvolutionMenu_Comf"), Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), Common.LocalizeManager.GetLocalizeString("SysMsg_Common_No"), delegate(YesNoDialogController obj)
				{
					if (obj.Result == YesNoDialogController.ResultType.Yes)
					{
						this.EvoRequest();
					}
				});
			}
		}

		/// <summary>
		/// Sends the evolution request for the primary unit with one InstanceID per required slot.
		/// If there are no slots, the array holds a single empty string. The result handlers are
		/// subscribed before the request is sent.
		/// </summary>
		protected void EvoRequest()
		{
			// Both delegates are declared first so that each handler can unsubscribe both of them.
			// This keeps the shared singleton from firing stale handlers on a later request.
			NetworkController<UnitEvolution>.OnResultDelegate onRequestSuccess = null;
			NetworkController<UnitEvolution>.OnErrorDelegate onRequestFailed = null;

			onRequestSuccess = delegate(NetworkController<UnitEvolution> sender)
			{
				AutoloadSingleton<UnitEvolution>.Instance.OnResultEvent -= onRequestSuccess;
				AutoloadSingleton<UnitEvolution>.Instance.OnErrorEvent -= onRequestFailed;
				// The response is deserialized into a fresh login data object, which replaces the
				// menu's copy. The result panel then shows targetUnitData, the next form built in
				// RebuildUI.
				UserLoginData userLoginData = new UserLoginData(null, null);

				AwsJsonSerializer.Serialize(sender.result, userLoginData);
				this.menuController.UpdateLoginData(userLoginData);
				Common.Debug.Log("EVO:" + sender.result);
				EvoResultParam param = new EvoResultParam();
				List<UnitData> resultUnits = new List<UnitData>();
				resultUnits.Add(this.targetUnitData);
				param.unitData = resultUnits.ToArray();
				this.menuController.PushPanel(MenuController.UIPanelType.EvoResult, param, false);
			};

			onRequestFailed = delegate(NetworkController<UnitEvolution> sender)
			{
				AutoloadSingleton<UnitEvolution>.Instance.OnResultEvent -= onRequestSuccess;
				AutoloadSingleton<UnitEvolution>.Instance.OnErrorEvent -= onRequestFailed;
				// On failure only the UI guard is dropped, and the player stays on this screen.
				menuController.ShowUIGuard(false);
			};

			string[] sacrificeIds = new string[]
			{
				string.Empty
			};

			if (this.requiredUnits != null)
			{
				sacrificeIds = new string[this.requiredUnits.Length];

				for (int i = 0; i < this.requiredUnits.Length; i++)
				{
					sacrificeIds[i] = this.requiredUnits[i].InstanceID;
				}
			}
			menuController.ShowUIGuard(true);
			AutoloadSingleton<UnitEvolution>.Instance.OnResultEvent += onRequestSuccess;
			AutoloadSingleton<UnitEvolution>.Instance.OnErrorEvent += onRequestFailed;
			UnitEvolution.Request(menuController.LoginData.UserData, unitListParam.primaryUnit.InstanceID, sacrificeIds);
		}

		/// <summary>
		/// Clears SacrificeFlag before popping so the panel returned to no longer sees a sacrifice
		/// selection in progress.
		/// </summary>
		public override void PopMenu()
		{
			this.PlayBack();
			this.unitListParam.SacrificeFlag = false;
			this.menuController.PopPanel(this.unitListParam);
		}

		public void PressOK()
		{
		}

		public void PressCancel()
		{
		}

		public void PushUnitDetail(UnitData inData)
		{
			this.ShowUnitDetail(inData);
		}

		/// <summary>
		/// Formats a positive integer with commas every three digits. It reverses the digits, adds
		/// a comma after each third digit except the last, and reverses back. Example: 1234567
		/// gives 1,234,567, and 100 has no comma. Zero or a negative value gives "0".
		/// </summary>
		private string GetCommaNum(int Val)
		{
			if (Val <= 0)
			{
				return "0";
			}
			string s = Val.ToString();
			char[] number = s.ToCharArray();
			List<char> strList = new List<char>();

			foreach (char v in number)
			{
				strList.Add(v);
			}
			strList.Reverse();

			List<char> ret = new List<char>();
			int i = 0;
			for (int j = 0; j < strList.Count; j++)
			{
				ret.Add(strList[j]);
				if (i % 3 == 2 && j != strList.Count - 1 && j % 3 != 1)
				{
					ret.Add(',');
				}
				i++;
			}
			ret.Reverse();
			return new string(ret.ToArray());
		}

		/// <summary>
		/// Each requirement is its own bit, so several can be unmet at once. For example, Gold and
		/// Materials give 6.
		/// </summary>
		[Flags]
		protected enum EvoRequirements
		{
			UnitLv = 1,

			Gold = 2,

			Materials = 4,

			Sacrifices = 8
		}
	}
}
