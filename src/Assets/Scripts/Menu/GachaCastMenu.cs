/*
 * Plays the reveal of units obtained from a gacha draw, one unit at a time. Init clears leftover
 * unit models, switches to the character root, and waits behind an input guard until the title
 * effect is loaded; that effect's callback shows the first unit. Each Next call destroys the
 * current model and calls AppearCharacter. AppearCharacter spawns the next unit through AppearFX;
 * after the last unit, draws of more than ten show one summary grid of icons, and then Close
 * restores the UI and pops the menu. After each reveal, a coroutine saves a screenshot and enables
 * the share button.
 */
using UnityEngine;

namespace Menu
{
    public class GachaCastParam : SubMenuParam
    {
        /// <summary>
        /// The drawn units, in reveal order.
        /// </summary>
        public Data.UnitData[] unitData;
        public GameObject charaRoot;
    }

    public class GachaCastController : SubMenuController
    {
        //===============================================
        // メンバ変数
        //===============================================
        protected int index;
        protected GachaCastParam mParam;
        protected GameObject charaRoot;
        protected GameObject currentCharacter;
        protected Util.AnimationDriver driver;
        /// <summary>
        /// When true, the next AppearCharacter call past the last unit closes the screen instead of
        /// showing the summary grid.
        /// </summary>
        private bool closeFlag;

        public GameObject charaPlacement;
        public GameObject iconPlacement;
        public GameObject bgObj;

        public UISprite shareButton;

        /// <summary>
        /// Icons spawned for the summary grid, kept so that Close can destroy them.
        /// </summary>
        private System.Collections.Generic.List<PresentIconUnit> iconList;

        //===============================================
        // MonoBehaviourメソッド
        //===============================================
        private void Awake()
        {
            // Requires an AnimationDriver on the same object; it receives the Star, Name and
            // DetailReady parameters set throughout this class.
            driver = GetComponent<Util.AnimationDriver>();
        }

		//===============================================
        // SubMenuMethod
        //===============================================

        public override void Init(SubMenuParam param)
        {
            // param must be a GachaCastParam, because the as cast yields null for any other type.
            mParam = param as GachaCastParam;
            index = 0;
            charaRoot = menuController.rootObjects[(int)MenuController.RootType.Chara];
            ResetCharaRoot();

            menuController.HideUI();
            menuController.ShowRoot(MenuController.RootType.Chara);
            menuController.ShowGlobalWallpaper(true, "UI/wall/kaben07");

			// ユニバーサルメニュー化に伴い、出現演出を読込完了後に表示に変更
			TitleEffectManager.AddEffect("Gacha_Animation_B");
			// The first unit appears only from this callback, so the reveal starts when the effect
			// is ready, and the guard raised below is dropped at the same moment.
			AutoloadSingleton<TitleEffectManager>.Instance.AttachEvent(
				delegate(TitleEffectManager sender) {
					menuController.ShowUIGuard(false);
					AppearCharacter(mParam);
				}
		    );

			Sound.SoundManager.PlaySE("GS_GachaCast");
            // Clears the text and detail state so nothing from an earlier session shows before the
            // first unit.
            driver.SetParameter("Star", string.Empty);
            driver.SetParameter("Name", string.Empty);
            driver.SetParameter("DetailReady", false);
            menuController.ShowUIGuard(true);          // シェアなど再生を待たなければいけないもの見えないようにしておく

            // The share button stays hidden until Capture has taken the screenshot.
            shareButton.gameObject.SetActive(false);
            closeFlag = false;

            iconPlacement.SetActive(false);
            bgObj.SetActive(false);
            iconList = new System.Collections.Generic.List<PresentIconUnit>();
        }

        //===============================================
        // public
        //===============================================
        protected void AppearCharacter(GachaCastParam param)
        {
            // index points at the next unit to show and is advanced after AppearFX, so ShareGacha
            // reads index - 1 for the unit on screen.
            if (index < param.unitData.Length)
            {
                AppearFX(param.unitData[index]);
                index++;
                closeFlag = false;
            }
            else
            {
                // Past the last unit, draws of ten or fewer close at once. Larger draws show the
                // summary on the first extra call and close on the second. With 11 units, the
                // twelfth call shows the grid and the thirteenth closes.
                if(param.unitData.Length <= 10)
                {
                    closeFlag = true;
                }
                if (closeFlag == false)
                {
                    bgObj.SetActive(true);
                    ShowCharaOfEleven(param);
                    closeFlag = true;
                }
                else
                {
                    Close();
                }
            }
        }

