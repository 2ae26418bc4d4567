// Stands in for NGUI's input classes: UIButtonColor, UIButton, UIInput, UIProgressBar, UICamera, UIDragDropItem (event messages sent to the object stand in for touches).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal, Hover, Pressed, Disabled,
	}

	public Color hover = new Color(0.88f, 0.78f, 0.59f, 1f);
	public Color pressed = new Color(0.72f, 0.64f, 0.48f, 1f);
	public Color disabledColor = Color.grey;

	protected Color mDefaultColor;
	protected bool mInitDone;
	protected State mState = State.Normal;
	protected UIWidget mWidget;

	// The widget's own colour (the widget on the button's object), shown in the Normal state.
	public Color defaultColor
	{
		get
		{
			Init();
			return mDefaultColor;
		}
		set
		{
			Init();
			mDefaultColor = value;
			if (mState == State.Normal)
			{
				SetState(State.Normal);
			}
		}
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected virtual void Init()
	{
		if (mInitDone)
		{
			return;
		}
		mInitDone = true;
		mWidget = GetComponent<UIWidget>();
		if (mWidget != null)
		{
			mDefaultColor = mWidget.color;
		}
	}

	public virtual void SetState(State state)
	{
		Init();
		mState = state;
		if (mWidget != null)
		{
			mWidget.color = state == State.Hover ? hover : state == State.Pressed ? pressed : state == State.Disabled ? disabledColor : mDefaultColor;
		}
	}

	protected void OnPress(bool isPressed)
	{
		if (isEnabled)
		{
			SetState(isPressed ? State.Pressed : State.Normal);
		}
	}
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	[SerializeField] protected string mNormalSprite;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	protected UISprite mSprite;

	public string normalSprite
	{
		get
		{
			Init();
			return mNormalSprite;
		}
		set
		{
			Init();
			mNormalSprite = value;
			if (mState == State.Normal)
			{
				SetState(State.Normal);
			}
		}
	}

	// Enabled means the component is on and its collider (if any) takes touches.
	public override bool isEnabled
	{
		get
		{
			if (!enabled)
			{
				return false;
			}
			Collider c = GetComponent<Collider>();
			return c == null || c.enabled;
		}
		set
		{
			if (isEnabled == value)
			{
				return;
			}
			Collider c = GetComponent<Collider>();
			if (c != null)
			{
				c.enabled = value;
			}
			else
			{
				enabled = value;
			}
			SetState(value ? State.Normal : State.Disabled);
		}
	}

	protected override void Init()
	{
		if (mInitDone)
		{
			return;
		}
		base.Init();
		mSprite = GetComponent<UISprite>();
		if (mSprite != null && string.IsNullOrEmpty(mNormalSprite))
		{
			mNormalSprite = mSprite.spriteName;
		}
	}

	// Besides the colour, the sprite shows the state's sprite (the normal one when the state has none).
	public override void SetState(State state)
	{
		base.SetState(state);
		string sprite = state == State.Hover ? hoverSprite : state == State.Pressed ? pressedSprite : state == State.Disabled ? disabledSprite : null;
		if (string.IsNullOrEmpty(sprite))
		{
			sprite = mNormalSprite;
		}
		if (mSprite != null && !string.IsNullOrEmpty(sprite))
		{
			mSprite.spriteName = sprite;
		}
	}

	// Sent by a tap: runs the onClick delegates with UIButton.current set.
	protected void OnClick()
	{
		if (current != null || !isEnabled)
		{
			return;
		}
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = null;
		}
	}
}

public class UIInput : MonoBehaviour
{
	public UILabel label;

	[SerializeField] protected string mValue;
	protected string mDefaultText;
	protected bool mInitDone;

	// The hint shown while the value is empty; at first the label's own text.
	public string defaultText
	{
		get
		{
			Init();
			return mDefaultText;
		}
		set
		{
			Init();
			mDefaultText = value;
			UpdateLabel();
		}
	}

	public string value
	{
		get { return mValue ?? ""; }
		set
		{
			Init();
			mValue = value;
			UpdateLabel();
		}
	}

	protected void Awake()
	{
		Init();
	}

	protected void Init()
	{
		if (mInitDone || label == null)
		{
			return;
		}
		mInitDone = true;
		mDefaultText = label.text;
	}

	public void UpdateLabel()
	{
		Init();
		if (label != null)
		{
			label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : mValue;
		}
	}

	// NGUI types a key press into the field here; a host types text by sending "Insert" ('\b' is the backspace key).
	protected void Insert(string text)
	{
		string typed = value;
		foreach (char c in text)
		{
			typed = c == '\b' ? typed.Substring(0, Math.Max(0, typed.Length - 1)) : typed + c;
		}
		value = typed;
	}
}

