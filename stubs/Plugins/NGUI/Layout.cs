// Stands in for NGUI's layout classes: UIGrid, UITable, UIScrollView, UIDragScrollView, SpringPanel (children placed in localPositions, scrolling moves the panel).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal, Vertical,
	}

	public enum Sorting
	{
		None, Alphabetic, Horizontal, Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	// Set to lay the children out on the next frame.
	public bool repositionNow = false;

	// The children to lay out, in layout order.
	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (!hideInactive || child.gameObject.activeSelf)
			{
				list.Add(child);
			}
		}
		if (sorting == Sorting.Alphabetic)
		{
			list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		}
		else if (sorting == Sorting.Horizontal)
		{
			list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		}
		else if (sorting == Sorting.Vertical)
		{
			list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		}
		return list;
	}

	// Cells of cellWidth x cellHeight from the top left, maxPerLine to a line (0: one line).
	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		for (int i = 0; i < list.Count; i++)
		{
			int line = maxPerLine > 0 ? i / maxPerLine : 0;
			int pos = maxPerLine > 0 ? i % maxPerLine : i;
			float z = list[i].localPosition.z;
			list[i].localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * pos, -cellHeight * line, z)
				: new Vector3(cellWidth * line, -cellHeight * pos, z);
		}
	}

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void Update()
	{
		if (repositionNow)
		{
			Reposition();
		}
	}
}

public class UITable : MonoBehaviour
{
	public enum Direction
	{
		Down, Up,
	}

	public enum Sorting
	{
		None, Alphabetic,
	}

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public bool hideInactive = true;
	public Vector2 padding = Vector2.zero;
	// Set to lay the children out on the next frame.
	public bool repositionNow = false;

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (!hideInactive || child.gameObject.activeSelf)
			{
				list.Add(child);
			}
		}
		if (sorting == Sorting.Alphabetic)
		{
			list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		}
		return list;
	}

	// Rows of `columns` cells (0: one row); a cell is as large as its child's widget plus the padding on each side.
	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int cols = columns > 0 ? columns : Math.Max(1, list.Count);
		int rows = (list.Count + cols - 1) / cols;
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[rows];
		for (int i = 0; i < list.Count; i++)
		{
			UIWidget w = list[i].GetComponentInChildren<UIWidget>();
			Vector2 size = w != null ? w.localSize : Vector2.zero;
			colWidth[i % cols] = Math.Max(colWidth[i % cols], size.x + padding.x * 2f);
			rowHeight[i / cols] = Math.Max(rowHeight[i / cols], size.y + padding.y * 2f);
		}
		float y = 0f;
		for (int r = 0; r < rows; r++)
		{
			float x = 0f;
			for (int c = 0; c < cols && r * cols + c < list.Count; c++)
			{
				Transform t = list[r * cols + c];
				float dy = y + padding.y;
				t.localPosition = new Vector3(x + padding.x, direction == Direction.Down ? -dy : dy, t.localPosition.z);
				x += colWidth[c];
			}
			y += rowHeight[r];
		}
	}

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void Update()
	{
		if (repositionNow)
		{
			Reposition();
		}
	}
}

// Dragging moves the scroll view's own transform (the panel) along its movement axis.
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal, Vertical, Unrestricted,
	}

	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;

	protected Vector3 mStartPosition;
	protected bool mStarted;
	protected bool mDragStarted;

	protected virtual void Start()
	{
		if (!mStarted)
		{
			mStarted = true;
			mStartPosition = transform.localPosition;
		}
	}

	// Back to the start of the content (where the panel was when the view started).
	public void ResetPosition()
	{
		Start();
		StopSpring();
		transform.localPosition = mStartPosition;
	}

	// NGUI springs the content back inside the clip area; no bounds are measured here (nothing is laid out on a
	// screen), so the content is never out of them.
	public bool RestrictWithinBounds(bool instant)
	{
		return false;
	}

	public void Press(bool pressed)
	{
		if (!pressed && mDragStarted)
		{
			mDragStarted = false;
			if (onDragFinished != null)
			{
				onDragFinished();
			}
		}
	}

	public void Drag(Vector2 delta)
	{
		Start();
		if (!mDragStarted)
		{
			mDragStarted = true;
			StopSpring();
			if (onDragStarted != null)
			{
				onDragStarted();
			}
		}
		Vector3 move = new Vector3(movement == Movement.Vertical ? 0f : delta.x, movement == Movement.Horizontal ? 0f : delta.y, 0f);
		transform.localPosition += move;
	}

	protected void StopSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null)
		{
			sp.enabled = false;
		}
	}
}

// Forwards the touches on an item (OnPress, OnDrag) to the scroll view that holds it.
public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	protected void Start()
	{
		if (scrollView == null)
		{
			scrollView = GetComponentInParent<UIScrollView>();
		}
	}

	protected void OnPress(bool pressed)
	{
		if (scrollView != null && enabled)
		{
			scrollView.Press(pressed);
		}
	}

	protected void OnDrag(Vector2 delta)
	{
		if (scrollView != null && enabled)
		{
			scrollView.Drag(delta);
		}
	}
}

// Springs a panel's transform to a local position on the simulated clock.
public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null)
		{
			sp = go.AddComponent<SpringPanel>();
		}
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	protected void Update()
	{
		float step = 1f - (float)Math.Exp(-strength * Time.deltaTime);
		Vector3 pos = Vector3.Lerp(transform.localPosition, target, step);
		if ((pos - target).sqrMagnitude < 0.0001f)
		{
			pos = target;
			enabled = false;
		}
		transform.localPosition = pos;
	}
}