        protected void ShowCharaOfEleven(GachaCastParam param)
        {
            driver.SetParameter("Star", string.Empty);
            driver.SetParameter("Name", "以上のキャラたちが\n仲間になりました");
            shareButton.gameObject.SetActive(false);

            iconPlacement.SetActive(true);
            // Grid step in local units. The first eight icons form two rows of four, and from the
            // ninth on, x is shifted by half a step. So i = 8 lands at (53, -212) and i = 10 at
            // (265, -212), which centres the last three icons of an 11-unit draw under the rows
            // above.
            float offsetScale = 106.0f;


            var prefab = AssetLoader.Load<GameObject>("Menu/Present/UnitIcon.prefab");

            for (int i = 0; i < param.unitData.Length; i++)
            {
                var iconObject = NGUITools.AddChild(iconPlacement, prefab);
                // Display data comes from the unit table by UnitID, not from the drawn record.
                var unit = Table.TableManager.GetUnitData(param.unitData[i].UnitID);

                var iconPath = Chara.Util.GetIconPath(unit.GraphicPath);
                
                var icon = iconObject.GetComponent<PresentIconUnit>();
                icon.iconTex_.mainTexture = Chara.UnitIconCache.GetIcon(iconPath, true);
                // Tags containing "Legendary", with Rarity 5 and Element "Fire", give the frame
                // "icon-character-legendary-gold" and the element "icon-element-red-gold".
                icon.frameSp_.spriteName = string.Format("icon-character-{0}-{1}", GetLegendaryTag(unit.Tags), GetFrameName(unit.Rarity));
                icon.rareSp_.spriteName = "None";
                icon.elementSp_.spriteName = string.Format("icon-element-{0}-{1}", GetElementName(unit.Element), GetFrameName(unit.Rarity));


                var pos = Vector3.zero;
                if (i < 8)
                {
                    pos = new Vector3((i % 4) * offsetScale, (i / 4) * -offsetScale, 0.0f);
                }
                else
                {
                    pos = new Vector3((i % 4) * offsetScale + offsetScale * 0.5f, (i / 4) * -offsetScale, 0.0f);
                }
                iconObject.transform.localPosition = pos;

                iconList.Add(icon);
            }
        }

        private string GetLegendaryTag(string inTag)
        {
            // A case-sensitive substring test over the whole tag string.
            if(inTag.IndexOf("Legendary") >= 0)
            {
                return "legendary";
            }
            return "normal";
        }

        private string GetRarity(int inRarityNum)
        {
            if (inRarityNum == 1)
            {
                return "c";
            }
            else if (inRarityNum == 2)
            {
                return "uc";
            }
            else if (inRarityNum == 3)
            {
                return "r";
            }
            else if (inRarityNum == 4)
            {
                return "hr";
            }
            else if (inRarityNum == 5)
            {
                return "sr";
            }
            else if (inRarityNum == 6)
            {
                return "pr";
            }
            else if (inRarityNum == 7)
            {
                return "cr";
            }
            return "None";
        }

        private string GetFrameName(int inRarityNum)
        {
            // Rarities pair up on a frame colour: 1-2 black, 3-4 silver, 5-6 gold, 7 rainbow;
            // anything else gives "none".
            if (inRarityNum == 1)
            {
                return "black";
            }
            else if (inRarityNum == 2)
            {
                return "black";
            }
            else if (inRarityNum == 3)
            {
                return "silver";
            }
            else if (inRarityNum == 4)
            {
                return "silver";
            }
            else if (inRarityNum == 5)
            {
                return "gold";
            }
            else if (inRarityNum == 6)
            {
                return "gold";
            }
            else if (inRarityNum == 7)
            {
                return "rainbow";
            }
            return "none";
        }

        private string GetElementName(string inElement)
        {
            // Maps the table's element names to the colour words used in sprite names; unknown or
            // differently cased names give "none".
            if(inElement == "Fire")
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

            return "none";
        }

        public void Close()
        {
            // Clears the summary grid and resets iconList so a later session starts empty, then
            // restores the main UI and pops this menu.
            foreach(Transform iconChild in iconPlacement.transform)
            {
                Destroy(iconChild.gameObject);
            }

            foreach(var icon in iconList)
            {
                Destroy(icon.gameObject);
            }

            iconList = new System.Collections.Generic.List<PresentIconUnit>();
            iconPlacement.SetActive(false);

            menuController.ShowUI();
            PopMenu();
        }


