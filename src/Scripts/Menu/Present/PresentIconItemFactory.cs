/*
 * Builds a present icon for an item ID. It looks up the item, clones the icon prefab, and sets the
 * icon sprite to the table's item ID, with no rarity mark and the normal item frame. The clone is
 * returned without a parent, for the caller to place.
 */
using System;
using System.Collections.Generic;	// Dictionary.
using Common;

namespace Menu
{

public class PresentIconItemFactory : AutoloadSingleton<PresentIconItemFactory>, IPresentIconFoctory
{
	public UnityEngine.GameObject iconPref_;

	public UnityEngine.GameObject Create(string id)
	{
		Table.ItemData item_data = Table.TableManager.GetItemData(id);

		UnityEngine.GameObject prefab = UnityEngine.Object.Instantiate(iconPref_) as UnityEngine.GameObject;
		ListComsumptionItemIcon icon = prefab.GetComponent<ListComsumptionItemIcon>();
		icon.itemIcon.spriteName = item_data.ItemID;
		icon.itemRare.spriteName = "None";
		icon.itemFrame.spriteName = "icon-item-normal";

		return prefab;
	}
}

} // namespace Menu
