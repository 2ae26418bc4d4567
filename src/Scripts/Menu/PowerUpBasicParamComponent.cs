/*
 * Shows a unit's basic stats after a power-up next to the stats from before it. HP, attack, heal
 * and speed are recomputed from the unit master for both the current and the previous unit data,
 * then written to the base labels and to matching "Prev" labels. Each Prev label plays a highlight
 * animation when its value changed and a normal one when it did not. Evolution and limit break
 * values are filled alongside.
 */
using UnityEngine;
using Common;
using Data;
using Chara;
using Table;
namespace Menu
{
    /// <summary>
    /// 基本パラメーター.
    /// </summary>
    public class PowerUpBasicParamComponent : UnitDetailBasicParamComponent
    {
        // プレハブにて初期セットする
        public string HighlightAnimName = "";
        /// <summary>
        /// Animation names passed to AnimationDriver.Play; they stay empty unless set on the
        /// prefab.
        /// </summary>
        public string NormalAnimName = "";

        public UILabel labelUnitHPPrev;

        public UILabel labelUnitAtkPrev;

        public UILabel labelUnitHealPrev;

        public UILabel labelUnitSpdPrev;

        public UILabel labelUnitWeapon;

        public UILabel labelUnitWeaponMax;

        //現在のリロスセット数
        public UILabel labelUnitRebirth;

        public UILabel labelUnitRebirthMax;
        // 変更前のユーザーデータ
        protected Data.UnitData prevUnitData;

        /**
         * 変更前のユーザーデータをセットする
         * @param prevUnitData 変更前のユーザーデータ
         */
        public Data.UnitData PrevUnitData
        {
            get
            {
                return prevUnitData;
            }
            set
            {
                prevUnitData = value;

                // Every assignment redraws, using whatever unitData currently holds.
                Reload();
            }
        }

        /**
         * 表示を再構築する
         */
        protected override void Reload()
        {
            // Nothing is drawn until both current and previous data are present, so assigning only
            // one leaves the labels as they were.
            if (unitData == null || prevUnitData == null)
            {
                return;
            }

            // 現在のステータスに合わせて描画更新
            var master = TableManager.GetUnitData(unitData.UnitID);
            // Both sets of stats use the current unit's master; the UnitID of prevUnitData is not
            // consulted.
            if (master == null) return;
            

            // Each stat is derived from the master, the level and that stat's extra points; the
            // same formulas run below for the previous data, so the two columns compare like with
            // like.
            var param = Chara.Util.CalcUnitHp(master, unitData.UnitLv, unitData.HPExt);
            var atk = Chara.Util.CalcUnitAttack(master, unitData.UnitLv, unitData.AtkExt);
            var heal = Chara.Util.CalcUnitHeal(master, unitData.UnitLv, unitData.HealExt);
            var spd = Chara.Util.CalcUnitSpeed(master, unitData.UnitLv, unitData.SpdExt);
            
            if (labelUnitHP != null)
            {
                labelUnitHP.text = param.ToString();
            }
            
            if (labelUnitAtk != null)
            {
                labelUnitAtk.text = atk.ToString();
            }
            
            if (labelUnitHeal != null)
            {
                labelUnitHeal.text = heal.ToString();
            }
            
            if (labelUnitSpd != null)
            {
                labelUnitSpd.text = spd.ToString();
            }

            // Only level and extra points differ between the two calls, so any change in them
            // shows up as a stat difference.
            var prevParam = Chara.Util.CalcUnitHp(master, prevUnitData.UnitLv, prevUnitData.HPExt);
            var prevAtk = Chara.Util.CalcUnitAttack(master, prevUnitData.UnitLv, prevUnitData.AtkExt);
            var prevHeal = Chara.Util.CalcUnitHeal(master, prevUnitData.UnitLv, prevUnitData.HealExt);
            var prevSpd = Chara.Util.CalcUnitSpeed(master, prevUnitData.UnitLv, prevUnitData.SpdExt);

            if (labelUnitHPPrev != null)
            {
                labelUnitHPPrev.text = prevParam.ToString();
                Util.AnimationDriver aMain = labelUnitHPPrev.gameObject.GetComponent<Util.AnimationDriver>();
                if (aMain != null)
                {
                    // A changed stat is highlighted: HP 1200 now against 1150 before plays
                    // HighlightAnimName, and equal values play NormalAnimName.
                    if (param != prevParam)
                    {
                        aMain.Play(HighlightAnimName);
                    }
                    else
                    {
                        aMain.Play(NormalAnimName);
                    }
                }
            }
            
            if (labelUnitAtkPrev != null)
            {
                labelUnitAtkPrev.text = prevAtk.ToString();
                Util.AnimationDriver aMain = labelUnitAtkPrev.gameObject.GetComponent<Util.AnimationDriver>();
                if (aMain != null)
                {
                    if (atk != prevAtk)
                    {
                        aMain.Play(HighlightAnimName);
                    }
                    else
                    {
                        aMain.Play(NormalAnimName);
                    }
                }
            }
            
            if (labelUnitHealPrev != null)
            {
                labelUnitHealPrev.text = prevHeal.ToString();
                Util.AnimationDriver aMain = labelUnitHealPrev.gameObject.GetComponent<Util.AnimationDriver>();
                if (aMain != null)
                {
                    if (heal != prevHeal)
                    {
                        aMain.Play(HighlightAnimName);
                    }
                    else
                    {
                        aMain.Play(NormalAnimName);
                    }
                }
            }
            
            if (labelUnitSpdPrev != null)
            {
                labelUnitSpdPrev.text = prevSpd.ToString();
                Util.AnimationDriver aMain = labelUnitSpdPrev.gameObject.GetComponent<Util.AnimationDriver>();
                if (aMain != null)
                {
                    if (spd != prevSpd)
                    {
                        aMain.Play(HighlightAnimName);
                    }
                    else
                    {
                        aMain.Play(NormalAnimName);
                    }
                }
            }
            
            // 進化段階取得
            CalcCharaEvo evo = new CalcCharaEvo();
            // Evolution values come from the master alone, so they are never compared with the
            // previous data or highlighted.
            evo = Chara.Util.GetCalcCharaEvoMax(master);
            if (labelUnitWeaponMax != null)
            {
                labelUnitWeaponMax.text = evo.max.ToString();
            }
            if (labelUnitWeapon != null)
            {
                labelUnitWeapon.text = evo.count.ToString();
            }

            // 限界突破度合いを計算取得
            if (labelUnitRebirthMax != null)
            {
                // The limit break maximum also comes from the master alone.
                int maxPlus = Chara.Util.GetCalcCharaLimitBreakMax(master);
                labelUnitRebirthMax.text = maxPlus.ToString();
            }
            if (labelUnitRebirth != null)
            {
                // This label shows the previous limit break count (LvExt), and the highlight marks
                // that the current count differs.
                labelUnitRebirth.text = prevUnitData.LvExt.ToString();
                Util.AnimationDriver aMain = labelUnitRebirth.gameObject.GetComponent<Util.AnimationDriver>();
                if (aMain != null)
                {
                    if (prevUnitData.LvExt != unitData.LvExt)
                    {
                        aMain.Play(HighlightAnimName);
                    }
                    else
                    {
                        aMain.Play(NormalAnimName);
                    }
                }
                
            }

        }
        }
}
