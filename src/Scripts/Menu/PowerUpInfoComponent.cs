/*
 * Shows a unit's name, level, level cap and experience progress after a power-up, together with
 * the state from before it. Reload reads the unit master and treats CalcExpFromLv as the
 * experience threshold of a level. It fills the current labels and bar, then the "Prev" labels and
 * bar. Each Prev widget plays a highlight animation when its underlying value changed. UnitRetExp
 * is added to the previous experience for the remaining-experience label and the fill.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Common;
using Data;
using Chara;
using Table;
namespace Menu
{
    /// <summary>
    /// ユニット詳細画面のユニット情報を更新するコンポーネント.
    /// </summary>
    public class PowerUpInfoComponent : MonoBehaviour
    {
        /**
         * ユニット名ラベル
         */
        public UILabel labelUnitName;

        /**
         * アップ時に参照するユニット名ラベル
         */
        public UILabel labelUnitNamePrev;

        /**
         * ユニットレベルラベル
         */
        public UILabel labelUnitLevel;

        /**
         * ユニット最大レベルラベル
         */
        public UILabel labelUnitLevelMax;

        /**
         * アップ時に参照するユニット最大レベルラベル
         */
        public UILabel labelUnitLevelMaxPrev;

        /**
         * アップ時に参照するユニットレベルラベル
         */
        public UILabel labelUnitLevelPrev;

        /**
         * 次のレベルまでの経験値ラベル
         */
        public UILabel labelUnitNextExp;

        /**
         * 次のレベルまでの経験値ラベル
         */
        public UILabel labelUnitNextExpPrev;

        /**
         * 属性アイコン
         */
        public UISprite spriteElementType;

        /**
         * ランクアイコンスプライト
         */
        public UISprite spriteUnitRarity;

        /**
         * ユニット経験値バーウィジェット
         */
        public UIWidget unitExpBar;

        /**
         * アップ時に更新するユニット経験値バーウィジェット
         */
        public UIWidget unitExpBarPrev;

        /**
         * ユニット経験値バー
         */
        public UISprite unitExpBarSp;
        // プレハブにて初期セットする
        public string HighlightAnimName = "";
        /// <summary>
        /// Animation names handed to AnimationDriver.Play on the Prev widgets; they stay empty
        /// unless set on the prefab.
        /// </summary>
        public string NormalAnimName = "";
        
        public int UnitRetExp
        {
            get
            {
                return unitRetExp;
            }
            set
            {
                // Setting this does not redraw; it is read on the next Reload, so assign it before
                // UnitData or PrevUnitData.
                unitRetExp = value;
            }
        }


        // ユニット経験値
        protected int unitRetExp;
        
        // 現在のユニットデータ
        protected Data.UnitData unitData;

        // 前のユニットデータ
        protected Data.UnitData unitDataPrev;

        /**
         * ユニットデータをセットする
         * @param unitData ユニットデータ
         */
        public Data.UnitData UnitData
        {
            get
            {
                return unitData;
            }
            set
            {
                unitData = value;

                // Redraws on every assignment, but draws nothing until PrevUnitData is also set.
                Reload();
                }
            }

        /**
         * 前のユニットデータをセットする
         * @param unitData ユニットデータ
         */
        public Data.UnitData PrevUnitData
        {
            get
            {
                return unitDataPrev;
            }
            set
            {
                unitDataPrev = value;

                Reload();
                }
            }
    
        /**
         * 表示を再構築する
         */
        protected void Reload()
        {
            // Both data sets are required, so UnitData and PrevUnitData can be assigned in either
            // order, and the second assignment produces the draw.
            if (unitData == null || unitDataPrev == null)
            {
                return;
            }

            // 現在のステータスに合わせて描画更新
            var master = TableManager.GetUnitData(unitData.UnitID);
            if (master == null) return;
            
            // These thresholds bracket the current level and the previous level: the experience at
            // the start of each level and at the start of the next one.
            int curExpFromLv = Chara.Util.CalcExpFromLv(master, unitData.UnitLv);

            int nextExpFromLv = Chara.Util.CalcExpFromLv(master, unitData.UnitLv + 1);

            int curExpFromLvPrev = Chara.Util.CalcExpFromLv(master, unitDataPrev.UnitLv);
            
            int nextExpFromLvPrev = Chara.Util.CalcExpFromLv(master, unitDataPrev.UnitLv + 1);

            if (labelUnitName != null)
            {
                labelUnitName.text = master.UnitName;
            }
            
            if (labelUnitLevel != null)
            {
                labelUnitLevel.text = unitData.UnitLv.ToString();
            }
            
            if (labelUnitLevelMax != null)
            {
                // The cap is the master level limit plus the unit's level extension, so LevelMax
                // 50 with LvExt 5 shows 55.
                labelUnitLevelMax.text = (master.LevelMax +  unitData.LvExt).ToString();
            }

            if (labelUnitNextExp != null)
            {
                // At or above the cap no next threshold applies, so a fixed "MaxLv!" replaces the
                // number.
                if (unitData.UnitLv >= master.LevelMax + unitData.LvExt)
                {
                    labelUnitNextExp.text = "MaxLv!";
                }
                else
                {
                    // Remaining experience: a next threshold of 500 with UnitExp 420 shows 80.
                    labelUnitNextExp.text = (nextExpFromLv - unitData.UnitExp).ToString();
                }
            }

            if (unitExpBarSp != null)
            {
                float ratio = 1.0f;
                // The cap test uses the current data, while the fill below uses the previous data
                // plus UnitRetExp.
                if (unitData.UnitLv >= master.LevelMax + unitData.LvExt)
                {
                    ratio = 1.0f;
                }
                else
                {
                    // Reaching the previous level's next threshold fills the bar completely, which
                    // keeps the fill at or below 1.
                    if (nextExpFromLvPrev <= unitDataPrev.UnitExp+unitRetExp)
                    {
                        ratio = 1.0f;
                    }
                    else
                    {
                        // Progress within the previous level: thresholds 200 and 500 with previous
                        // exp 250 and UnitRetExp 50 give (300-200)/(500-200), about 0.33.
                        ratio = (float) (unitDataPrev.UnitExp + unitRetExp - curExpFromLvPrev) /
                                (float) (nextExpFromLvPrev - curExpFromLvPrev);
                    }
                }              
                unitExpBarSp.fillAmount = ratio;
            }

            if (spriteElementType != null)
            {
                // Sprite names are built by concatenation, "Icon_" + Element + "01" here and "rea"
                // + rarity below, and must exist under those names.
                spriteElementType.spriteName = "Icon_"+master.Element+"01";
            }
            
            if (spriteUnitRarity != null)
            {
                spriteUnitRarity.spriteName = "rea" + master.GetRarity().ToString();
            }
            
            int   expNextFromLv = Chara.Util.CalcExpFromLv(master, unitDataPrev.UnitLv + 1);

            if (labelUnitNamePrev != null)
            {
                labelUnitNamePrev.text = master.UnitName;
            }
            if (labelUnitLevelPrev != null)
            {
                labelUnitLevelPrev.text = unitDataPrev.UnitLv.ToString();
                Util.AnimationDriver aMain = labelUnitLevelPrev.gameObject.GetComponent<Util.AnimationDriver>();
                if (aMain != null)
                {
                    if (unitData.UnitLv != unitDataPrev.UnitLv)
                    {
                        aMain.Play(HighlightAnimName);
                    }
                    else
                    {
                        aMain.Play(NormalAnimName);
                    }
                }
            }
            
            if (labelUnitLevelMaxPrev != null)
            {
                labelUnitLevelMaxPrev.text = (master.LevelMax +  unitDataPrev.LvExt).ToString();
                Util.AnimationDriver aMain = labelUnitLevelMaxPrev.gameObject.GetComponent<Util.AnimationDriver>();
                if (aMain != null)
                {
                    if (unitData.LvExt != unitDataPrev.LvExt)
                    {
                        aMain.Play(HighlightAnimName);
                    }
                    else
                    {
                        aMain.Play(NormalAnimName);
                    }
                }
            }
            
            if (labelUnitNextExpPrev != null)
            {
                if (unitDataPrev.UnitLv >= master.LevelMax + unitDataPrev.LvExt)
                {
                    labelUnitNextExpPrev.text = "MaxLv!";
                }
                else
                {
                    // Remaining experience from the previous state including UnitRetExp, formatted
                    // with commas; a result at or below zero shows "0".
                    labelUnitNextExpPrev.text = GetCommaNum(expNextFromLv - (unitDataPrev.UnitExp + unitRetExp));
                }
                Util.AnimationDriver aMain = labelUnitNextExpPrev.gameObject.GetComponent<Util.AnimationDriver>();
                if (aMain != null)
                {
                    if (unitData.UnitExp != unitDataPrev.UnitExp)
                    {
                        aMain.Play(HighlightAnimName);
                    }
                    else
                    {
                        aMain.Play(NormalAnimName);
                    }
                }
            }
            
            if (unitExpBarPrev != null)
            {
                float ratio = 1.0f;

                // This cap test combines the current level with the previous level extension.
                if (unitData.UnitLv >= master.LevelMax + unitDataPrev.LvExt)
                {
                    ratio = 1.0f;
                }
                else
                {
                    int denominator = nextExpFromLv - curExpFromLv;
                    // Places the previous experience within the current level's thresholds, so 200
                    // and 500 with previous exp 350 give 0.5. Both operands are floats, so equal
                    // thresholds give infinity or NaN instead of throwing.
                    ratio = (float)(unitDataPrev.UnitExp - curExpFromLv) / (float)denominator;
                }
                
                // なんでか知らないけどここが溢れるので・・・
                if (ratio > 1.0f)
                {
                    ratio = 1.0f;
                }
                // Progress is shown by the x scale of this widget rather than by a fill amount.
                unitExpBarPrev.transform.localScale = new Vector3(ratio, 1, 1);
                Util.AnimationDriver aMain = unitExpBarPrev.gameObject.GetComponent<Util.AnimationDriver>();
                if (aMain != null)
                {
                    if (unitData.UnitExp != unitDataPrev.UnitExp)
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
        /// <summary>
        /// カンマ挿入式の数字表示
        /// </summary>
        /// <param name="Val">値</param>
        private string GetCommaNum(int Val)
        {
            // Zero and negative values both show "0".
            if(Val <= 0)
            {
                return "0";
            }
            
            string strNumber = Val.ToString();
            // 文字列を文字の配列に変換する
            char[] buffer = strNumber.ToCharArray();
            // 配列にしたらリストにして、あとあとのため逆順に扱う
            List<char> listBuffer = new List<char>();
            foreach(char strNum in buffer)
            {
                listBuffer.Add(strNum);
            }
            // リストを逆順に入替
            listBuffer.Reverse();
            // ソートした文字列を入れるリスト
            List<char> listValue = new List<char>();
            // ３個ごとに文字列＋“，”で格納
            int  iCut = 0;
            // iCut rises with i on every pass, so a comma follows each third digit from the right
            // unless that digit is the last. 1234567 reversed is 7654321, and commas after
            // positions 2 and 5 give 765,432,1, which reversed reads 1,234,567; 123 gets no comma.
            for( int i = 0; i < listBuffer.Count; i++)
            {
                // とりあえず数を格納
                listValue.Add(listBuffer[i]);
                // カンマ置換以下は飛ばす
                if(!(iCut%3==2 && i!=listBuffer.Count-1 && i%3!=1 ))
                {
                    iCut++;
                    continue;
                }
                // カンマをいれる
                listValue.Add(',');
                iCut++;
            }
            // 並びが反転しているのでもう一度入れ替え
            listValue.Reverse();
            
            return new string(listValue.ToArray());
        }

    }
}
