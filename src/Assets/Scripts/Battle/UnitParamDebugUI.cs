/*
 * Shows a debug readout of one battle unit's stats in the first UILabel under this object, and can
 * fill that unit's skill points to their caps. SetUnit stores the unit and redraws at once.
 * OnSPMax writes each cap into the unit's current SP, redraws, and calls UIController.UpdateUnitSP
 * so the battle status cell shows the new SP, which needs SetUIController to have been called
 * first.
 */
using UnityEngine;
using Chara;

namespace Battle
{
    public class UnitParamDebugUI : MonoBehaviour {
        protected UIController uiController;
        protected UnitController unit;

        public void SetUIController(UIController ui)
        {
            this.uiController = ui;
        }

        public void SetUnit(UnitController _unit)
        {
            this.unit = _unit;
            this.RebuildUI();
        }

        /// <summary>
        /// Does nothing without a unit. Values in parentheses are the unit's base Data values
        /// beside its current ones, such as "Attack : 120(100)".
        /// </summary>
        public void RebuildUI()
        {
            if (this.unit != null)
            {
                string nl = System.Environment.NewLine;
                string str = string.Empty;
                str = "Name : " + this.unit.Data.UnitName_jp + nl;
                str += "UnitID : " + this.unit.Data.UnitID + nl;
                str += nl;
                str += "Lv : " + this.unit.Data.UnitLv + nl;
                str += "HP : " + this.unit.CurrentHP + "/" + this.unit.MaxHP + "(" + this.unit.Data.UnitHP + ")" + nl;
                str += "Attack : " + this.unit.Attack + "(" + this.unit.Data.UnitAttack + ")" + nl;
                str += "Heal : " + this.unit.Heal + "(" + this.unit.Data.UnitHeal + ")" + nl;
                str += "Speed : " + this.unit.Speed + "(" + this.unit.Data.UnitSpeed + ")" + nl;
                str += nl;
                str += "Element : " + this.unit.Data.Element + " | Rank : " + this.unit.Data.Rank + nl;
                str += "Type : " + this.unit.Data.Types + " | Cost : " + this.unit.Data.UnitCost + nl;
                str += nl;

                str += "FrontActionID : " + this.SA2Str(this.unit.Data.FrontAction) + nl;
                str += "MiddleActionID : " + this.SA2Str(this.unit.Data.MiddleAction) + nl;
                str += "BackActionID : " + this.SA2Str(this.unit.Data.BackAction) + nl;
                str += nl;

                // One line per SkillPoint2 entry, numbered from 1; CurrentSp2 is indexed in step,
                // so it must be at least as long.
                for (int i = 0; i < this.unit.Data.SkillPoint2.Length; i++)
                {
                    str += "SkillPoint" + (i + 1) + " : " + this.unit.LocalData.CurrentSp2[i] + "/" + this.unit.Data.SkillPoint2[i] + nl;
                }
                str += "SkillActionID : " + this.SA2Str(this.unit.Data.SkillAction) + nl;
                str += "LeaderSkill : " + this.unit.Data.LeaderSkill + nl;

                str += nl;
                str += "GraphicPath : " + this.unit.Data.GraphicPath + nl;

                UILabel label = this.gameObject.GetComponentInChildren<UILabel>();
                label.text = str;
            }
        }

        /// <summary>
        /// Joins the elements with ", ", so {"x","y"} gives "x, y" and a single element has no
        /// separator.
        /// </summary>
        protected string SA2Str(string[] sa)
        {
            string str = string.Empty;
            for (int j = 0; j < sa.Length; j++)
            {
                if (j != 0)
                {
                    str += ", ";
                }
                str += sa[j];
            }
            return str;
        }

        public void OnSPMax()
        {
            if (this.unit != null)
            {
                // Sets each current SP to its cap, element by element.
                for (int i = 0; i < this.unit.Data.SkillPoint2.Length; i++)
                {
                    this.unit.LocalData.CurrentSp2[i] = this.unit.Data.SkillPoint2[i];
                }
                this.RebuildUI();
                // uiController must have been set, or this throws NullReferenceException.
                this.uiController.UpdateUnitSP(this.unit);
            }
        }

    }
}
