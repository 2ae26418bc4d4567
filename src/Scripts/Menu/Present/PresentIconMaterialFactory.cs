/*
 * Builds a present icon for a material ID. It clones the icon prefab, looks up the material, loads
 * its texture from the item icon cache, and sets a normal item frame with no rarity mark.
 * PresentIconMaterial adds the rarity sprite that the factory fills in.
 */
using System;
using System.Collections.Generic;	// Dictionary.
using Common;

namespace Menu
{
public class PresentIconMaterial : PresentIconFrame
{
	public UISprite rareSp_;
}

public class PresentIconMaterialFactory : AutoloadSingleton<PresentIconMaterialFactory>, IPresentIconFoctory
{
	public UnityEngine.GameObject iconPref_;

	protected readonly string itemDir = "Item/"; 

	public UnityEngine.GameObject Create(string id)
	{
		UnityEngine.GameObject prefab = UnityEngine.Object.Instantiate(iconPref_) as UnityEngine.GameObject;

		Table.MaterialData material_data = Table.TableManager.GetMaterialData(id);
		// The texture path is "Item/" plus the table's graphic path.
		string material_graphic_path = itemDir + material_data.GraphicPath;

		PresentIconMaterial icon = prefab.GetComponent<PresentIconMaterial>();
		icon.iconTex_.mainTexture = Item.ItemIconCache.GetIcon(material_graphic_path);

		// UnitListのプレハブ参照
		icon.frameSp_.spriteName = string.Format("icon-item-normal", material_data.Rarity);
		icon.rareSp_.spriteName = "None";

		return prefab;
	}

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
}

} // namespace Menu