        protected void ResetCharaRoot()
        {
            // Only children with a UnitController are destroyed, and other objects under the root
            // stay. Looping by childCount works because Destroy takes effect at the end of the
            // frame, so the count does not change during the loop.
            for(int i = 0; i < charaRoot.transform.childCount; ++i)
            {

                var child = charaRoot.transform.GetChild(i);
                var unit = child.gameObject.GetComponent<Chara.UnitController>();

                if( unit != null )
                {
                    Destroy(child.gameObject);
                }
            }
        }

        protected void AppearFX(Data.UnitData unit)
        {
            var tableUnit = Table.TableManager.GetUnitData(unit.UnitID);

            var url = Chara.Util.GetPrefabPath(tableUnit.GetGraphicPath());
            // The star text repeats the symbol once per rarity point, so Rarity 3 gives three
            // stars.
            driver.SetParameter("Star", Chara.Util.RepeatString("★", tableUnit.Rarity));
            driver.SetParameter("Name", tableUnit.UnitName);
            driver.SetParameter("DetailReady", true);

			var prefab = Chara.UnitCache.GetUnit(url, true);

			var newUnit = Instantiate<GameObject>(prefab);

            currentCharacter = newUnit;
            newUnit.SetActive(true);
            newUnit.transform.parent = charaRoot.transform;
            // Placed slightly in front of the root, with rotation and scale copied from
            // charaPlacement so the model matches that marker.
            newUnit.transform.localPosition = new Vector3(0, 0, -0.5f);
            newUnit.transform.localRotation = charaPlacement.transform.localRotation;
            newUnit.transform.localScale = charaPlacement.transform.localScale;

            var controller = newUnit.GetComponent<Chara.UnitController>();
            controller.SetAnimationLoop(true);
            controller.SetAnimation("Idle", null);
            controller.SetForward(new Vector3(1.0f, 0.0f, 1.0f));

            // Rarity picks the effect and the sound: up to 2 is normal, 3-4 is rare, and 5-10 is
            // super rare; above 10, no effect or sound plays.
            if (tableUnit.Rarity <= 2)
            {
                TitleEffectManager.AddEffect("Gacha_Normal");
                Sound.SoundManager.PlaySE("JN_Item_Mini");
            }
            else if (tableUnit.Rarity <= 4)
            {
                TitleEffectManager.AddEffect("Gacha_Rare");
                Sound.SoundManager.PlaySE("JN_Item_Short");
            }
            else if (tableUnit.Rarity <= 10)
            {
                TitleEffectManager.AddEffect("Gacha_SuperRare");
                Sound.SoundManager.PlaySE("JN_Item_Short");
            }
            
            // Each reveal starts its own capture, so the share button returns after every unit.
            StartCoroutine(Capture());
        }

        /// <summary>
        /// 結果をキャプチャする.
        /// </summary>
        /// <returns>The capture.</returns>
        protected System.Collections.IEnumerator Capture()
        {
            // Waits half a second after the reveal starts before taking the shot.
            yield return new WaitForSeconds(0.5f);

            //ファイルのセーブ先が無いとダメ.
            if (!System.IO.Directory.Exists(Application.persistentDataPath))
            {
                System.IO.Directory.CreateDirectory(Application.persistentDataPath);
            }

            //ファイルをセーブ.
            Application.CaptureScreenshot(Common.Define.RareGachaCaptureFileName);
            shareButton.gameObject.SetActive(true);
        }

        public void ShareGacha()
        {
            // index - 1 is the unit on screen. The post text carries its rarity and name and
            // attaches the screenshot under persistentDataPath with the same file name that
            // Capture used.
            var tableUnit = Table.TableManager.GetUnitData(mParam.unitData[index - 1].UnitID);
            var path = Application.persistentDataPath + "/" + Common.Define.RareGachaCaptureFileName;
            var postString = string.Format("レア {0} ゲット! {1}", tableUnit.Rarity, tableUnit.UnitName);

            SocialConnector.Share(postString + " #ソウルナイツ #SoulKnights\r\n", "http://www.games.example/products/soulknights/", path);
        }

        public void Next()
        {
            // currentCharacter is the model from the last AppearFX; destroying it first keeps a
            // single model on the root at a time.
            if (currentCharacter != null)
            {
                Destroy(currentCharacter);
            }
            AppearCharacter(mParam);
        }
    }
}
