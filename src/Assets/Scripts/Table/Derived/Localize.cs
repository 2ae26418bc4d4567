/*
 * Reads the column named after the device's system language when that is Japanese or English, and
 * otherwise reads the Japanese column. It returns that row's text, empty when the column is
 * absent.
 */
using System;

using UnityEngine;

namespace Table
{
	public class Localize : CsvObjWrapper
	{
		protected string[] languages = new string[]{"Japanese", "English"};
		public Localize(CsvObject csv) : base(csv)
		{
		}

		protected static string defaultLanguage = "Japanese";
		protected string GetDeviceLanguage()
		{
			string lang = Application.systemLanguage.ToString();
			if (System.Array.IndexOf(languages, lang) > -1) {
				return lang;
			}
			return defaultLanguage;
		}
		
		public string GetLocalizedString()
		{
			return csvObject.GetValue(GetDeviceLanguage());
		}
	}
}
