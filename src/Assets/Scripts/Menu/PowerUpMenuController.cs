/*
 * Unit power-up screen that shows a target unit with up to ten material units, previews the exp,
 * level and gold cost, and sends the synthesis request. Init keeps the PowerUpParam and sets
 * rebuildUI, and OnGUI redraws the grid on the next pass. OnTapMaterials hands the same
 * MaterialUnits list reference to the list panel for multi-select. Execute sends the request and
 * sets waitForServer. Update then polls UnitPowerUp.Status each frame, and on success it applies
 * the new login data, swaps in the updated target, clears the materials and calls Init again.
 */
using UnityEngine;
using Data;
using System.Collections.Generic;
using System;
using Network;
using Chara;

namespace Menu
{
	/// <summary>
	/// When TargetUnit is null, RebuildUI draws nothing. MaterialUnits starts out empty.
	/// </summary>
	public class PowerUpParam : SubMenuParam
	{
		public UnitData				TargetUnit;
		public List<UnitData>		MaterialUnits	= new List<UnitData>();
	}

	public class PowerUpMenuController : SubMenuController {

		/// <summary>
		/// This is the number of grid slots, and materials past it are neither drawn nor counted in
		/// the previewed exp.
		/// </summary>
		protected const int PowerUpMaterialMax			= 10;

		public ListUnitIconController	targetButton;
		public UIGrid					materialsGrid;
		public GameObject				powerUpUnitIcon;
		public GameObject				emptyUnitIcon;

		public PowerUpBasicParamComponent	basicParamComponent;
		public PowerUpInfoComponent			infoComponent;
		public UILabel						labelExp;
		public UILabel						labelGold;
		public UIButton						okButton;

		public GameObject			tutorialPowerUpObj;

		protected bool				rebuildUI;
		protected PowerUpParam		powerUpParam;
		private bool				waitForServer;

		void Start() {
			if ( targetButton != null ) {
				// Tapping the target icon closes this menu.
				targetButton.OnTapEvent		+= delegate( ListUnitIconController sender ) {
					PopMenu();
				};
			}

			// The tutorial object is shown only while the saved flag is 0, and the flag is saved
			// as 1 at once.
			int tutorialShown	= PlayerPrefs.GetInt( "tutorialPow", 0 );
			if ( tutorialPowerUpObj != null && tutorialShown == 0 ) {
				tutorialPowerUpObj.SetActive( true );
				PlayerPrefs.SetInt( "tutorialPow", 1 );
				PlayerPrefs.Save();
			}
		}

		public override void Init( SubMenuParam param ) {
			// The direct cast requires a PowerUpParam, and any other type throws
			// InvalidCastException.
			powerUpParam		= (PowerUpParam)param;
			rebuildUI			= true;
			waitForServer		= false;

			// The OK button is enabled only with at least one material, and its sprite is switched
			// to match.
			if ( powerUpParam.MaterialUnits.Count > 0 ) {
				okButton.enabled		= true;
				okButton.normalSprite	= "button-single-danger#normal";
			} else {
				okButton.enabled		= false;
				okButton.normalSprite	= "button-single#disabled";
			}
		}

		void Update() {
			if ( waitForServer ) {

				//
				// Succeeded
				//
				if ( UnitPowerUp.Status == NetworkStatus.Succeeded ) {
					menuController.ShowUIGuard( false );
					waitForServer	= false;

					// server result
					string resultJson	= UnitPowerUp.Result;
					// The response is deserialized as full login data.
					UserLoginData loginData	= new UserLoginData( null, null );
					AwsJsonSerializer.Serialize( resultJson, loginData );

					// login data
					menuController.UpdateLoginData( loginData );

					// cleanup param
					string id	= powerUpParam.TargetUnit.InstanceID;
					foreach ( UnitData data in loginData.UserParty.items ) {
						if ( data.InstanceID == id ) {
							powerUpParam.TargetUnit	= data;
							break;
						}
					}
					// Init then disables OK, because the list is now empty, and schedules a
					// rebuild.
					powerUpParam.MaterialUnits.Clear();
					Init( powerUpParam );
				}

				//
				// Failed
				//
				else if ( UnitPowerUp.Status == NetworkStatus.Faild ) {
					menuController.ShowUIGuard( false );
					OKDialogController con	= menuController.ShowOKDialog( "Message", UnitPowerUp.ErrorMsg, "OK", null );
					// OnPressErrorDialogOK removes itself from the event after it runs.
					con.OnPressOKEvent		+= OnPressErrorDialogOK;

					waitForServer			= false;
				}
			}
		}

		protected void OnPressErrorDialogOK( OKDialogController sender ) {
			menuController.ShowUIGuard( false );
			sender.OnPressOKEvent	-= OnPressErrorDialogOK;
		}

		void OnGUI() {
			if ( rebuildUI ) {
				RebuildUI();
				rebuildUI	= false;
			}
		}

