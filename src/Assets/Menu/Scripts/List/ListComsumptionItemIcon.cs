/*
 * Holds the icon, frame and rarity sprites of an item icon.
 */
using UnityEngine;

namespace Menu
{
    public class ListComsumptionItemIcon : MonoBehaviour
    {
		public UISprite itemIcon;
		public UISprite itemFrame;
		public UISprite itemRare;
    }
}