public class UIProgressBar : MonoBehaviour
{
	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public GameObject pressed;
		public GameObject dragged;
	}

	// The one simulated touch: the host's messages stand in for it.
	public static MouseOrTouch currentTouch = new MouseOrTouch();
	// Receives the events that hit no object.
	public static GameObject fallThrough;
	// What a dragged item is dropped on; the host sets it before sending OnDragEnd.
	public static GameObject hoveredObject;

	// The engine's touch (or mouse button 0) as NGUI sends it to an object that no widget covers (the host's
	// messages stand in for touches on widgets): OnPress(true), OnDrag(delta) while it moves, OnPress(false),
	// then OnClick unless it was dragged, and OnDoubleClick when the click comes within 0.25 s of the last one.
	static int s_frame = -1;
	static bool s_held;
	static bool s_moved;
	static Vector2 s_lastPos;
	static float s_clickTime = -1f;

	static UICamera()
	{
		EngineHost.Resetting += () => { s_frame = -1; s_held = false; s_clickTime = -1f; fallThrough = null; };
	}

	void Update()
	{
		if (s_frame == Time.frameCount)
		{
			return;
		}
		s_frame = Time.frameCount;
		bool held = Input.touchCount > 0 || Input.GetMouseButton(0);
		Vector2 pos = Input.touchCount > 0 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
		if (held && !s_held)
		{
			s_held = true;
			s_moved = false;
			s_lastPos = pos;
			Notify("OnPress", true);
		}
		else if (held && pos != s_lastPos)
		{
			s_moved = true;
			Notify("OnDrag", pos - s_lastPos);
			s_lastPos = pos;
		}
		else if (!held && s_held)
		{
			s_held = false;
			Notify("OnPress", false);
			if (!s_moved)
			{
				Notify("OnClick", null);
				if (s_clickTime >= 0f && Time.realtimeSinceStartup - s_clickTime < 0.25f)
				{
					Notify("OnDoubleClick", null);
				}
				s_clickTime = Time.realtimeSinceStartup;
			}
		}
	}

	static void Notify(string message, object arg)
	{
		if (fallThrough != null && fallThrough.activeInHierarchy)
		{
			fallThrough.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}

// Drag and drop by NGUI's messages: OnDragStart, OnDrag(Vector2), OnDragEnd (dropped on UICamera.hoveredObject).
// With cloneOnDrag a copy is dragged (UICamera.currentTouch.dragged): the later messages go to the copy.
public class UIDragDropItem : MonoBehaviour
{
	public bool cloneOnDrag = false;

	protected Transform mTrans;
	protected Transform mParent;
	protected Collider mCollider;
	protected UIButton mButton;
	protected UIDragScrollView mDragScrollView;
	protected bool mDragging = false;

	protected virtual void Start()
	{
		mTrans = transform;
		mCollider = GetComponent<Collider>();
		mButton = GetComponent<UIButton>();
		mDragScrollView = GetComponent<UIDragScrollView>();
	}

	protected virtual void OnDragStart()
	{
		if (enabled)
		{
			StartDragging();
		}
	}

	protected virtual void StartDragging()
	{
		if (mDragging)
		{
			return;
		}
		if (cloneOnDrag)
		{
			GameObject clone = NGUITools.AddChild(transform.parent.gameObject, gameObject);
			clone.transform.localPosition = transform.localPosition;
			clone.transform.localRotation = transform.localRotation;
			clone.transform.localScale = transform.localScale;
			UICamera.currentTouch.dragged = clone;
			UIDragDropItem item = clone.GetComponent<UIDragDropItem>();
			item.mDragging = true;
			item.Start();
			item.OnDragDropStart();
		}
		else
		{
			mDragging = true;
			OnDragDropStart();
		}
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (mDragging && enabled)
		{
			mTrans.localPosition += new Vector3(delta.x, delta.y, 0f);
		}
	}

	protected virtual void OnDragEnd()
	{
		if (mDragging && enabled)
		{
			OnDragDropRelease(UICamera.hoveredObject);
		}
	}

	// The item stops taking touches while it is carried.
	protected virtual void OnDragDropStart()
	{
		if (mDragScrollView != null)
		{
			mDragScrollView.enabled = false;
		}
		if (mButton != null)
		{
			mButton.isEnabled = false;
		}
		else if (mCollider != null)
		{
			mCollider.enabled = false;
		}
		mParent = mTrans.parent;
	}

	// A copy is thrown away; the item itself goes back to its place (its grid or table lays it out again).
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mDragging = false;
		UICamera.currentTouch.dragged = null;
		if (cloneOnDrag)
		{
			NGUITools.Destroy(gameObject);
			return;
		}
		if (mDragScrollView != null)
		{
			mDragScrollView.enabled = true;
		}
		if (mButton != null)
		{
			mButton.isEnabled = true;
		}
		else if (mCollider != null)
		{
			mCollider.enabled = true;
		}
		mTrans.parent = mParent;
		UIGrid grid = mParent != null ? mParent.GetComponent<UIGrid>() : null;
		if (grid != null)
		{
			grid.repositionNow = true;
		}
		UITable table = mParent != null ? mParent.GetComponent<UITable>() : null;
		if (table != null)
		{
			table.repositionNow = true;
		}
	}
}
