using System;
using System.Text;
using UnityEngine;
using Table;

namespace Chara
{
    /// <summary>
    /// ユニット共通の計算と表示用の名前 (Item.Util のユニット版)
    /// </summary>
    public static class Util
    {
        // GraphicPath "dir/name" → "Character/dir/Icon/name" (CutinPathの "Character/dir/Cutin/name" と同じ並び)
        public static string CharaPath = "Character/";
        public static string DummyIconPath = CharaPath + "Dummy/Icon/Dummy";
        public static string DummyPrefabPath = CharaPath + "Dummy/Prefab/Dummy";

        // 同じ属性の素材で合成したときの経験値倍率 (%)
        const int SameElementExpRate = 150;

        public static string GetIconPath(string graphicPath)
        {
            return GetCharaPath(graphicPath, "Icon/");
        }

        public static string GetPrefabPath(string graphicPath)
        {
            return GetCharaPath(graphicPath, "Prefab/");
        }

        static string GetCharaPath(string graphicPath, string kind)
        {
            int pos = graphicPath.LastIndexOf('/') + 1;
            return CharaPath + graphicPath.Substring(0, pos) + kind + graphicPath.Substring(pos);
        }

        public static string GetLegendaryTag(string tags)
        {
            if (tags.IndexOf("Legendary") >= 0)
            {
                return "legendary";
            }
            return "normal";
        }

        public static string GetRarity(int rarity)
        {
            switch (rarity)
            {
            case 1: return "c";
            case 2: return "uc";
            case 3: return "r";
            case 4: return "hr";
            case 5: return "sr";
            case 6: return "pr";
            case 7: return "cr";
            }
            return "None";
        }

        public static string GetFrameName(int rarity)
        {
            switch (rarity)
            {
            case 1:
            case 2: return "black";
            case 3:
            case 4: return "silver";
            case 5:
            case 6: return "gold";
            case 7: return "rainbow";
            }
            return "none";
        }

        public static string GetElementName(string element)
        {
            switch (element)
            {
            case "Fire": return "red";
            case "Water": return "blue";
            case "Wood": return "green";
            case "Light": return "light";
            case "Dark": return "dark";
            }
            return "none";
        }

        public static string RepeatString(string str, int count)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                sb.Append(str);
            }
            return sb.ToString();
        }

        // HPゲージの色: 5割より上は緑、2割より上は橙、それ以下は赤
        public static UnityEngine.Color GetHpColor(float ratio)
        {
            if (ratio > 0.5f)
            {
                return global::Util.Color.HP.Health;
            }
            if (ratio > 0.2f)
            {
                return global::Util.Color.HP.Danger;
            }
            return global::Util.Color.HP.Deadly;
        }

        // ##### ステータス #####
        // テーブルには Lv1 の値 (HP/Attack/Heal/Speed) と LevelMax の値 (HpMax/AtkMax/HealMax/SpdMax) があり、
        // その間を直線で伸ばす (限界突破で LevelMax を超えた分も同じ伸び)。ext はユニットごとの加算値
        // (Data.UnitDetail の UnitBaseAttack + UnitExtAttack = UnitAttack と同じ足し算)。
        public static int CalcUnitHp(Table.UnitData unit, int lv, int ext)
        {
            return CalcParam(unit.HP, unit.HpMax, unit.LevelMax, lv) + ext;
        }

        public static int CalcUnitAttack(Table.UnitData unit, int lv, int ext)
        {
            return CalcParam(unit.Attack, unit.AtkMax, unit.LevelMax, lv) + ext;
        }

        public static int CalcUnitHeal(Table.UnitData unit, int lv, int ext)
        {
            return CalcParam(unit.Heal, unit.HealMax, unit.LevelMax, lv) + ext;
        }

        public static int CalcUnitSpeed(Table.UnitData unit, int lv, int ext)
        {
            return CalcParam(unit.Speed, unit.SpdMax, unit.LevelMax, lv) + ext;
        }

        static int CalcParam(int baseValue, int maxValue, int levelMax, int lv)
        {
            return baseValue + (maxValue - baseValue) * (lv - 1) / Mathf.Max(levelMax - 1, 1);
        }

        public static int[] GetSp2(Table.UnitData unit)
        {
            string[] sps = unit.GetSkillPoint2().Split("(), ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            int[] ret = new int[sps.Length];
            for (int i = 0; i < sps.Length; i++)
            {
                ret[i] = int.Parse(sps[i]);
            }
            return ret;
        }

        // ##### 経験値 #####
        // lv になるための累計経験値: Lv1 で 0、LevelMax で ExpTotal になる二次曲線 (LevelMax を超えても同じ曲線)
        public static int CalcExpFromLv(Table.UnitData unit, int lv)
        {
            if (lv <= 1)
            {
                return 0;
            }
            long n = lv - 1;
            long span = Mathf.Max(unit.LevelMax - 1, 1);
            return (int)(unit.ExpTotal * n * n / (span * span));
        }

        // 経験値 exp を得たときのレベル (LevelMax + LvExt で止まる)
        public static int GetNextLevel(Table.UnitData unit, Data.UnitData data, int exp)
        {
            int total = data.UnitExp + exp;
            int levelCap = unit.LevelMax + data.LvExt;
            int lv = data.UnitLv;
            while (lv < levelCap && CalcExpFromLv(unit, lv + 1) <= total)
            {
                lv++;
            }
            return lv;
        }

        // 素材にしたときの経験値: FusionExpBase + FusionExpRate * (Lv - 1)、同じ属性なら 1.5 倍
        public static int GetSynthExp(Data.UnitData material, Table.UnitData materialUnit, Table.UnitData targetUnit)
        {
            int exp = materialUnit.FusionExpBase + materialUnit.FusionExpRate * (material.UnitLv - 1);
            if (materialUnit.Element == targetUnit.Element)
            {
                exp = exp * SameElementExpRate / 100;
            }
            return exp;
        }

        // 合成費用: レアリティ表の Synthe × 対象のLv × 素材数
        public static int GetSynthGold(Table.UnitData targetUnit, int lv, int count)
        {
            RarityInfo rarity = TableManager.GetRarityInfo(targetUnit.Rarity.ToString());
            return rarity.Synthe * lv * count;
        }

        // 売却額: SellPrice × Lv
        public static int GetSellPrice(Data.UnitData unit)
        {
            Table.UnitData table = TableManager.GetUnitData(unit.UnitID);
            return table.SellPrice * unit.UnitLv;
        }

        // 限界突破の上限 (LvExt の最大値)
        public static int GetCalcCharaLimitBreakMax(Table.UnitData unit)
        {
            return unit.LevelLimit - unit.LevelMax;
        }

        // 進化段階: count = 進化前の段階数、max = 進化の系統の段階数 (EvolveTo をたどる)
        public static CalcCharaEvo GetCalcCharaEvoMax(Table.UnitData unit)
        {
            CalcCharaEvo evo = new CalcCharaEvo();
            string next = unit.GetEvolveTo();
            while (next != null)
            {
                evo.max++;
                next = TableManager.GetUnitData(next).GetEvolveTo();
            }

            Table.UnitData[] all = TableManager.GetUnitData();
            string current = unit.UnitID;
            bool found = true;
            while (found)
            {
                found = false;
                foreach (Table.UnitData before in all)
                {
                    if (before.GetEvolveTo() == current)
                    {
                        evo.count++;
                        current = before.UnitID;
                        found = true;
                        break;
                    }
                }
            }
            evo.max += evo.count;
            return evo;
        }
    }
}
