using System;
using System.Collections.Generic;
using Common;
using Table;

namespace Util
{
    /// <summary>
    /// プレゼント文字列 "(Item:id:n)(Unit:id:lv)(Crystal:n)" の表示用テキスト
    /// (区切りの "," も可。種類: Item, Material, Unit, Crystal, Gold, FP, BP, RP)
    /// </summary>
    public static class Presents
    {
        // 1件ずつ改行で並べる
        public static string ToString(string presents)
        {
            return string.Join("\n", GetTexts(presents).ToArray());
        }

        // 最初の1件と残りの件数 (例 "Crystal x5 +2")
        public static string ToShortString(string presents)
        {
            List<string> texts = GetTexts(presents);
            if (texts.Count == 0)
            {
                return string.Empty;
            }
            if (texts.Count == 1)
            {
                return texts[0];
            }
            return string.Format("{0} +{1}", texts[0], texts.Count - 1);
        }

        static List<string> GetTexts(string presents)
        {
            List<string> texts = new List<string>();
            if (presents == null)
            {
                return texts;
            }
            foreach (string present in presents.Split("(),".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                texts.Add(GetText(present.Trim().Split(':')));
            }
            return texts;
        }

        static string GetText(string[] p)
        {
            string value = p.Length > 1 ? p[1] : string.Empty;
            string num = p.Length > 2 ? p[2] : "1";
            switch (p[0])
            {
            case "Item":
                ItemData item = TableManager.GetItemData(value);
                return string.Format("{0} x{1}", item != null ? item.Name : value, num);
            case "Material":
                MaterialData material = TableManager.GetMaterialData(value);
                return string.Format("{0} x{1}", material != null ? material.Name : value, num);
            case "Unit":
                string unitName = TableManager.GetUnitData(value).UnitName;
                if (p.Length > 2)
                {
                    return string.Format("{0} Lv.{1}", unitName, p[2]);
                }
                return unitName;
            case "Crystal":
                return string.Format(LocalizeManager.GetLocalizeString("SysMsg_LoginBonus_CrystalNum"), LocalizeManager.GetLocalizeString("SysMsg_LoginBonus_Crystal"), value);
            case "Gold":
                return value + "G";
            case "FP":
            case "BP":
            case "RP":
                return value + " " + p[0];
            }
            return string.Join(":", p);
        }
    }
}
