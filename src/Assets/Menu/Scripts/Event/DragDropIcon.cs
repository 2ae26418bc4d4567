/*
 * Extends the NGUI drag-drop item so that starting and releasing a drag notify a
 * FormationController, and so that a cloned drag copy carries this icon's InstanceID and button
 * colour. SetIconEnabled greys the icon out and, through the enabled flag, stops the controller
 * callbacks while the base drag handling still runs.
 */
using UnityEngine;

namespace Menu
{
	public class DragDropIcon : UIDragDropItem
	{
		public FormationController formationController;
		public string InstanceID { get; set; }

		public GameObject frameIcon;
		public GameObject rareIcon;
		public GameObject elementIcon;

		protected override void StartDragging()
		{
			if (!mDragging)
			{
				if (cloneOnDrag)
				{
					// The copy is added under the same parent and given this icon's local
					// transform, so it appears exactly where the original sits.
					GameObject go = NGUITools.AddChild(transform.parent.gameObject, gameObject);

					go.transform.localPosition = transform.localPosition;
					go.transform.localRotation = transform.localRotation;
					go.transform.localScale = transform.localScale;

                    UIButtonColor bc = go.GetComponent<UIButtonColor>();
                    if (bc != null)
                    {
                        bc.defaultColor = GetComponent<UIButtonColor>().defaultColor;
                    }

					// Handing the copy to the current touch makes it, not the original, follow the
					// pointer.
					UICamera.currentTouch.dragged = go;

					var dragIcon = go.GetComponent<DragDropIcon>();
					dragIcon.InstanceID = InstanceID;
					dragIcon.mDragging = true;
					// Start is called explicitly so the copy runs its setup before
					// OnDragDropStart, rather than waiting for Unity to call it later.
					dragIcon.Start();
					dragIcon.OnDragDropStart();

					
				}
				else
				{
					mDragging = true;
					OnDragDropStart();
				}
			}
		}

		protected override void OnDragDropStart()
		{
			// Disabled icons skip the formation callbacks but still run the base handling.
			if (enabled){
				formationController.OnDragIconBegin(this);
			}
			base.OnDragDropStart ();
		}
		
		protected override void OnDragDropRelease(GameObject surface)
		{
			if (enabled){
				formationController.OnDragIconEnd();
			}
			base.OnDragDropRelease(surface);
		}

		public void SetIconEnabled(bool enabled)
		{
			this.enabled = enabled;
			// White restores the sprite and the child texture; 0.5 grey marks the icon as
			// unavailable.
			if (enabled) {
				gameObject.GetComponent<UISprite>().color = new Color (1, 1, 1);
				gameObject.GetComponentInChildren<UITexture>().color = new Color (1, 1, 1);
			} else {
				gameObject.GetComponent<UISprite>().color = new Color (0.5f, 0.5f, 0.5f);
				gameObject.GetComponentInChildren<UITexture>().color = new Color (0.5f, 0.5f, 0.5f);
			}
		}
	}
}
