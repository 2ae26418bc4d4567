/*
 * Lists the user's dungeon events. Init only sets a flag; the next OnGUI call rebuilds the table
 * once, destroying old rows and adding one item per Dungeon event with a name, then an optional
 * empty item at the end.
 */
using UnityEngine;
using Data;

namespace Menu
{
	public class EventListController : SubMenuController
	{
		public UITable uiTable;
		public GameObject eventItemPrefab;
		public GameObject emptyItemPrefab;
	
		/// <summary>
		/// Defers the rebuild from Init to the next OnGUI call; cleared right after the rebuild so
		/// it runs once per Init.
		/// </summary>
		protected bool rebuildUI = false;

		public override void Init(SubMenuParam param)
		{
			rebuildUI = true;
		}

		private void OnGUI()
		{
			if(rebuildUI)
			{
				RebuildUI();
				rebuildUI = false;
			}
		}

		protected void RebuildUI()
		{
			int i;
			Transform item;
			// Destroy takes effect at the end of the frame, so childCount and the indices stay
			// stable while this loop runs.
			for(i = 0; i < uiTable.transform.childCount; ++i)
			{
				item = uiTable.transform.GetChild(i);
				Destroy(item.gameObject);
			}
			
			foreach(EventData event_info in menuController.UserData.Events.items)
			{
				// Only events in the "Dungeon" category with a non-empty name get a row.
				if(event_info.Category == "Dungeon" && event_info.Name!="")
				{
					GameObject container = NGUITools.AddChild(uiTable.gameObject, eventItemPrefab);
					ListEventItemController info = container.GetComponent<ListEventItemController>();
					info.Init(menuController, event_info);
				}
			}
			// The empty item is added last, after all event rows.
			if(emptyItemPrefab != null)
			{
				NGUITools.AddChild(uiTable.gameObject, emptyItemPrefab);
			}

			uiTable.repositionNow = true;
		}
	}
}
