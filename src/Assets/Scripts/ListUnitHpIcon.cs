/*
 * Shows a party unit's HP bar, SP bar and status icon in a menu list, and lets a tap use the
 * selected item on that unit. Init stores the menu, the unit, the recovery amounts and the item
 * list controller. OnPressUnit only raises a flag, and the next Update handles it: it checks that
 * the item is still held and, by item type, that the unit is not already full. UseUpdate or
 * UseUnitExt then asks for confirmation and sends the use request. On the server reply the item
 * list is replaced from the response; for recovery items the unit is also healed, saved and its
 * bars redrawn through SetHp and SetSp.
 */
namespace Menu
{
	using UnityEngine;
	using System;
	using System.Collections.Generic;

	public class ListUnitHpIcon : MonoBehaviour
	{
		/// <summary>
		/// Matches the recovery methods that Update passes in (RecoverUnitSp, RecoverUnitHp).
		/// UseUpdate calls it with the unit and with the recoverFix and recoverRate given to Init.
		/// </summary>
		public delegate void UseItemType( UserDataController.PartyUnit pu, int fix, float rate );

		public UISprite hpBarSprite;
		public UISprite spBarSprite;
		public UITexture iconTexture;
		public UISprite statusIconSprite;
		public UISprite dyingMask;

		public GameObject frameSprite;
		public GameObject reraSprite;
		public GameObject reserveSprite;
		public GameObject elemectSprite;

		/// <summary>
		/// SetSp uses maxSpBarColor when the first SP slot reaches its maximum, and defSpBarColor
		/// otherwise.
		/// </summary>
		public Color32 maxSpBarColor = new Color32( 100, 255, 50, 255 );
		public Color32 defSpBarColor = new Color32( 251, 175, 58, 255 );

		protected int hp = 0;
		protected int hpMax = 0;

		protected int[] sp;
		protected int[] spMax;

		protected const float statusIconSwitchSpan = 1.0f;
		/// <summary>
		/// Starts empty. SetStatusIconList replaces it and resets statusIconTime and
		/// currentStatusIconIndex to 0.
		/// </summary>
		protected string[] statusIconList = new string[0];
		protected float statusIconTime = 0.0f;
		protected int currentStatusIconIndex = 0;

		protected MenuController menuController = null;
		protected UserDataController.PartyUnit		partyUnit = null;
		private int recoverFix = 0;
		private float recoverRate = 0;
		private bool touchFlag = false;
		private string itemId;
		public string ItemID {
			get { return itemId; }
			set { itemId = value; }	
		}
		private int itemNum = 0;
		public int ItemNum {
			get { return itemNum; }
			set { itemNum = value; }
		}
		private ListItemIconController lic = null;

		/// <summary>
		/// Must run before a press is handled, because Update and the use methods read
		/// menuController, partyUnit and lic without null checks. Clearing touchFlag drops any
		/// press recorded before the icon was rebound.
		/// </summary>
		public void Init( MenuController inMenu, UserDataController.PartyUnit inUnit, int inRecoverFix, float inRecoverRate, ListItemIconController inController )
		{
			menuController = inMenu;
			partyUnit = inUnit;
			recoverFix = inRecoverFix;
			recoverRate = inRecoverRate;
			touchFlag = false;
			lic = inController;
		}

