/*
 * Lists the map areas the user has unlocked as buttons and moves the user to the area they tap.
 * RebuildUI runs from both Start and Init and rebuilds the grid from the area table, filtered by
 * user flags. ChangeArea saves the user data and, once the save completes, reports the move and
 * reloads the Menu scene.
 */
using UnityEngine;
using Data;

namespace Menu
{
    public class MoveMapController : SubMenuController
    {
        public UIGrid grid;
        public GameObject buttonItem;

        void Start()
        {
            RebuildUI();
        }

        public override void Init(SubMenuParam param)
        {
            RebuildUI();
        }

        protected void RebuildUI()
        {
            // Each child is detached before the deferred Destroy so the grid reposition ignores
            // the old buttons.
            foreach (Transform child in grid.GetChildList())
            {
                child.parent = null;
                Destroy(child.gameObject);
            }

            var areaTable = Table.TableManager.GetAreaData();
            if (areaTable != null)
            {
                foreach (var a in areaTable)
                {
                    // エリアを活性にするフラグをチェック
                    UserFlagData flag = menuController.LoginData.UserFlag.GetFlag(a.AppearFlagID, 0);
                    if (!flag.Check(a.AppearFlagValue))
                    {
                        continue;
                    }

                    GameObject listButton = NGUITools.AddChild(grid.gameObject, buttonItem);
                    if (listButton != null)
                    {
                        var btn = listButton.GetComponent<ListButtonItemController>();
                        if (btn != null)
                        {
                            // The handler reads the tapped button's valueString, which is set to
                            // MapAreaID just below.
                            btn.OnTapEvent += (ListButtonItemController sender) =>
                            {
                                ChangeArea(sender.valueString);
                            };
                            btn.SetLabel(a.Name);
                            btn.valueString = a.MapAreaID;
                        }
                    }
                }
            }
            grid.repositionNow = true;
           
        }

        protected void ChangeArea(string mapAreaID)
        {
            var user = menuController.LoginData;
            var currentArea = Table.TableManager.GetAreaData(user.UserData.MapAreaID);
            var changeArea = Table.TableManager.GetAreaData(mapAreaID);

            if (user != null && changeArea != null)
            {
                menuController.ShowUIGuard(true);

                // The music changes only when the target area's field BGM differs from the current
                // area's.
                if(changeArea.FieldBGM != currentArea.FieldBGM)
                {
                    Sound.SoundManager.PlayBGM(changeArea.FieldBGM,2.0f,0);
                }

                menuController.userDataController.ResetSP();
                // The move report, the "FieldMoved" transfer data and the scene load all wait for
                // the save, which includes the SP reset, to finish.
                menuController.userDataController.Save(() =>
                {
                    Network.LoginController.MoveArea(user.UserData, mapAreaID);
                    LoadingController.SetTransferData("FieldMoved");
                    LoadingController.LoadLevel("Menu", LoadingController.LoadingOption.Default);
                });
            }          
        }
    }
}
