/*
 * Builds a present icon for a unit ID. It clones the icon prefab, looks up the unit and loads its
 * icon texture. It then names the frame, rarity and element sprites from the unit's tags, rarity
 * and element, using the private helpers to map each value to its part of a sprite name.
 */
using System;
using System.Collections.Generic;	// Dictionary.
using Common;

namespace Menu
{
public class PresentIconUnit : PresentIconFrame
{
	public UISprite rareSp_;
	public UISprite elementSp_;
}

public class PresentIconUnitFactory : AutoloadSingleton<PresentIconUnitFactory>, IPresentIconFoctory
{
	public UnityEngine.GameObject iconPref_;

	public UnityEngine.GameObject Create(string id)
	{
		UnityEngine.GameObject prefab = UnityEngine.Object.Instantiate(iconPref_) as UnityEngine.GameObject;

		Table.UnitData unit_data = Table.TableManager.GetUnitData(id);
		string unit_graphic_path = Chara.Util.GetIconPath(unit_data.GraphicPath);

		PresentIconUnit icon = prefab.GetComponent<PresentIconUnit>();
		// For example, tags containing "Legendary", rarity 5 and element "Fire" give
		// "icon-character-legendary-gold", "icon-rarity-5" and "icon-element-red-gold".
		icon.iconTex_.mainTexture = Chara.UnitIconCache.GetIcon(unit_graphic_path);

		// UnitListのプレハブ参照
		icon.frameSp_.spriteName = string.Format("icon-character-{0}-{1}", GetLegendaryTag(unit_data.Tags), GetFrameName(unit_data.Rarity));
		icon.rareSp_.spriteName = string.Format("icon-rarity-{0}", unit_data.Rarity.ToString());
		icon.elementSp_.spriteName = string.Format("icon-element-{0}-{1}", GetElementName(unit_data.Element), GetFrameName(unit_data.Rarity));

		return prefab;
	}

	private string GetLegendaryTag(string inTag)
	{
		// A tag string containing "Legendary" anywhere selects the legendary frame; any other tag
		// string gives normal.
		if (inTag.IndexOf("Legendary") >= 0)
		{
			return "legendary";
		}
		else
		{
			return "normal";
		}
	}

	private string GetRarity(int inRarityNum)
	{
		if (inRarityNum == 1) {
			return "c";
		} else if (inRarityNum == 2) {
			return "uc";
		} else if (inRarityNum == 3) {
			return "r";
		} else if (inRarityNum == 4) {
			return "hr";
		} else if (inRarityNum == 5) {
			return "sr";
		} else if(inRarityNum == 6) {
			return "pr";
		} else if (inRarityNum == 7) {
			return "cr";
		} else {
			return "None";
		}
	}

	/// <summary>
	/// Rarities pair up into frame colours: 1-2 black, 3-4 silver, 5-6 gold, 7 rainbow, and
	/// anything else none.
	/// </summary>
	private string GetFrameName(int inRarityNum)
	{
		if (inRarityNum == 1) {
			return "black";
		} else if (inRarityNum == 2) {
			return "black";
		} else if (inRarityNum == 3) {
			return "silver";
		} else if (inRarityNum == 4) {
			return "silver";
		} else if (inRarityNum == 5) {
			return "gold";
		} else if(inRarityNum == 6) {
			return "gold";
		} else if (inRarityNum == 7) {
			return "rainbow";
		} else {
			return "none";
		}
	}

	/// <summary>
	/// Unlisted elements map to "none".
	/// </summary>
	private string GetElementName(string inElement)
	{
		if (inElement == "Fire") {
			return "red";
		} else if (inElement == "Water") {
			return "blue";
		} else if (inElement == "Wood") {
			return "green";
		} else if(inElement == "Light") {
			return "light";
		} else if (inElement == "Dark") {
			return "dark";
		} else {
			return "none";
		}
	}
}

} // namespace Menu
