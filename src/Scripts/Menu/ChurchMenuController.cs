/*
 * On the first GUI pass after Init, builds one button per boss experience segment from a prefab
 * and labels each with the area number and segment index. A chosen button's value is routed back
 * to the menu controller as a boss experience request.
 */
using UnityEngine;
using System;
using Common;
namespace Menu
{
    public class ChurchMenuController : SubMenuController
    {
        public GameObject gridPanel;
        public GameObject setExpButton;
        protected bool rebuildUI;
    
        public override void Init(SubMenuParam param)
        {
            rebuildUI = true;
        }

        public void OnGUI()
        {
            if (rebuildUI)
            {
                // Destroy is deferred to the end of the frame, so the children stay in place and
                // indexing by childCount is stable during this loop.
                for (int i = 0; i < gridPanel.transform.childCount; ++i)
                {
                    Transform t = gridPanel.transform.GetChild(i);
                    UnityEngine.Object.Destroy(t.gameObject);
                }

                
                string[] strs = menuController.UserData.MapAreaID.Split("-".ToCharArray());
                int areaNumber = 1;
                if (strs.Length>1)
                {
                    // The area number is the part after the first dash, so "3-5" gives 5; with no
                    // dash it stays 1. A non-numeric part makes int.Parse throw.
                    areaNumber = int.Parse(strs[1]);
                }
                for( int i = 0; i < menuController.BossExpSegments.Count; ++ i)
                {
                    GameObject obj = NGUITools.AddChild(gridPanel, setExpButton);
                    UILabel l = obj.GetComponentInChildren<UILabel>();
                    if (l != null)
                    {
                        string fmt = LocalizeManager.GetLocalizeString("UILabel_church_area_change");
                        l.text = string.Format(fmt, areaNumber,i+1);
                    }
                    SetExpButton setExp = obj.GetComponent<SetExpButton>();
                    if (setExp)
                    {
                        // Each button starts just past the previous segment's bound, so segments
                        // [100, 300] give buttons with 0 and 101.
                        int bossExp = i<=0?0:menuController.BossExpSegments[i-1]+1;
                        setExp.bossExp = bossExp;
                        setExp.church = this;
                    }
                }

                UIGrid grid = gridPanel.GetComponent<UIGrid>();
                if (grid != null)
                {
                    grid.repositionNow = true;
                }

                // OnGUI can run several times per frame; clearing the flag makes the rebuild
                // happen once per Init.
                rebuildUI = false;
            }
        }

        public void SetBossExp(int bossExp)
        {
            menuController.SetBossExpRequest(bossExp);
        }
    
    }
    
}