		public void Update()
		{
			// The flag is cleared first, so one press is handled once, on the frame after
			// OnPressUnit.
			if( touchFlag )
			{
				touchFlag = false;

				bool bUse = true;
				// Looks up the held item by ID. A matching entry allows use only when Num is at
				// least 1 and ends the search. Each non-matching entry sets bUse to false, so with
				// no match the last entry decides.
				foreach(Data.UserItemData iter in lic.ItemUser.List.userItemList.Items)
				{
					if(iter.ItemID == ItemID)
					{
						if(iter.Num >= 1)
						{
							bUse = true;
						}
						else
						{
							bUse = false;
						}
						break;
					}
					else
					{
						bUse = false;
					}
				}
				
				
				if(bUse == false)
				{
					menuController.ShowOKDialog( string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_UnitHpIncon_Noitem"), "OK", null );
					return;
				}
				// Only the SPHeal, Heal, Rest and UnitExt types trigger an action; any other item
				// type does nothing on tap.
				if( lic.ItemInfoObj.Type == "SPHeal" )
				{
					Table.UnitData ud = Table.TableManager.GetUnitData( partyUnit.unit.UnitID );
					// SkillPoint2 holds one maximum per SP slot as comma-separated integers.
					// bNonSp ends true only if every slot of CurrentSp2 is at or above its
					// maximum; the first slot below its maximum breaks out with false. Example:
					// maxima "5,8" and current {5,3} give 5>=5, then 3<8, so the item may be used.
					string[] localUnitCurrentSp = ud.SkillPoint2.Split( ',' );
					
					bool bNonSp = false;
					for (int i = 0; i < localUnitCurrentSp.Length; i++)
					{
						if( partyUnit.localUnit.CurrentSp2[i] >= int.Parse(localUnitCurrentSp[i]) )
						{
							bNonSp = true;
						}
						else
						{
							bNonSp = false;
							break;
						}
					}

					if( bNonSp == true )
					{
						menuController.ShowOKDialog( string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_UnitHpIncon_SPMax"), "OK", null ); 
						touchFlag = false;
						return;
					}
					else
					{
						UseUpdate( menuController.userDataController.RecoverUnitSp );
					}
				}
				else if( lic.ItemInfoObj.Type == "Heal" || lic.ItemInfoObj.Type == "Rest" )
				{
					// Refuses the item when HP is already at or above hpMax; otherwise HP recovery
					// is applied after the server confirms.
					if( partyUnit.localUnit.CurrentHP >= partyUnit.hpMax )
					{
						menuController.ShowOKDialog( string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_UnitHpIncon_HPMax"), "OK", null ); 
						touchFlag = false;
						return;
					}
					else
					{
						UseUpdate( menuController.userDataController.RecoverUnitHp );
					}
				}
				else if( lic.ItemInfoObj.Type == "UnitExt" )
				{
					UseUnitExt( partyUnit.unit.InstanceID, lic.ItemInfoObj );
				}
			}
		}

		/// <summary>
		/// Unlike UseUpdate, the request also names the unit instance and carries the item's first
		/// two Effect entries as typeName and value. The reply is read as full login data, which
		/// replaces the menu's login data and the item list.
		/// </summary>
		public void UseUnitExt( string insId, ListItemIconController.ItemInfo info )
		{
			Table.ItemData itemData = Table.TableManager.GetItemData( itemId );

			menuController.ShowYesNoDialog(
				itemData.Name,
				Common.LocalizeManager.GetLocalizeString("SysMsg_UnitHpIncon_UseItem"), 
				"YES", "NO",
				(obj)=>
				{
					if( obj.Result == YesNoDialogController.ResultType.Yes )
					{
						ListItemIconController.RequestDataExt requestData = new ListItemIconController.RequestDataExt();
						requestData.UserID = menuController.UserData.UserID;
						requestData.UnitInsID = insId;
						requestData.ItemID = ItemID;
						requestData.typeName = info.Effect[0];
						requestData.value = info.Effect[1];
						string strJson = LitJson.JsonMapper.ToJson( requestData );
						Network.NetworkRequest.Request( menuController.UserData.UserID, Common.Define.ItemUseExtURL, strJson );
						AutoloadSingleton<Network.NetworkRequest>.Instance.AttachResultEvent
						(
							(sender)=>
							{
								menuController.ShowUIGuard( false );
								
								Data.UserLoginData userLoginData = new Data.UserLoginData( null, null );
								Data.AwsJsonSerializer.Serialize( sender.result, userLoginData );
								menuController.UpdateLoginData( userLoginData );
								// Ilp gets the new item list and is then reassigned to
								// ItemUser.List, so the next tap check sees the server's counts.
								lic.Ilp.userItemList = userLoginData.UserItem;
								lic.ItemUser.List = lic.Ilp;
								menuController.ShowOKDialog( string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_ItemListCont_Used"), "OK", null );
							}
						);
						AutoloadSingleton<Network.NetworkRequest>.Instance.AttachErrorEvent
						(
							(sender)=>
							{
								menuController.ShowUIGuard( false );
								menuController.ShowOKDialog( "Error", sender.error, "OK", null );
							}
						);
					}
				}
			);
		}

		/// <summary>
		/// Shows a yes/no dialog titled with the item name. Only Yes blocks the UI and sends UserID
		/// and ItemID to ItemUseURL. The result and error handlers are attached after the request
		/// call, and each one lifts the UI guard.
		/// </summary>
		public void UseUpdate( UseItemType inUseData )
		{
			Table.ItemData itemData = Table.TableManager.GetItemData( itemId );

			menuController.ShowYesNoDialog(
				itemData.Name,
				Common.LocalizeManager.GetLocalizeString("SysMsg_UnitHpIncon_UseItem"), 
				"YES", "NO",
				(obj)=>
				{
					if( obj.Result == YesNoDialogController.ResultType.Yes )
					{
						menuController.ShowUIGuard( true );
						ListItemIconController.RequestData requestData = new ListItemIconController.RequestData();
						requestData.UserID = menuController.UserData.UserID;
						requestData.ItemID = ItemID;
						string strJson = LitJson.JsonMapper.ToJson( requestData );
						Common.Debug.Log( " Json = " + strJson);
						Network.NetworkRequest.Request( menuController.UserData.UserID, Common.Define.ItemUseURL, strJson );
						AutoloadSingleton<Network.NetworkRequest>.Instance.AttachResultEvent
						(
							(sender)=>
							{
								menuController.ShowUIGuard( false );

								Data.UserItem userItem = new Data.UserItem( null, null );
								Data.AwsJsonSerializer.Serialize( sender.result, userItem );
								// Stores the returned item list both in the login data and in the
								// list controller before the recovery runs.
								menuController.LoginData.UserItem = userItem;
								lic.Ilp.userItemList = userItem;
								lic.ItemUser.List = lic.Ilp;

								// Recovery is applied only after the server accepts the use, and
								// is then saved. SetHp and SetSp must follow this call, because
								// they redraw the bars from the updated unit.
								inUseData( partyUnit, recoverFix, recoverRate );

								menuController.userDataController.Save( null );
								SetHp( (int)partyUnit.localUnit.CurrentHP, partyUnit.hpMax );

								Table.UnitData ud = Table.TableManager.GetUnitData( partyUnit.unit.UnitID );
								string[] localUnitCurrentSp = ud.SkillPoint2.Split( ',' );

								// SP maxima are parsed again from SkillPoint2 to pass as spMax;
								// for example, "5,8" becomes {5, 8}.
								int[] sp = new int[localUnitCurrentSp.Length];
								for (int i = 0; i < localUnitCurrentSp.Length; i++)
								{
									sp[i] = int.Parse(localUnitCurrentSp[i]);
								}

								SetSp( partyUnit.localUnit.CurrentSp2, sp );
								menuController.ShowOKDialog( string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_UnitHpIncon_UsedItem"), "OK", null );
							}
						);
						AutoloadSingleton<Network.NetworkRequest>.Instance.AttachErrorEvent
						(
							(sender)=>
							{
								menuController.ShowUIGuard( false );
								menuController.ShowOKDialog( "Error", sender.error, "OK", null );
							}
						);
					}
				}
			);
		}

		public void OnGUI()
		{
		}

		/// <summary>
		/// Only sets the flag; the work happens in Update.
		/// </summary>
		public void OnPressUnit()
		{
			touchFlag = true;
		}

		public void SetHp( int hp_, int hpMax_ )
		{
			hpMax = hpMax_;
			SetHp( hp_ );
		}

		/// <summary>
		/// Clamps to 0..hpMax before filling the bar, using the hpMax from the last two-argument
		/// call. Example: hpMax 200 and hp_ 250 give hp 200 and a fill of 1.0, while hp_ 50 gives
		/// 0.25.
		/// </summary>
		public void SetHp( int hp_ )
		{
			if (hp_ > hpMax)
				hp_ = hpMax;

			if ( hp_ < 0 )
				hp_ = 0;
			
			hp = hp_;
			hpBarSprite.fillAmount = (float)hp/(float)hpMax;
		}
		public void SetSp( int[] sp_, int[] spMax_ )
		{
			spMax = spMax_;
			SetSp( sp_ );
		}

		/// <summary>
		/// Only slot 0 is clamped and drives the bar, and an empty array changes nothing. A
		/// negative value is set to 0 in the caller's own array. Example: sp {3} with spMax {5}
		/// gives the default color, hides the reserve marker and fills 0.6. sp {5} gives the full
		/// color and leaves the reserve marker as it is. A maximum of 0 or less shows an empty bar.
		/// </summary>
		public void SetSp(int[] sp_ )
		{
			if( sp_.Length > 0 )
			{
				if (sp_[0] < 0)
					sp_[0] = 0;
				
				sp = sp_;
				if(sp[0] >= spMax[0])
				{
					spBarSprite.color = maxSpBarColor;
				}
				else
				{
					ShowReserveSkill( false );
					spBarSprite.color = defSpBarColor;
				}
				if(spMax[0] <= 0)
				{
					spBarSprite.fillAmount = 0.0f;
				}
				else
				{
					spBarSprite.fillAmount = (float)sp[0]/(float)spMax[0];
				}
			}
		}

		public void ShowReserveSkill( bool reserve )
		{
			reserveSprite.SetActive( reserve );
		}

		public void ShowDyingMask( bool isDying )
		{
			dyingMask.gameObject.SetActive( isDying );
		}

		/// <summary>
		/// A null or empty list hides the status icon; otherwise the first name is shown.
		/// </summary>
		public void SetStatusIconList( string[] iconList )
		{
			statusIconList = iconList;
			if( statusIconList != null && statusIconList.Length > 0 )
			{
				statusIconSprite.gameObject.SetActive( true );
				statusIconSprite.spriteName = iconList[0];
			}
			else
			{
				statusIconSprite.gameObject.SetActive( false );
			}
			statusIconTime = 0.0f;
			currentStatusIconIndex = 0;
		}
	}
}
