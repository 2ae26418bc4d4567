/*
 * Runs a formation editor that places up to twelve party units on a 4-column by 3-row grid in the
 * 3D scene, next to a paged, sortable list of unit icons. Init picks the formation page and sets
 * two rebuild flags. OnGUI then rebuilds the grid's scene objects from the current FormationData
 * ID string and refreshes the icon list. Update polls a pending FormationUpdate request, or else
 * runs touch handling for the current edit mode and refreshes the leader/friend panels and cost.
 * Edits never move scene objects for good: they rewrite the "(id,id,...)" string and set
 * rebuildFormation, so the next OnGUI respawns every unit from that string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Menu {

	public class FormationController : SubMenuController {
		/// <summary>
		/// The int value indexes formationSuffix, so the order here must match "N", "P".
		/// </summary>
		public enum FormationType {
			Normal,
			Pvp,
		}
		/// <summary>
		/// Selects which touch handler Update runs each frame: moving units on the grid, or
		/// choosing the leader.
		/// </summary>
		private enum EditModeType {
			Formation,
			LeaderUnit,
		}
		/// <summary>
		/// Pairs a unit's data with its spawned scene object, controller and grid cell. gridIndex
		/// -1 means the unit is not on the grid, as with one just dragged out of the icon list.
		/// </summary>
		protected class UnitSet {
			public Data.UnitData unitData;
			public GameObject instance;
			public Chara.UnitController unitController;
			public int gridIndex;

			public UnitSet() {
				this.unitData = null;
				this.instance = null;
				this.unitController = null;
				this.gridIndex = -1;
			}
		}

		/// <summary>
		/// Icons per list page; page p shows sorted items p*15 up to but not including p*15+15.
		/// </summary>
		protected const int pageIconCount = 15;
		/// <summary>
		/// Formation pages per type; also the size of pageDotSprite and the modulus for next/prev
		/// wrapping, so index 4 goes next to 0.
		/// </summary>
		protected const int FormationPageCount = 5;
		/// <summary>
		/// PlayerPrefs keys holding instance IDs for the two temp icons; SetupExternalUnits reads
		/// them with default "-1".
		/// </summary>
		protected const string TempUnit1PPKeyName = "Formation_TempUnit1_InstanceID";
		protected const string TempUnit2PPKeyName = "Formation_TempUnit2_InstanceID";

		protected int currentPage;
		protected FormationType formationType;
		/// <summary>
		/// Prefix letter per FormationType; GetCurrentFormationID joins it with a two-digit page
		/// index, e.g. "N03".
		/// </summary>
		protected string[] formationSuffix = new string[] {
			"N",
			"P"
		};
		protected int currentFormationIndex = 0;
		/// <summary>
		/// Cached ID of the page being edited; must be refreshed through GetCurrentFormationID
		/// whenever currentFormationIndex changes.
		/// </summary>
		protected string currentFomationID = "N00";

		protected GameObject formationRoot;

		public UIGrid pageGrid;
		public UIButton prevButton;
		public UISprite prevArrow;
		public UIButton nextButton;
		public UISprite nextArrow;
		public GameObject charaIconCell;
		public GameObject emptyIconCell;
		public ListUnitIconController leaderUnitIcon;
		public ListUnitIconController friendUnitIcon;
		public ListUnitIconController temp1UnitIcon;
		public ListUnitIconController temp2UnitIcon;
		public UISprite nextFormationButton;
		public UISprite prevFormationButton;
		public UISprite[] pageDotSprite = new UISprite[FormationPageCount];
		public UILabel sortTypeLabel;
		public UILabel costValLabel;
		public UILabel teamPowerLabel;
		public UILabel teamPowerValLabel;

		protected Data.UserData UserData { get { return menuController.userDataController.LoginData.UserData; } }
		protected Data.UserParty PartyData { get { return menuController.userDataController.LoginData.UserParty; } }
		protected Data.UserFormation UserFormation { get { return menuController.userDataController.LoginData.UserFormation; } }

		/// <summary>
		/// One slot per grid cell, index = col + row*4, null for an empty cell; BuildFormation
		/// fills it from the current page's UnitInsIDs tokens in the same order.
		/// </summary>
		protected UnitSet[] formedUnits = new UnitSet[12];
		/// <summary>
		/// Last pressed position; the release branch of UpdateFormationEdit reads it to find the
		/// drop cell, then resets it to (-1,-1,-1).
		/// </summary>
		protected Vector3 prevTouchPos;

		/// <summary>
		/// Tuning terms added to the numerator and denominator of GetGridPos's ray distance.
		/// </summary>
		public float gridRayOffsetY = 0.0f;
		public float touchHeightBias = 0.0f;

		protected UnitSet leaderUnit;
		protected UnitSet friendUnit;
		protected UnitSet temp1Unit;
		protected UnitSet temp2Unit;
		/// <summary>
		/// Unit being held: either a formed unit or a new UnitSet from OnDragIconBegin with
		/// gridIndex -1.
		/// </summary>
		protected UnitSet draggedUnit;
		/// <summary>
		/// Formed unit under the dragged one, shown as a preview at the dragged unit's old cell
		/// until release or ClearSwapTarget.
		/// </summary>
		protected UnitSet swapTarget;
		/// <summary>
		/// Deferred work flags; OnGUI consumes them, so several sets in one frame still give one
		/// rebuild.
		/// </summary>
		protected bool rebuildFormation = false;
		public bool RebuildUI { set { this.rebuildUI = value; } }
		public bool RebuildFormation { set { this.rebuildFormation = value; } }
		protected bool rebuildUI = false;

		private EditModeType editMode = EditModeType.Formation;
		/// <summary>
		/// True while a FormationUpdate request is pending; Update then only polls the network, and
		/// OnDragIconBegin refuses new drags.
		/// </summary>
		protected bool isWaitingForNetwork = false;
		protected FormationCameraController.CameraLocation cameraLoc;
		/// <summary>
		/// Last cell a drag hovered over; the tick sound plays only when this changes, and -1
		/// resets it after a drop.
		/// </summary>
		protected int lastIndex = -1;
		/// <summary>
		/// True while the sort dialog is open; Update skips all editing until its callback clears
		/// it.
		/// </summary>
		protected bool shownDialog = false;
		protected SortType curretSortType = SortType.Receive;

		protected int maxCost = 0;
		protected int currentCost = 0;

		// for LeaderUnitEdit
		protected bool isPressedLeader = false;
		/// <summary>
		/// Leader-edit state: startLeaderUnit is the leader at press start, restored when the
		/// pointer leaves a valid unit; prevLeaderUnit stops recoloring on frames where the choice
		/// is unchanged.
		/// </summary>
		protected UnitSet startLeaderUnit = null;
		protected UnitSet prevLeaderUnit = null;
		/// <summary>
		/// UpdateLeaderUnitEdit returns without reading input on the first frame after leader mode
		/// is entered; ToggleLeaderMode sets it again on exit.
		/// </summary>
		private bool skipFirstFrame = true;

		/// <summary>
		/// Sets up from a FormationMenuParam. Normal shows the friend icon and hides team power,
		/// Pvp does the reverse. The page index comes from the stored formation ID after its
		/// one-letter prefix, e.g. "N02" gives 2. Camera view and sort type are restored from
		/// PlayerPrefs.
		/// </summary>
		public override void Init(SubMenuParam param) {
			FormationMenuParam p = (FormationMenuParam)param;
			formationRoot = p.formationRoot;
			currentPage = 0;

			formationType = p.formationType;
			if (formationType == FormationType.Normal) {
				this.friendUnitIcon.gameObject.SetActive(true);
				this.teamPowerLabel.gameObject.SetActive(false);
				this.teamPowerValLabel.gameObject.SetActive(false);
				// int.Parse throws if the text after the prefix is not a number.
				currentFormationIndex = int.Parse(UserData.CurrentFormation.Substring(1));
			} else {
				this.friendUnitIcon.gameObject.SetActive(false);
				this.teamPowerLabel.gameObject.SetActive(true);
				this.teamPowerValLabel.gameObject.SetActive(true);
				currentFormationIndex = int.Parse(p.vsData.CurrentFormation.Substring(1));
			}

			currentFomationID = GetCurrentFormationID();

			// Enum.Parse throws if the stored string is not a CameraLocation name; the default is
			// "Front".
			cameraLoc = (FormationCameraController.CameraLocation)Enum.Parse(typeof(FormationCameraController.CameraLocation), PlayerPrefs.GetString("FormationType", "Front"));

			string sortType = PlayerPrefs.GetString("FormationEdit_SortType", SortType.Receive.ToString());
			curretSortType = (SortType)Enum.Parse(typeof(SortType), sortType);
			sortTypeLabel.text = SortDialogController.GetSortTypeName(curretSortType);

			// The rebuild flags are set only when user data exists, so nothing is built without
			// it.
			if (UserData != null) {
				this.rebuildFormation = true;
				this.rebuildUI = true;
			}

			maxCost = menuController.UserData.UnitCost;
			menuController.ShowGlobalWallpaper(true, "UI/wall/kabem01");
			menuController.ShowRoot(MenuController.RootType.Formation);
		}
		
		/// <summary>
		/// For example Pvp with index 3 gives "P03"; D2 pads to two digits.
		/// </summary>
		protected string GetCurrentFormationID() {
			return string.Format("{0}{1:D2}", formationSuffix[(int)this.formationType], this.currentFormationIndex);
		}

		/// <summary>
		/// Performs the deferred rebuilds. Formation comes first because BuildCharaList disables
		/// icons for units found in formedUnits. Page dots are dimmed to half alpha, then the
		/// current one is set opaque.
		/// </summary>
		private void OnGUI() {
			if (menuController == null) {
				return;
			}

			if (rebuildFormation) {
				for (int i = 0; i < FormationPageCount; ++i) {
					this.pageDotSprite[i].color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
				}
				this.pageDotSprite[currentFormationIndex].color = Color.white;
				this.BuildFormation(this.currentFomationID);
				this.rebuildFormation = false;
			}

			if (rebuildUI) {
				this.BuildCharaList(currentPage);
				this.rebuildUI = false;
			}
		}

		/// <summary>
		/// Bound by name through EventDelegate in BuildCharaList, with the clicked icon as its
		/// argument. Clears draggedUnit so no drag stays pending while the detail panel is open.
		/// </summary>
		public void OpenDetailMenu(UnityEngine.Object obj) {
			this.draggedUnit = null;
			DragDropIcon icon = (DragDropIcon)obj;
			Data.UnitData data = GetUnitData(icon.InstanceID);

			this.menuController.PushUnitDetail(data);
		}

		/// <summary>
		/// Destroys the grid's current cells and any DragDropIcon objects under the grid's parent.
		/// It then sorts a copy of all party items and spawns cells for this page's slice. For
		/// example 32 items on page 2 gives start 30, end 32, two unit cells and 13 empty cells. A
		/// page past the last item spawns nothing, but the nav buttons are still updated.
		/// </summary>
		public void BuildCharaList(int page) {
			// removed char icons
			foreach (Transform t in pageGrid.GetChildList()) {
				Destroy(t.gameObject);
			}
			for (int i = 0; i < pageGrid.transform.parent.childCount; ++i) {
				GameObject icon = pageGrid.transform.parent.GetChild(i).gameObject;
				DragDropIcon dragdrop = icon.GetComponent<DragDropIcon>();

				if (dragdrop != null) {
					Destroy(dragdrop.gameObject);
				}
			}

			int iconCount = 0;

			// spawn unit icons
			if (this.PartyData.Items.Count > page * pageIconCount) {
				int start = page * pageIconCount;
				// Clamps the last page. With 20 items on page 1, end is 20, not 30.
				int end = (this.PartyData.Items.Count <= (page + 1) * pageIconCount ? this.PartyData.Items.Count : start + pageIconCount);

				iconCount = end - start;

				var list = this.PartyData.items.ToArray();
				// One comparator per SortType; the same key picks the stat shown on each icon
				// label below.
				System.Collections.IComparer comparator = null;
				switch(curretSortType) {
					case SortType.ID:		{ comparator = new Data.UnitData.IDComparer(); break; }
					case SortType.Rarity:	{ comparator = new Data.UnitData.RarityComparer(); break; }
					case SortType.Favorite:	{ comparator = new Data.UnitData.FavoriteComparer(); break; }
					case SortType.HP:		{ comparator = new Data.UnitData.HPComparer(); break; }
					case SortType.Attack:	{ comparator = new Data.UnitData.AttackComparer(); break; }
					case SortType.Speed:	{ comparator = new Data.UnitData.SpeedComparer(); break; }
					case SortType.Heal:		{ comparator = new Data.UnitData.HealComparer(); break; }
					case SortType.Level:	{ comparator = new Data.UnitData.LevelComparer(); break; }
					case SortType.Receive:	{ comparator = new Data.UnitData.ReceiveComparer(); break; }
					case SortType.Element:	{ comparator = new Data.UnitData.ElementCpmparer(); break; }
					case SortType.Type:		{ comparator = new Data.UnitData.TypesCpmparer(); break; }
					case SortType.Cost:		{ comparator = new Data.UnitData.CostCpmparer(); break; }
				}
				if (comparator != null) {
					Array.Sort(list, comparator);
				}

				Array.Sort(list, comparator);

				// Indexes the sorted copy, so the slice follows the chosen sort order, not party
				// order.
				for (int i = start; i < end; ++i) {
					Data.UnitData data = list[i];

					GameObject go = NGUITools.AddChild(pageGrid.gameObject, charaIconCell);
					DragDropIcon dragdrop = go.GetComponent<DragDropIcon>();
					dragdrop.formationController = this;
					dragdrop.InstanceID = data.InstanceID;

					UIButton btn = go.GetComponent<UIButton>();
					// The delegate resolves OpenDetailMenu by name; parameter 0 is bound to this
					// icon so the handler can look up its unit.
					var onPress = new EventDelegate(this, "OpenDetailMenu");
					onPress.parameters[0].obj = dragdrop;
					btn.onClick.Add(onPress);
					
					var unitTable = Table.TableManager.GetUnitData(data.UnitID);
					
					// Load iconTexture
					string iconPath = Chara.Util.GetIconPath(unitTable.GetGraphicPath());
					UITexture _Icon;
					_Icon = go.GetComponentInChildren<UITexture>();
					if (_Icon != null) {
						Texture _texture = Chara.UnitIconCache.GetIcon(iconPath);
						_Icon.mainTexture = _texture;
					}
					
					UILabel _Label;
					_Label = go.GetComponentInChildren<UILabel>();
					// The label shows the value matching the sort key: computed stats for HP,
					// Attack, Heal and Speed, table cost, library number for ID, and level for
					// every other type.
					if (_Label != null) {
						if (curretSortType == SortType.HP) {
							_Label.text = Chara.Util.CalcUnitHp(unitTable, data.UnitLv, data.HPExt).ToString();
						} else if (curretSortType == SortType.Attack) {
							_Label.text = Chara.Util.CalcUnitAttack(unitTable, data.UnitLv, data.AtkExt).ToString();
						} else if (curretSortType == SortType.Heal) {
							_Label.text = Chara.Util.CalcUnitHeal(unitTable, data.UnitLv, data.HealExt).ToString();
						} else if (curretSortType == SortType.Speed) {
							_Label.text = Chara.Util.CalcUnitSpeed(unitTable, data.UnitLv, data.SpdExt).ToString();
						} else if (curretSortType == SortType.Cost) {
							_Label.text = unitTable.UnitCost.ToString();
						} else if (curretSortType == SortType.ID) {
							_Label.text = "No." + unitTable.LibraryID;
						} else {
							_Label.text = "Lv." + data.UnitLv;
						}
					}
					
					UISprite frameIcon = dragdrop.frameIcon.GetComponent<UISprite>();
					if (frameIcon != null) {
						frameIcon.spriteName = "icon-character-" + Chara.Util.GetLegendaryTag(unitTable.Tags) + "-" + Chara.Util.GetFrameName(unitTable.Rarity);
					}

					UISprite rareIcon = dragdrop.rareIcon.GetComponent<UISprite>();
					if (rareIcon != null) {
						rareIcon.spriteName = "icon-rarity-" + Chara.Util.GetRarity(unitTable.Rarity);
					}

					UISprite elementIcon = dragdrop.elementIcon.GetComponent<UISprite>();
					if (elementIcon != null) {
						elementIcon.spriteName = "icon-element-" + Chara.Util.GetElementName(unitTable.Element) + "-" + Chara.Util.GetFrameName(unitTable.Rarity);
					}

					// Icons of units already in formedUnits are shown disabled.
					for (int j = 0; j < formedUnits.Length; ++j) {
						if (formedUnits[j] != null && data.InstanceID == formedUnits[j].unitData.InstanceID) {
							go.GetComponent<DragDropIcon>().SetIconEnabled(false);
						}
					}
				}

				// Pads the page to 15 cells so the grid keeps its layout on a short last page.
				for (int i = iconCount; i < pageIconCount; ++i) {
					NGUITools.AddChild(pageGrid.gameObject, emptyIconCell);
				}

				pageGrid.repositionNow = true;
			}

			// Next is enabled only if items remain after this page. With 30 items on page 1, 30 >
			// 30 is false.
			prevButton.isEnabled = (page > 0);
			nextButton.isEnabled = (this.PartyData.Items.Count > (page + 1) * pageIconCount);
			prevArrow.gameObject.SetActive(prevButton.isEnabled);
			nextArrow.gameObject.SetActive(nextButton.isEnabled);
		}

		/// <summary>
		/// Only the deferred rebuild happens here. The page range is held by the enabled state
		/// BuildCharaList gives the prev/next buttons.
		/// </summary>
		public void ShowPrevPage() {
			currentPage--;
			this.rebuildUI = true;
		}

		public void ShowNextPage() {
			currentPage++;
			this.rebuildUI = true;
		}

		public void OnPressRotate() {
			this.RotateFormation();
		}

		/// <summary>
		/// Moves every row to (row+2)%3, so row 0 goes to row 2, row 1 to row 0 and row 2 to row 1,
		/// keeping columns. Cell 5 (col 1, row 1) becomes cell 1. Both formedUnits and the ID
		/// string are permuted together, and scene objects tween to their new cells over 0.1s, with
		/// no rebuild.
		/// </summary>
		protected void RotateFormation() {
			Data.FormationData form = GetFormationData(this.currentFomationID);
			// Splitting on comma and both parentheses with empty entries removed leaves just the
			// ID tokens; at least 12 are read.
			string[] ids = form.UnitInsIDs.Split(",()".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			string[] newIds = new string[12];
			UnitSet[] newFormed = new UnitSet[12];

			for (int row = 0; row < 3; ++row) {
				for (int col = 0; col < 4; ++col) {
					int idx = col + row * 4;
					int newIdx = col + ((row+2) % 3) * 4;

					newFormed[newIdx] = formedUnits[idx];
					newIds[newIdx] = ids[idx];

					if (formedUnits[idx] != null) {
						formedUnits[idx].gridIndex = newIdx;
						if (formedUnits[idx].instance != null) {
							iTween.MoveTo(formedUnits[idx].instance, GetUnitPosition(newIdx), 0.1f);
						}
					}
				}
			}

			// Writes back as "(a,b,...,)" with a trailing comma; the split above drops the
			// resulting empty token.
			string unitIds = "(";
			foreach (string insID in newIds) {
				unitIds += insID + ",";
			}

			form.SetUnitInstanceIds(unitIds + ")");
			formedUnits = newFormed;
		}

		/// <summary>
		/// "" or "0" marks an empty cell and gives null. The friend ID gives the friend's leader
		/// unit if there is one, otherwise a new placeholder from AsFriendUnit. Any other ID is
		/// looked up in the party, and an unknown one gives null, so that cell stays empty.
		/// </summary>
		protected Data.UnitData GetUnitData(string insId) {
			if (insId == string.Empty || insId == "0") {
				return null;
			}

			if (insId == Data.UnitData.FriendInstanceID) {
				if (this.menuController.LoginData.UserData.HasFriend()) {
					Data.UnitData data = this.menuController.LoginData.UserData.FriendData.LeaderUnit;
					if (data != null) {
						return data;
					}
				}
				Data.UnitData friendData = new Data.UnitData();
				friendData.AsFriendUnit();
				return friendData;
			}

			foreach (Data.UnitData d in this.PartyData.Items) {
				if (d.InstanceID == insId) {
					return d;
				}
			}

			return null;
		}

		/// <summary>
		/// Linear search by PageID; returns null if no page matches.
		/// </summary>
		public Data.FormationData GetFormationData(string formationID) {
			foreach (Data.FormationData form in this.UserFormation.Items) {
				if (form.PageID == formationID) {
					return form;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Destroys every spawned unit and empties all twelve slots. It then spawns a fresh prefab
		/// for each of the first 12 tokens that resolves to a unit, at that cell's position, scale
		/// and facing for the current camera view, looping the "Idle" animation. Leader, friend and
		/// temp icons are then resolved, and the grid panels and cost are refreshed.
		/// </summary>
		public void BuildFormation(string formationID) {
			Data.FormationData form = GetFormationData(formationID);
			Common.Debug.Log(form.UnitInsIDs);

			if (form != null) {
				// Remove existed formed units
				for (int i = 0; i < formedUnits.Length; ++i) {
					if (formedUnits[i] != null) {
						Destroy(formedUnits[i].instance);
						formedUnits[i].unitData = null;
						formedUnits[i].instance = null;
					}
					formedUnits[i] = null;
				}

				string[] ids = form.UnitInsIDs.Split(",()".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < 12; ++i) {
					Data.UnitData d = GetUnitData(ids[i]);

					if (d != null) {
						var unitTable = Table.TableManager.GetUnitData(d.UnitID);

						// Load unit prefab
						GameObject unitObj = this.GetUnitObj(unitTable.GetGraphicPath());
						GameObject prefab = GameObject.Instantiate(unitObj) as GameObject;
						var unitController = prefab.GetComponentInChildren<Chara.UnitController>();
						unitController.SetForward(GetForward(i));
						unitController.SetAnimationLoop(true);
						unitController.SetAnimation("Idle", null);
					
						prefab.transform.parent = this.formationRoot.transform;
						prefab.transform.position = GetUnitPosition(i);
						prefab.transform.localScale = GetScale();
						
						// Assign the data as formed unit
						formedUnits[i] = new UnitSet();
						formedUnits[i].unitData = d;
						formedUnits[i].instance = prefab;
						formedUnits[i].gridIndex = i;
						formedUnits[i].unitController = unitController;
					}
				}
			}

			SetupExternalUnits(formationID);
			this.UpdateGridPanel();
		}

		/// <summary>
		/// Finds the leader by form.LeaderID and the friend by the friend instance ID among the
		/// placed units. With no placed leader, the first filled slot becomes leader and is written
		/// back to form.LeaderID; with an empty grid LeaderID becomes "-1". An unplaced friend gets
		/// a UnitSet with data but no scene instance.
		/// </summary>
		protected void SetupExternalUnits(string formationID) {
			this.leaderUnit = this.friendUnit = null;
			this.temp1Unit = this.temp2Unit = null;
			Data.FormationData form = GetFormationData(formationID);

			// leader/friend
			for (int i = 0; i < formedUnits.Length; ++i) {
				if (formedUnits[i] != null) {
					if (formedUnits[i].unitData.InstanceID == form.LeaderID) {
						this.leaderUnit = formedUnits[i];
					}
					if (formedUnits[i].unitData.InstanceID == Data.UnitData.FriendInstanceID) {
						this.friendUnit = formedUnits[i];
					}
				}
			}
			
			// if there's no leader unit, assign leader from formation
			if (this.leaderUnit == null) {
				bool found = false;
				for (int i = 0; i < formedUnits.Length; ++i) {
					if (formedUnits[i] != null) {
						this.leaderUnit = formedUnits[i];
						form.LeaderID = this.leaderUnit.unitData.InstanceID;
						found = true;
						break;
					}
				}

				if (!found) {
					this.leaderUnit = null;
					form.LeaderID = "-1";
				}
			}

			if (this.friendUnit == null) {
				if (this.menuController.UserData.HasFriend() && this.menuController.UserData.FriendData.LeaderUnit != null) {
					Data.UnitData data = this.menuController.UserData.FriendData.LeaderUnit;
					this.friendUnit = new UnitSet();
					this.friendUnit.unitData = data;
					// The friend's leader data gets the friend instance ID so that drags and
					// lookups recognise it as the friend.
					this.friendUnit.unitData.InstanceID = Data.UnitData.FriendInstanceID;
				} else {
					this.friendUnit = new UnitSet();
					this.friendUnit.unitData = new Data.UnitData(true);
				}
			}

			if (this.friendUnitIcon.gameObject.activeSelf) {
				this.friendUnitIcon.UnitData = this.friendUnit.unitData;
				DragDropIcon dragdrop = this.friendUnitIcon.GetComponentInChildren<DragDropIcon>();
				dragdrop.formationController = this;
				dragdrop.InstanceID = this.friendUnit.unitData.InstanceID;
			}

			// tmp1/tmp2
			string temp1InstanceID = PlayerPrefs.GetString(TempUnit1PPKeyName, "-1");
			string temp2InstanceID = PlayerPrefs.GetString(TempUnit2PPKeyName, "-1");

			Data.UserParty uParty = this.menuController.UserParty;
			foreach (Data.UnitData d in uParty.Items) {
				if (d.InstanceID == temp1InstanceID) {
					temp1UnitIcon.UnitData = d;
				}
				if (d.InstanceID == temp2InstanceID) {
					temp2UnitIcon.UnitData = d;
				}
			}
			
			this.SetLeaderIcon();
			this.SetFriendIcon();
		}

		/// <summary>
		/// Shows the leader's data with a white "Leader" caption, or clears the icon when there is
		/// no leader.
		/// </summary>
		protected void SetLeaderIcon() {
			if (this.leaderUnit == null) {
				this.leaderUnitIcon.UnitData = null;
			} else {
				this.leaderUnitIcon.UnitData = this.leaderUnit.unitData;
				this.leaderUnitIcon.unitLabel.text = "Leader";
				this.leaderUnitIcon.unitLabel.color = Color.white;
			}
		}

		/// <summary>
		/// Does nothing when the friend icon is hidden, as in Pvp. The friend icon's button is
		/// disabled while the friend unit sits on the grid, and enabled otherwise.
		/// </summary>
		protected void SetFriendIcon() {
			if (!this.friendUnitIcon.gameObject.activeSelf) {
				return;
			}

			if (this.friendUnit == null) {
				this.friendUnitIcon = null;
			} else {
				this.friendUnitIcon.UnitData = this.friendUnit.unitData;
				this.friendUnitIcon.unitLabel.text = "Friend";
				this.friendUnitIcon.unitLabel.color = Color.white;
			}

			UIButton btn = this.friendUnitIcon.GetComponentInChildren<UIButton>();

			btn.isEnabled = true;
			for (int i = 0; i < formedUnits.Length; ++i) {
				if (formedUnits[i] != null) {
					if (formedUnits[i].unitData.InstanceID == Data.UnitData.FriendInstanceID) {
						btn.isEnabled = false;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns while a rebuild is pending, since OnGUI's BuildFormation calls it again
		/// afterwards. Otherwise it moves the leader and friend marker panels under their units and
		/// sums table cost over non-friend units. In Normal an over-limit sum is shown in NGUI red
		/// markup, e.g. 38 against 35 gives "[FF0000]38[-]/35".
		/// </summary>
		protected void UpdateGridPanel() {
			if (this.rebuildFormation) {
				return;
			}

			FormationRoot formRoot = formationRoot.GetComponent<FormationRoot>();
			formRoot.LeaderPanel.gameObject.SetActive(false);
			formRoot.FriendPanel.gameObject.SetActive(false);

			int sumCost = 0;

			for (int i = 0; i < formedUnits.Length; ++i) {
				if (formedUnits[i] != null) {
					if (formedUnits[i] == this.leaderUnit) {
						formRoot.LeaderPanel.gameObject.SetActive(true);
						formRoot.LeaderPanel.transform.position = this.UnitPos2Grid(formedUnits[i].instance.transform.position);
					}
					if (formedUnits[i].unitData.IsFriendUnit()) {
						formRoot.FriendPanel.gameObject.SetActive(true);
						formRoot.FriendPanel.transform.position = this.UnitPos2Grid(formedUnits[i].instance.transform.position);
					} else {
						Table.UnitData data = Table.TableManager.GetUnitData(formedUnits[i].unitData.UnitID);
						sumCost += data.UnitCost;
					}
				}
			}

			// While the leader is dragged off the grid with its object hidden, its panel stays on
			// the leader's original cell.
			if (this.draggedUnit != null && this.draggedUnit == this.leaderUnit) {
				if (!draggedUnit.instance.activeSelf) {
					formRoot.LeaderPanel.transform.position = GetPosition(draggedUnit.gridIndex);
				}
			}

			if (this.leaderUnit == null) {
				formRoot.LeaderPanel.gameObject.SetActive(false);
			}

			// A dragged friend's panel follows the friend object, or hides while that object is
			// off the grid.
			if (this.draggedUnit != null && this.draggedUnit == this.friendUnit) {
				if (!draggedUnit.instance.activeSelf) {
					formRoot.FriendPanel.gameObject.SetActive(false);
				} else {
					formRoot.FriendPanel.gameObject.SetActive(true);
					formRoot.FriendPanel.transform.position = this.UnitPos2Grid(draggedUnit.instance.transform.position);
				}
			}

			if (this.friendUnit == null) {
				formRoot.FriendPanel.gameObject.SetActive(false);
			}

			if (this.formationType == FormationType.Normal) {
				if (sumCost > menuController.UserData.UnitCost) {
					this.costValLabel.text = string.Format("[FF0000]{0}[-]/{1}", sumCost, menuController.UserData.UnitCost);
				} else {
					this.costValLabel.text = string.Format("{0}/{1}", sumCost, menuController.UserData.UnitCost);
				}
			} else {
				this.costValLabel.text = sumCost.ToString();
			}
			this.currentCost = sumCost;
			this.UpdateTeamPower();
		}

		/// <summary>
		/// Team power is HP*3 plus (Attack+Heal+Speed)*11, summed over placed units and
		/// integer-divided by 60. One unit with HP 600, Attack 100, Heal 50, Speed 30 gives
		/// 1800+1100+550+330 = 3780, then 63. It is computed in Normal too, where the label is
		/// hidden.
		/// </summary>
		protected void UpdateTeamPower(){
			int power = 0;
			for (int i = 0; i < formedUnits.Length; ++i) {
				if (formedUnits[i] != null) {
					Data.UnitData d = formedUnits[i].unitData;
					Table.UnitData data = Table.TableManager.GetUnitData(d.UnitID);
					power += Chara.Util.CalcUnitHp(data, d.UnitLv, d.HPExt) * 3;
					power += Chara.Util.CalcUnitAttack(data, d.UnitLv, d.AtkExt) * 11;
					power += Chara.Util.CalcUnitHeal(data, d.UnitLv, d.HealExt) * 11;
					power += Chara.Util.CalcUnitSpeed(data, d.UnitLv, d.SpdExt) * 11;
				}
			}
			power /= 60;
			this.teamPowerValLabel.text = power.ToString();
		}

		/// <summary>
		/// Returns the cached prefab template for a graphic path; callers Instantiate it rather
		/// than using it directly.
		/// </summary>
		protected GameObject GetUnitObj(string graphicPath) {
			string path = Chara.Util.GetPrefabPath(graphicPath);
			GameObject unitObj = Chara.UnitCache.GetUnit(path);
			return unitObj;
		}

		/// <summary>
		/// Handles a pending request first. Success hides the UI guard, zeroes "VsDataCheckedTime"
		/// and pops the panel. Failure shows an error, with a Retry button when the request is
		/// retriable. Edits are processed only when nothing is pending and no dialog is open, and
		/// the grid panels are refreshed every such frame.
		/// </summary>
		private void Update() {
			if (this.menuController == null) {
				return;
			}

			// update status
			if (isWaitingForNetwork) {
				if (Network.NetworkController<Network.FormationUpdate>.Status == Network.NetworkStatus.Succeeded) {
					this.menuController.ShowUIGuard(false);
					this.isWaitingForNetwork = false;
					PlayerPrefs.SetInt("VsDataCheckedTime", 0);
					PlayerPrefs.Save();
					this.menuController.PopPanel();
				} else if (Network.NetworkController<Network.FormationUpdate>.Status == Network.NetworkStatus.Faild) {
					this.isWaitingForNetwork = false;
					this.menuController.ShowUIGuard(false);

					if (Network.FormationUpdate.Instance.IsRetriable) {
						OKDialogController dialog = menuController.ShowOKDialog("Error", Network.NetworkController<Network.FormationUpdate>.ErrorMsg, "Retry");
						OKDialogController.OnPressOKDelegate onpress = null;
						// onpress is declared null first so the lambda can unsubscribe itself,
						// making the Retry handler run once per dialog.
						onpress = (OKDialogController sender) => {
							sender.OnPressOKEvent -= onpress;
							Network.NetworkController<Network.FormationUpdate>.Retry();
							this.menuController.ShowUIGuard(true);
							this.isWaitingForNetwork = true;
						};
						dialog.OnPressOKEvent += onpress;
					} else {
						menuController.ShowOKDialog("Error", Network.NetworkController<Network.FormationUpdate>.ErrorMsg, "OK");
					}
				}
				return;
			}

			if (this.shownDialog) {
				return;
			}

			switch (this.editMode) {
			case EditModeType.Formation:	this.UpdateFormationEdit(); break;
			case EditModeType.LeaderUnit:	this.UpdateLeaderUnitEdit(); break;
			}
			
			this.UpdateGridPanel();
		}

		/// <summary>
		/// While pressed with a held unit, the unit is shown on the hovered cell and any unit there
		/// is previewed at its old cell. Off the grid the held unit is hidden and the others
		/// greyed. Without a held unit, a press on a filled cell picks it up. On release the drop
		/// cell comes from prevTouchPos, the ID string is rewritten and a rebuild is requested.
		/// </summary>
		protected void UpdateFormationEdit() {
			if (Util.Input.IsPressed()) {
				Vector3 touchPos = Util.Input.GetInputPos();
				Vector2 gridPos = GetGridPos(touchPos);
				if (draggedUnit != null) {
					// when dragging a unit, update the swap-target and selected-one
					if (gridPos.x != -1) {
						int targetIdx = GetGridId(gridPos);

						// the target changed
						if (this.swapTarget != null && this.swapTarget.gridIndex != targetIdx) {
							ClearSwapTarget();
						}
						
						// target unit exists. update it
						if (formedUnits[targetIdx] != null) {
							// ignore when dragging unit is the target
							if (formedUnits[targetIdx] != draggedUnit) {
								SetSwapTarget(formedUnits[targetIdx], draggedUnit);
							}
						}

						// update dragged one
						draggedUnit.instance.SetActive(true);
						draggedUnit.instance.transform.position = GetUnitPosition(targetIdx);
						draggedUnit.instance.transform.localScale = GetScale();
						draggedUnit.unitController.SetForward(GetForward(targetIdx));

						if (lastIndex != targetIdx) {
							Sound.SoundManager.PlaySE("GS_Tick_High02");
							lastIndex = targetIdx;
						}
					} else {
						// touched out of the panel
						ClearSwapTarget();

						if (draggedUnit.instance.activeSelf) {
							Sound.SoundManager.PlaySE("GS_Disappear01");
						}

						draggedUnit.instance.SetActive(false);
						SetAllUnitsColor(Color.gray);
						draggedUnit.unitController.SetColor(Color.white);
					}
				} else {
					// start dragging
					if (gridPos.x != -1) {
						int idx = GetGridId(gridPos);
						if (formedUnits[idx] != null) {
							draggedUnit = formedUnits[idx];
							SetAllUnitsColor(Color.gray);
							draggedUnit.unitController.SetColor(Color.white);
						}
					}
				}

				this.prevTouchPos = touchPos;
			} else {
				if (draggedUnit != null) {
					Vector2 gridPos = GetGridPos(prevTouchPos);
					if (gridPos.x != -1) {
						int idx = GetGridId(gridPos);
						Common.Debug.Log(swapTarget != null);
						if (swapTarget != null) {
							// swap formation gridIndex and removed one
							SetToFormation(swapTarget.unitData.InstanceID, draggedUnit.gridIndex);
						} else {
							// Without a swap, the dragged ID is cleared to "0" wherever it
							// appears, so moving a unit to an empty cell does not leave it in two
							// cells.
							RemoveFromFormation(draggedUnit.unitData.InstanceID);
						}

						SetToFormation(draggedUnit.unitData.InstanceID, idx);
						this.rebuildFormation = true;
						this.rebuildUI = true;

						// A unit from the list only had a temporary object; the rebuild spawns its
						// real one.
						if (draggedUnit.gridIndex == -1) {
							Destroy(draggedUnit.instance);
							menuController.PlacedUnitFromList();
						}

						Sound.SoundManager.PlaySE("GS_Select_Positive");
						this.lastIndex = -1;
					} else {
						// Dropped off the grid: a placed unit is removed from the formation, while
						// a list unit's temporary object is simply destroyed.
						if (draggedUnit.gridIndex != -1) {
							// remove from formation and set it to the list
							RemoveFromFormation(draggedUnit.unitData.InstanceID);
							this.rebuildFormation = true;
							this.rebuildUI = true;
						} else {
							Destroy(draggedUnit.instance);
						}
					}

					// After dragging the friend, the friend icon's button state and the list are
					// refreshed.
					if (draggedUnit.unitData.InstanceID == Data.UnitData.FriendInstanceID) {
						this.SetFriendIcon();
						this.rebuildUI = true;
					}
				}
				
				// Every non-pressed frame ends here, clearing the drag and restoring normal
				// colors.
				draggedUnit = null;
				swapTarget = null;
				prevTouchPos = new Vector3(-1, -1, -1);
				SetAllUnitsColor(Color.white);
			}
		}

		/// <summary>
		/// While pressed, the leader follows whichever non-friend unit is under the touch. Over an
		/// empty cell, the friend or outside the grid, it falls back to the leader at press start.
		/// The chosen unit is highlighted and the leader icon updated. On release LeaderID is
		/// committed, the mode returns to Formation and a rebuild is requested.
		/// </summary>
		protected void UpdateLeaderUnitEdit() {
			if (this.skipFirstFrame) {
				this.skipFirstFrame = false;
				return;
			}
			
			if (Util.Input.IsPressed()) {
				if (!this.isPressedLeader) {
					this.startLeaderUnit = this.leaderUnit;
				}
				this.isPressedLeader = true;

				Vector3 touchPos = Util.Input.GetInputPos();
				Vector2 gridPos = GetGridPos(touchPos);
				
				if (gridPos.x != -1) {
					int idx = GetGridId(gridPos);
					UnitSet u = formedUnits[idx];
					if (u != null && u.unitData.InstanceID != Data.UnitData.FriendInstanceID) {
						this.leaderUnit = u;
					} else {
						this.leaderUnit = this.startLeaderUnit;
					}
				} else {
					this.leaderUnit = this.startLeaderUnit;
				}

				if (this.prevLeaderUnit != this.leaderUnit) {
					SetAllUnitsColor(Color.gray);
					this.leaderUnit.unitController.SetColor(Color.white);
					SetLeaderIcon();
					this.prevLeaderUnit = this.leaderUnit;
				}
			} else {
				if (this.isPressedLeader) {
					this.isPressedLeader = false;
					Data.FormationData form = GetFormationData(this.currentFomationID);
					form.LeaderID = this.leaderUnit.unitData.InstanceID;
					this.ToggleLeaderMode();
					this.rebuildFormation = true;
					this.rebuildUI = true;
				}
			}
		}

		/// <summary>
		/// Tints every placed unit; callers then set the held or chosen unit back to white to
		/// highlight it.
		/// </summary>
		protected void SetAllUnitsColor(Color color) {
			for (int i = 0; i < formedUnits.Length; ++i) {
				if (formedUnits[i] != null) {
					formedUnits[i].unitController.SetColor(color);
				}
			}
		}

		/// <summary>
		/// Replaces any earlier target. If the dragged unit came from a grid cell, the target is
		/// previewed there facing that cell's way. If it came from the list, the target is hidden
		/// at x=100, showing that it will be displaced.
		/// </summary>
		protected void SetSwapTarget(UnitSet target, UnitSet src) {
			if (swapTarget != null && swapTarget != target) {
				ClearSwapTarget();
			}
			swapTarget = target;
			if (src.gridIndex != -1) {
				swapTarget.instance.transform.position = GetUnitPosition(src.gridIndex);
				swapTarget.unitController.SetForward(GetForward(src.gridIndex));
				swapTarget.instance.SetActive(true);
			} else {
				swapTarget.instance.transform.position = new Vector3(100.0f, 0.0f, 0.0f);
				swapTarget.instance.SetActive(false);
			}
		}

		/// <summary>
		/// Puts the previewed unit back on its own cell with its own facing and shows it again.
		/// </summary>
		protected void ClearSwapTarget() {
			if (swapTarget != null) {
				swapTarget.instance.transform.position = GetUnitPosition(swapTarget.gridIndex);
				swapTarget.unitController.SetForward(GetForward(swapTarget.gridIndex));
				swapTarget.instance.SetActive(true);
				swapTarget = null;
			}
		}

		/// <summary>
		/// Overwrites one token and writes the string back. An index outside the token range, such
		/// as -1, leaves the formation unchanged.
		/// </summary>
		protected void SetToFormation(string insID, int index) {
			Data.FormationData form = GetFormationData(this.currentFomationID);
			if (form != null) {
				string[] ids = form.UnitInsIDs.Split(",()".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				if (index >= 0 && index < ids.Length) {
					ids[index] = insID;

					string unitIds = "(";
					foreach (string s in ids) {
						unitIds += s + ",";
					}

					form.SetUnitInstanceIds(unitIds + ")");
				}
			}
		}

		/// <summary>
		/// Every token equal to insID becomes "0", the empty-cell marker GetUnitData recognises.
		/// </summary>
		protected void RemoveFromFormation(string insID) {
			Data.FormationData form = GetFormationData(this.currentFomationID);
			if (form != null) {
				string[] ids = form.UnitInsIDs.Split(",()".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				string unitIds = "(";
				foreach (string s in ids) {
					unitIds += (s == insID ? "0" : s) + ",";
				}
				form.SetUnitInstanceIds(unitIds + ")");
			}
		}

		/// <summary>
		/// Intersects the touch ray with the ground plane using dist = origin.y / direction.y, both
		/// adjusted by the tuning fields. Points inside x in [-2,2] and z in [-1.5,1.5] map to
		/// column (int)(2 - x) and row (int)(z + 1.5). For example x=0.5, z=0 gives column 1, row
		/// 1. Anything outside returns (-1,-1).
		/// </summary>
		protected Vector2 GetGridPos(Vector3 pos) {
			Ray ray = Camera.main.ScreenPointToRay(pos);
			float dist = (ray.origin.y + touchHeightBias) / (ray.direction.y + gridRayOffsetY);
			Vector2 grid;

			grid.x = ray.origin.x - ray.direction.x * dist;
			grid.y = ray.origin.z - ray.direction.z * dist;

			if (grid.x >= -2 && grid.x <= 2 && grid.y >= -1.5f && grid.y <= 1.5f) {
				return new Vector2((int)(-grid.x + 2), (int)(grid.y + 1.5f));
			}
			return new Vector2(-1, -1);
		}
		
		/// <summary>
		/// Row-major with 4 columns, e.g. (1,1) gives cell 5.
		/// </summary>
		protected int GetGridId(Vector2 gridPos) {
			return (int)gridPos.x + (int)gridPos.y * 4;
		}

		/// <summary>
		/// Cell centres: column 0 at x=1.5 down to column 3 at x=-1.5, rows at z=-1, 0 and 1. Cell
		/// 5 gives (0.5,0,0), which GetGridPos maps back to cell 5.
		/// </summary>
		protected Vector3 GetPosition(int index) {
			int x = index % 4;
			int y = index / 4;
			Vector3 pos = new Vector3(1.5f - x, 0, -1 + y);
			return pos;
		}

		/// <summary>
		/// In the Top view the row offset is moved into height and z is shifted by 0.3;
		/// UnitPos2Grid removes that shift again for the marker panels.
		/// </summary>
		protected Vector3 GetUnitPosition(int index) {
			Vector3 pos = GetPosition(index);
			if (cameraLoc == FormationCameraController.CameraLocation.Top) {
				pos.y = pos.z;
				pos.z = pos.z + 0.3f;
			}
			return pos;
		}

		protected Vector3 UnitPos2Grid(Vector3 pos) {
			if (cameraLoc == FormationCameraController.CameraLocation.Top) {
				return new Vector3(pos.x, pos.y, pos.z - 0.3f);
			}
			return pos;
		}

		/// <summary>
		/// Units are drawn at half size in the Top view.
		/// </summary>
		protected Vector3 GetScale() {
			if (cameraLoc == FormationCameraController.CameraLocation.Top) {
				return new Vector3(0.5f, 0.5f, 0.5f);
			}
			return new Vector3(1.0f, 1.0f, 1.0f);
		}

		/// <summary>
		/// In the Top view columns 0-1 face (0,1,1) and columns 2-3 face (0,1,-1); every other view
		/// faces all units toward -z.
		/// </summary>
		protected Vector3 GetForward(int index) {
			if (cameraLoc == FormationCameraController.CameraLocation.Top) {
				if (index % 4 >= 2) {
					return new Vector3(0, 1.0f, -1.0f);
				} else {
					return new Vector3(0, 1.0f, 1.0f);
				}
			}
			return new Vector3(0, 0, -1);
		}

		// called from DragDropIcon
		public void OnDragIconBegin(DragDropIcon icon) {
			if (isWaitingForNetwork) {
				return;
			}

			Data.UnitData data = GetUnitData(icon.InstanceID);
			var unitTable = Table.TableManager.GetUnitData(data.UnitID);

			// Load unit prefab
			GameObject unitObj = this.GetUnitObj(unitTable.GetGraphicPath());
			
			GameObject go = GameObject.Instantiate(unitObj) as GameObject;
			var unitController = go.GetComponentInChildren<Chara.UnitController>();
			unitController.SetForward(new Vector3(0, 0, -1));
			unitController.SetAnimationLoop(true);
			unitController.SetAnimation("Idle", null);

			go.transform.parent = formationRoot.transform;
			go.transform.position = new Vector3(100, 0, 0);
			go.SetActive(false);
			
			// Assign the data as draggedUnit
			draggedUnit = new UnitSet();
			draggedUnit.unitData = data;
			draggedUnit.instance = go;
			draggedUnit.unitController = unitController;
			draggedUnit.gridIndex = -1;

			if (draggedUnit.unitData.InstanceID == Data.UnitData.FriendInstanceID) {
				this.friendUnit = this.draggedUnit;
			}
		}

		public void OnDragIconEnd() {
		}

		/// <summary>
		/// Returns true if any slot is filled; for an empty grid it shows the no-unit message and
		/// returns false.
		/// </summary>
		protected bool CheckUnits() {
			for (int i = 0; i < formedUnits.Length; ++i) {
				if (this.formedUnits[i] != null) {
					return true;
				}
			}
			menuController.ShowOKDialog("Information", Common.LocalizeManager.GetLocalizeString("SysMsg_FormationCont_Nounit"), "OK");
			return false;
		}

		// called from UI
		public void PushBackButton() {
			if (!CheckCost()) {
				return;
			}

			if (!CheckUnits()) {
				return;
			}

			if (UserData != null) {
				if (formationType == FormationType.Normal) {
					this.UserData.CurrentFormation = this.GetCurrentFormationID();
				}

				List<Data.FormationData> forms = new List<Data.FormationData>();
				foreach (var d in this.UserFormation.items) {
					// The type prefix selects that type's pages, e.g. "N" matches N00 to N04.
					if (d.PageID.StartsWith(this.formationSuffix[(int)this.formationType])) {
						forms.Add(d);
					}
				}

				int power = 0;
				if (this.formationType == FormationType.Pvp) {
					// Reads back the value UpdateTeamPower last wrote to the label.
					power = int.Parse(this.teamPowerValLabel.text);
				}
				Network.FormationUpdate.Request(this.UserData, this.GetCurrentFormationID(), forms.ToArray(), this.formationType == FormationType.Pvp, power);

				this.menuController.ShowUIGuard(true);
				this.isWaitingForNetwork = true;

				// take out the unused shortage-sp reserve units
				List<string> units = new List<string>();
				for (int i = 0; i < this.formedUnits.Length; ++i) {
					if (formedUnits[i] != null) {
						units.Add(formedUnits[i].unitData.InstanceID);
					}
				}
				this.menuController.userDataController.ResetReserveUnitsSP(units);
				this.menuController.userDataController.Save();
				this.menuController.userDataController.SetupPartyUnits();
			} else {
				// close without update
				this.menuController.PopPanel();
			}
		}
		
		/// <summary>
		/// A rebuild is needed because position, scale and facing all depend on cameraLoc.
		/// </summary>
		public void SwitchCamera() {
			FormationCameraController camera = formationRoot.GetComponent<FormationCameraController>();
			camera.SwitchCamera();
			this.cameraLoc = camera.GetCameraLocation();
			this.rebuildFormation = true;
		}

		/// <summary>
		/// Enters leader mode only from Formation mode with a leader present, greying all but the
		/// leader. Every other case returns to Formation mode and resets the leader-edit state,
		/// including skipFirstFrame.
		/// </summary>
		public void ToggleLeaderMode() {
			if (this.editMode == EditModeType.Formation && this.leaderUnit != null) {
				this.SetAllUnitsColor(Color.gray);
				this.leaderUnit.unitController.SetColor(Color.white);
				this.editMode = EditModeType.LeaderUnit;
			} else {
				this.SetAllUnitsColor(Color.white);
				this.editMode = EditModeType.Formation;
				this.isPressedLeader = false;
				this.startLeaderUnit = null;
				this.prevLeaderUnit = null;
				this.skipFirstFrame = true;
			}
		}

		/// <summary>
		/// Pvp has no cost limit. currentCost is the sum from the last UpdateGridPanel.
		/// </summary>
		public bool CheckCost() {
			if (this.formationType == FormationType.Pvp) {
				return true;
			}
			if (this.currentCost > this.maxCost) {
				this.menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_FormationCont_Costover"), "OK");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Blocked while over cost, so an over-limit page cannot be left. The index wraps 4 to 0.
		/// The camera makes a 180° half-turn over 0.2s, and its completion callback requests the
		/// rebuild and starts the second half.
		/// </summary>
		public void PressNextFormation() {
			if (!CheckCost()) {
				return;
			}

			this.currentFormationIndex = (++this.currentFormationIndex) % FormationPageCount;

			this.currentFomationID = GetCurrentFormationID();
			
			// animation
			iTween.RotateAdd(Camera.main.gameObject, iTween.Hash("y", 180, "time", 0.2f, "easetype", iTween.EaseType.easeInQuint, "oncomplete", "OnCompleteRotNextHalf", "oncompletetarget", this.gameObject));
		}

		
		public void PressPrevFormation() {
			if (!CheckCost()) {
				return;
			}

			// Adding FormationPageCount keeps the value non-negative before the modulus, so 0 goes
			// back to 4.
			this.currentFormationIndex = (this.currentFormationIndex + FormationPageCount - 1) % FormationPageCount;

			this.currentFomationID = GetCurrentFormationID();
			
			// animation
			iTween.RotateAdd(Camera.main.gameObject, iTween.Hash("y", -180, "time", 0.2f, "easetype", iTween.EaseType.easeInQuint, "oncomplete", "OnCompleteRotPrevHalf", "oncompletetarget", this.gameObject));
		}
		
		/// <summary>
		/// Named as the iTween oncomplete target, so renaming it breaks the turn; it rebuilds for
		/// the new page and then eases out the second half.
		/// </summary>
		protected void OnCompleteRotNextHalf() {
			iTween.RotateAdd(Camera.main.gameObject, iTween.Hash("y", 180, "time", 0.2f, "easetype", iTween.EaseType.easeOutQuint, "oncomplete", "OnCompleteRotate", "oncompletetarget", this.gameObject));

			this.rebuildFormation = true;
			this.rebuildUI = true;
		}
		
		protected void OnCompleteRotPrevHalf() {
			iTween.RotateAdd(Camera.main.gameObject, iTween.Hash("y", -180, "time", 0.2f, "easetype", iTween.EaseType.easeOutQuint, "oncomplete", "OnCompleteRotate", "oncompletetarget", this.gameObject));

			this.rebuildFormation = true;
			this.rebuildUI = true;
		}

		/// <summary>
		/// After the second half-turn, the camera rotation is set to exactly (90,0,0) so each page
		/// turn ends at the same angle.
		/// </summary>
		protected void OnCompleteRotate() {
			Camera.main.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(90, 0 ,0));
		}

		/// <summary>
		/// Pauses editing through shownDialog until the dialog's callback applies the chosen type.
		/// </summary>
		public void ShowSortDialog() {
			shownDialog = true;
			this.menuController.ShowSortDialog( delegate(SortDialogController sender) {
				this.SetUnitSortType(sender.Type);
				this.shownDialog = false;
			});
		}

		/// <summary>
		/// Stores the type under the PlayerPrefs key Init reads, so the choice persists, and
		/// requests a list rebuild.
		/// </summary>
		protected void SetUnitSortType(SortType type) {
			this.curretSortType = type;
			this.sortTypeLabel.text = SortDialogController.GetSortTypeName(type);
			PlayerPrefs.SetString("FormationEdit_SortType", type.ToString());
			PlayerPrefs.Save();
			this.rebuildUI = true;
		}
	}
}
