/*
 * Plays a reveal sequence for a list of obtained units. Init clears old models, hides the menu UI
 * and starts an opening effect. When that effect's event fires, the first unit is shown; each Next
 * destroys the current model and shows the following unit with star and name driver parameters, a
 * rarity-tiered effect and sound, and a delayed screenshot that enables sharing. After the last
 * unit, lists longer than ten get an icon grid first, and the next Next calls Close, which returns
 * to the party menu. index and closeFlag carry this progress between calls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Chara;
using Table;
using Sound;

namespace Menu
{
	/// <summary>
	/// 進化演出（レアガチャ演出）.
	/// </summary>
	public class EvoResultController : SubMenuController
	{
		/// <summary>
		/// Taken from menuController.rootObjects[2] in Init; spawned unit models are parented here.
		/// </summary>
		protected GameObject charaRoot;
		public GameObject charaPlacement;
		public GameObject iconPlacement;
		public GameObject bgObj;

		protected EvoResultParam mParam;
		/// <summary>
		/// Count of units already shown, so index - 1 is the unit currently on screen.
		/// </summary>
		protected int index = 0;
		protected GameObject currentCharacter;
		protected Util.AnimationDriver driver;
		public UISprite shareButton;

		/// <summary>
		/// When true, the next call past the end of the list closes the screen instead of building
		/// the icon grid.
		/// </summary>
		private bool closeFlag = false;
		private List<PresentIconUnit> iconList;
		
		void Awake()
		{
			this.driver = this.GetComponent<Util.AnimationDriver>();
		}
		
		public override void Init(SubMenuParam param)
		{
			mParam = param as EvoResultParam;
			this.index = 0;
			
			charaRoot = menuController.rootObjects[2];
			// Removes models left over from a previous run before the root is shown.
			ResetCharaRoot();
			menuController.HideUI();
			menuController.ShowRoot(MenuController.RootType.Chara);
			menuController.ShowGlobalWallpaper(true, "UI/wall/kaben07");
			
			TitleEffectManager.AddEffect("Gacha_Animation_B");
			// This callback is the only path to the first AppearCharacter, and it also lifts the
			// UI guard raised below.
			TitleEffectManager.Instance.AttachEvent(delegate(TitleEffectManager sender)
			{
				//ここでUIボタンを開放する
				menuController.ShowUIGuard(false);
				
				this.AppearCharacter(mParam);
			});
			
			SoundManager.PlaySE("GS_GachaCast");
			
			// Blanks the driver text so the previous unit's stars and name are not visible during
			// the opening effect.
			driver.SetParameter("Star", string.Empty);
			driver.SetParameter("Name", string.Empty);
			driver.SetParameter("DetailReady", false);
			
			menuController.ShowUIGuard(true);
			shareButton.gameObject.SetActive(false);
			
			closeFlag = false;
			iconPlacement.SetActive (false);
			bgObj.SetActive (false);
			iconList = new List<PresentIconUnit> ();
		}
		
		protected void AppearCharacter(EvoResultParam param)
		{
			// With three units, calls one to three show units 0 to 2, and the fourth call lands in
			// the else branch.
			if (index < param.unitData.Length)
			{
				AppearFX(param.unitData[index]);
				this.index++;
				closeFlag = false;
			}
			else
			{
				if (param.unitData.Length <= 10)
				{
					//１１件以上にいる場合は１０件レアガチャなので、
					//１１件以上いなければ閉じるフラグをONにする
					closeFlag = true;
				}
				// Reached false only for lists of eleven or more, because showing a unit reset the
				// flag.
				if (!closeFlag)
				{
					bgObj.SetActive (true);
					//Spriteを使ったアイコン化
					ShowCharaOfEleven(param);
					closeFlag = true;
				}
				else
				{
					Close();
				}
			}
		}

		protected void ShowCharaOfEleven(EvoResultParam param)
		{
			driver.SetParameter("Star", string.Empty);
			driver.SetParameter("Name", "以上のキャラたちが\n仲間になりました");
			shareButton.gameObject.SetActive(false);

			iconPlacement.SetActive (true);
			// Grid spacing in local units, used for both the column and row step.
			float iconWidth = 106.0f;
			
			var iconRes = AssetLoader.Load<GameObject>("Menu/Present/UnitIcon.prefab");
			for (int i = 0; i < param.unitData.Length; i++) {
				// iconRes is reassigned to the new instance, so later iterations clone the
				// previous clone; AddChild then copies it under iconPlacement, and Close destroys
				// both sets.
				iconRes = (GameObject)Instantiate (iconRes);
				UnitData unit = TableManager.GetUnitData (param.unitData[i].UnitID);
				string path = Chara.Util.GetIconPath(unit.GraphicPath);
				PresentIconUnit bg = iconRes.GetComponent<PresentIconUnit> ();
				bg.iconTex_.mainTexture = UnitIconCache.GetIcon (path, true);
				bg.frameSp_.spriteName = string.Format ("icon-character-{0}-{1}"
				                                        , GetLegendaryTag (unit.Tags)
				                                        , GetFrameName (unit.Rarity));
				bg.rareSp_.spriteName = "None";
				bg.elementSp_.spriteName = string.Format ("icon-element-{0}-{1}"
				                                          , GetElementName (unit.Element)
				                                          , GetFrameName (unit.Rarity));
				
				GameObject obj = NGUITools.AddChild (iconPlacement, iconRes);
				Vector3 pos = Vector3.zero;
				// Rows hold four icons. For i = 5: x = 106, y = -106. From i = 8 the x gains half
				// a width; for i = 9: x = 159, y = -212, which centres a three-icon third row
				// under the four above.
				if (i < 8)
				{
					pos = new Vector3 (i % 4 * iconWidth, (i/4) * -iconWidth, 0.0f);
				}
				else
				{
					pos = new Vector3 (i % 4 * iconWidth + iconWidth * 0.5f, (i/4) * -iconWidth, 0.0f);
				}
				obj.transform.localPosition = pos;
				
				iconList.Add (bg);
			}
		}
		
		string GetLegendaryTag (string inTag)
		{
			// Substring match, so any tag string containing the word counts as legendary.
			if (inTag.IndexOf ("Legendary") >= 0) {
				return "legendary";
			} else {
				return "normal";
			}
		}
		
		/// <summary>
		/// Maps rarity 1 to 7 onto short codes; any other value gives "None".
		/// </summary>
		string GetRarity (int inRarityNum)
		{
			if(inRarityNum == 1)
			{
				return "c";
			}
			else if(inRarityNum == 2)
			{
				return "uc";
			}
			else if(inRarityNum == 3)
			{
				return "r";
			}
			else if(inRarityNum == 4)
			{
				return "hr";
			}
			else if(inRarityNum == 5)
			{
				return "sr";
			}
			else if(inRarityNum == 6)
			{
				return "pr";
			}
			else if(inRarityNum == 7)
			{
				return "cr";
			}
			else
			{
				return "None";
			}
		}
		
		string GetFrameName (int inRarityNum)
		{
			// Rarities pair up: 1-2 black, 3-4 silver, 5-6 gold, 7 rainbow, anything else "none";
			// both the frame and element sprite names use it.
			if(inRarityNum == 1)
			{
				return "black";
			}
			else if(inRarityNum == 2)
			{
				return "black";
			}
			else if(inRarityNum == 3)
			{
				return "silver";
			}
			else if(inRarityNum == 4)
			{
				return "silver";
			}
			else if(inRarityNum == 5)
			{
				return "gold";
			}
			else if(inRarityNum == 6)
			{
				return "gold";
			}
			else if(inRarityNum == 7)
			{
				return "rainbow";
			}
			else
			{
				return "none";
			}
		}
		
		string GetElementName (string inElement)
		{
			// Unknown elements yield "none".
			if (inElement == "Fire")
			{
				return "red";
			}
			else if (inElement == "Water")
			{
				return "blue";
			}
			else if (inElement == "Wood")
			{
				return "green";
			}
			else if (inElement == "Light")
			{
				return "light";
			}
			else if (inElement == "Dark")
			{
				return "dark";
			}
			else
			{
				return "none";
			}
		}

		public void Close()
		{
			// Clears both the grid children and the instances kept in iconList.
			foreach(Transform childTrans in iconPlacement.transform)
			{
				GameObject.Destroy(childTrans.gameObject);
			}
			
			foreach (PresentIconUnit icon in iconList)
			{
				GameObject.Destroy(icon.gameObject);
			}
			iconList = new List<PresentIconUnit> ();
			iconPlacement.SetActive (false);
			
			// Undoes the HideUI from Init.
			menuController.ShowUI();
			
			menuController.ShowPartyMenu();
		}
		
		protected void ResetCharaRoot()
		{
			// Destroy takes effect after the frame, so childCount stays the same and indexing
			// still visits every child.
			for (int i = 0; i < charaRoot.transform.childCount; i++)
			{
				var childObj = charaRoot.transform.GetChild(i);
				var chara = childObj.gameObject.GetComponent<UnitController>();

				if (chara != null)
				{
					GameObject.Destroy(childObj.gameObject);
				}
			}
		}
		
		protected void AppearFX(Data.UnitData unit)
		{
			//SetParameter
			UnitData data = TableManager.GetUnitData(unit.UnitID);
			string path = Chara.Util.GetPrefabPath(data.GetGraphicPath());
			// Rarity 5 gives five stars.
			driver.SetParameter("Star", Chara.Util.RepeatString("★", data.Rarity));
			driver.SetParameter("Name", data.UnitName);
			driver.SetParameter("DetailReady", true);
			
			var unitSrc = UnitCache.GetUnit(path, true);
			var unitObj = (GameObject)GameObject.Instantiate(unitSrc);
			this.currentCharacter = unitObj;
			unitObj.SetActive(true);
			unitObj.transform.parent = this.charaRoot.transform;
			unitObj.transform.localPosition = new Vector3(0.0f, 0.0f, -0.5f);
			unitObj.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
			// Scale follows charaPlacement, so the scene object sets model size.
			unitObj.transform.localScale = this.charaPlacement.transform.localScale;
			var unit_c = unitObj.GetComponent<UnitController>();
			unit_c.SetAnimationLoop(true);
			unit_c.SetAnimation("Idle", null);
			
			//FX用エフェクト再生と同時にSE再生
			if (data.Rarity <= 2)
			{
				// Rarity 1-2 uses the normal tier, 3-4 rare, 5-10 super rare; above 10 plays no
				// effect or sound.
				TitleEffectManager.AddEffect("Gacha_Normal");
				SoundManager.PlaySE("JN_Item_Mini");
			} else if (data.Rarity <= 4)
			{
				TitleEffectManager.AddEffect("Gacha_Rare");
				SoundManager.PlaySE("JN_Item_Short");
			} else if (data.Rarity <= 10)
			{
				TitleEffectManager.AddEffect("Gacha_SuperRare");
				SoundManager.PlaySE("JN_Item_Short");
			}

			StartCoroutine(Capture());
		}
		
		protected IEnumerator Capture()
		{
			// The half-second delay lets the model and effect appear before the capture.
			yield return new WaitForSeconds(0.5f);

			// 保存先ディレクトリの作成.
			if( Directory.Exists( Application.persistentDataPath ) == false )
			{
				Directory.CreateDirectory( Application.persistentDataPath );
			}

			// ShareGacha later reads this file from persistentDataPath.
			Application.CaptureScreenshot(Common.Define.RareGachaCaptureFileName);
			// シェアボタンを有効化.
			shareButton.gameObject.SetActive( true );
		}

		public void ShareGacha(){
			// Relies on AppearCharacter having incremented index after showing the unit.
			var unit = this.mParam.unitData[this.index-1];
			var data = TableManager.GetUnitData(unit.UnitID);
			var path = Application.persistentDataPath + "/" + Common.Define.RareGachaCaptureFileName;

			string message = string.Format("レア {0} 進化! {1}", data.Rarity, data.UnitName);

			SocialConnector.Share(message + " #ソウルナイツ #SoulKnights\r\n", "http://www.games.example/products/soulknights/", path);
		}
		
		public void Next()
		{
			// The model is destroyed before advancing so only one stands on the root.
			if (this.currentCharacter != null)
			{
				Destroy(this.currentCharacter);
			}
			AppearCharacter(mParam);
		}
	}
}
