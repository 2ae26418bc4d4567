/*
 * Chooses the localization language from a fixed list of supported names, and maps it to a short
 * code and a sprite suffix. Any requested or system language not in the list is replaced by
 * English before it is assigned, so a language set through this class is always one of the
 * supported names. InitLocalization seeds the value from the device's system language. ShortLang,
 * GetSpriteSuffix and GetLocalizeString read the current value through Localization.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Common;

namespace Common
{
    public class LocalizeManager
    {
        /// <summary>
        /// GetLanguage returns this for any name not found in languages.
        /// </summary>
        protected static string defaultLanguage = "English";
        /// <summary>
        /// Array.IndexOf compares these names case-sensitively, so "Japanese" matches but
        /// "japanese" does not.
        /// </summary>
        protected static string[] languages = new string[] {
            "Japanese", "English",
        };

        /// <summary>
        ///  シートの言語と、短縮記号の言語リストを関連付けて管理。
        ///  左族(Key)には必ずLocalize.csのListに合わせての追加が必要
        ///  下記のコードを言語追加の必要な場所に挿入してください。
        ///  shortLangList.Add("Japanese", "jp");
        ///  shortLangList.Add("English", "en");
        ///  shortLangList.Add("Korean", "ko");
        ///  shortLangList.Add("Chinese", "cn");
        ///  shortLangList.Add("Traditional Chinese", "tc"); 
        /// </summary>
        protected static Dictionary<string, string> shortLangList = new Dictionary<string, string>();

        public static string ShortLang {
            get { return GetShortLang(LocalizationLang); }
        }
        public static List<string> ShortLangList {
            // Each call returns a new list. The list is empty until GetShortLang has run once and
            // filled the dictionary.
            get { return new List<string>(shortLangList.Values); }
        }

        /// <summary>
        ///  短縮記号での言語名を返します
        ///  ConfigFileのAtlasオブジェクトを指定するのに使用しています
        /// </summary>
        /// <returns>短縮記号での言語名</returns>
        protected static string GetShortLang(string indexKey) {
            // 初回のみなのでチェック
            if (shortLangList.Count <= 0) {
                // The dictionary is filled on the first lookup and only while it is empty, so the
                // two Add calls never meet a duplicate key.
                shortLangList.Add("Japanese", "jp");
                shortLangList.Add("English", "en");
            }

            if (shortLangList.ContainsKey(indexKey)) {
                return shortLangList[indexKey];
            }

            // An unknown name is logged and mapped to "en" instead of throwing.
            Debug.LogError("LocalizeManager : Not indexKey found.");
            return "en";
        }

        /// <summary>
        /// 言語取得
        /// </summary>
        /// <value></value>
        public static string LocalizationLang {
            get { return Localization.language; }
            set {
                // The value is normalized first, so setting "French" stores "English".
                Localization.language = GetLanguage(value);
            }
        }

        public static void InitLocalization() {
            Localization.language = Language;
        }

        public static string GetLocalizeString(string key) {
            string retkey = string.Empty;
            // A null or empty key skips Localization.Get and returns an empty string.
            if (!string.IsNullOrEmpty(key)) {
                retkey = Localization.Get(key);
            }
            return retkey;
        }

        /// <summary>
        /// システム言語をもとに適当なローカライズ言語を提供する
        /// ローカライズシート内に定義された言語を用いて返却していることに留意！
        /// Version....
        /// v1:初期対応 2014.05.14
        /// v2:ハードコーディング部分を整理 2014.05.29
        /// v3:短縮記号での言語設定を削除（短縮記号処理は個別スプライトで必要になるため後にSpriteManagerで設定使用しているのでここでは必要なくなった） 2014.06.02
        /// </summary>
        /// <value></value>
        protected static string Language {
            get {
                // SystemLanguage.ToString() gives names such as "Japanese", which GetLanguage
                // keeps; any other device language becomes English.
                return GetLanguage(Application.systemLanguage.ToString());
            }
        }

        /// <summary>
        /// GetLanguage
        /// </summary>
        /// <returns></returns>
        protected static string GetLanguage(string inLang) {
            string setLanguage = inLang;
            if (Array.IndexOf(languages, setLanguage) > -1) {
                return setLanguage;
            } else {
                return defaultLanguage;
            }
        }

        /// <summary>
        /// GetSpriteSuffix
        /// 個別スプライト用のサフィックスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetSpriteSuffix() {
            // Only English gets a suffix; Japanese uses the bare sprite name.
            if (LocalizationLang == "English") {
                return "_en";
            }
            return string.Empty;
        }
    }
}