		protected void RebuildUI() {
			//
			// invalid params
			//
			if ( powerUpParam.TargetUnit == null ) {
				return;
			}


			//
			// cleanup materials grid
			//
			foreach ( Transform t in materialsGrid.GetChildList() ) {
				// Destroy is deferred, so the old icons disappear at the end of the frame.
				GameObject.Destroy( t.gameObject );
			}


			//
			// target unit
			//
			UnitData targetData		= powerUpParam.TargetUnit;
			Table.UnitData targetParam	= Table.TableManager.GetUnitData( targetData.UnitID );


			//
			// calc param for material units
			//
			int orgRetExp			= 0;
			int orgLvExt			= targetData.LvExt;
			// The loop is bounded by both the slot count and the list size.
			for ( int i = 0; i < PowerUpMaterialMax && i < powerUpParam.MaterialUnits.Count; i++ ) {

				// material unit
				UnitData materialData	= powerUpParam.MaterialUnits[i];
				GameObject go			= NGUITools.AddChild( materialsGrid.gameObject, powerUpUnitIcon );
				ListUnitIconController con	= go.GetComponent<ListUnitIconController>();
				if ( con != null ) {
					con.UnitData		= materialData;
				}

				// exp
				Table.UnitData materialParam		= Table.TableManager.GetUnitData( materialData.UnitID );
				int synthExp						= Chara.Util.GetSynthExp( materialData, materialParam, targetParam );
				orgRetExp				+= synthExp;

				// lvExt
				if ( ( targetParam.EvoGroup != null ) && ( targetParam.EvoGroup != string.Empty ) ) {
					if ( targetParam.EvoGroup == materialParam.EvoGroup ) {
						orgLvExt	+= 5;
					}
				}
			}


			//
			// create next info
			//
			MutableUnitData nextData	= targetData.Clone();
			// LvExt is capped at LevelLimit minus LevelMax. For example, limit 99 and max 80 give
			// a cap of 19, so 17 stays 17 and 25 becomes 19.
			if ( targetParam.LevelLimit - targetParam.LevelMax < orgLvExt ) {
				orgLvExt	= targetParam.LevelLimit - targetParam.LevelMax;
			}
			// Preview values are written as strings onto the MutableUnitData returned by Clone.
			nextData.SetProperty( "LvExt", orgLvExt.ToString() );

			// GetNextLevel receives nextData with the capped LvExt already set.
			int unitLv				= Chara.Util.GetNextLevel( targetParam, nextData, orgRetExp );
			nextData.SetProperty( "UnitLv", unitLv.ToString() );

			//
			// param to target icon
			//
			targetButton.UnitData		= targetData;

			//
			// param to param-compo
			//
			if ( basicParamComponent != null ) {
				// PrevUnitData receives the preview and UnitData the current unit, as these member
				// names stand.
				basicParamComponent.PrevUnitData	= nextData;
				basicParamComponent.UnitData		= targetData;
			}

			//
			// param to info-compo
			//
			if ( infoComponent != null ) {
				infoComponent.UnitRetExp			= orgRetExp;
				infoComponent.PrevUnitData			= nextData;
				infoComponent.UnitData				= targetData;
			}

			//
			// empty icons
			//
			int emptyNum	= PowerUpMaterialMax - powerUpParam.MaterialUnits.Count;
			if ( emptyUnitIcon != null ) {
				for ( int i = 0; i < emptyNum; i++ ) {
					NGUITools.AddChild( materialsGrid.gameObject, emptyUnitIcon );
				}
			}

			//
			// exp / gold
			//
			int gold			= Chara.Util.GetSynthGold( targetParam, targetData.UnitLv, powerUpParam.MaterialUnits.Count );

			if ( labelExp != null ) {
				labelExp.text	= GetCommaNum( orgRetExp );
			}
			if ( labelGold != null ) {
				labelGold.text	= GetCommaNum( gold );
			}

			//
			// reposition
			//
			materialsGrid.repositionNow		= true;
		}

		//
		// Event Handler
		//
		public void OnTapMaterials() {
			UnitListParam param		= new UnitListParam();
			param.Func				= UnitListFunctionType.UnitSelectMulti;
			param.Target			= MenuController.UIPanelType.PowerUp;
			param.primaryUnit		= powerUpParam.TargetUnit;
			param.multiSelectedUnits	= powerUpParam.MaterialUnits;

			menuController.PushPanel( MenuController.UIPanelType.List, param, false );
		}

		public void Execute() {
			// Every material's InstanceID is sent, including any beyond the ten shown.
			string[] array		= new string[powerUpParam.MaterialUnits.Count];
			for ( int i = 0; i < array.Length; i++ ) {
				array[i]		= powerUpParam.MaterialUnits[i].InstanceID;
			}
			UnitPowerUp.Request( menuController.LoginData.UserData, powerUpParam.TargetUnit.InstanceID, array );
			// The flag is set after the request, and Update picks up the outcome.
			waitForServer	= true;

			menuController.ShowUIGuard( true );
		}

		/// <summary>
		/// Reset clears the materials and reruns Init, which disables OK and redraws.
		/// </summary>
		public void Reset() {
			powerUpParam.MaterialUnits.Clear();
			Init( powerUpParam );
		}

		/// <summary>
		/// Zero and negative values return "0". Other values are reversed, given a comma after
		/// every third digit, and reversed back.
		/// </summary>
		private string GetCommaNum(int Val) {
			if(Val <= 0) {
				return "0";
			}
			string tmp = Val.ToString();
			char[] chars = tmp.ToCharArray();
			List<char> chars2 = new List<char>();
			foreach(char c in chars) {
				chars2.Add(c);
			}
			chars2.Reverse();
			List<char> chars3 = new List<char>();
			int c3 = 0;
			for(int i = 0; i < chars2.Count; i++) {
				chars3.Add( chars2[i] );
				// A comma follows every third reversed digit unless it is the last digit, so
				// 1234567 becomes 1,234,567 and 123456 becomes 123,456.
				if(c3 % 3 == 2 && i != chars2.Count - 1 && i % 3 != 1) {
					chars3.Add(',');
				}
				c3++;
			}
			chars3.Reverse();
			return new string( chars3.ToArray() );
		}
	}
}
