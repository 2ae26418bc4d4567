/*
 * Binds a friend record to a row of labels and markers, and forwards taps from the embedded unit
 * icon and button as this row's own events, with the row itself as sender. Setting FriendData
 * fills every display property in one step. The forwarding is wired in Start, so taps before Start
 * are not forwarded.
 */
using UnityEngine;
using System;

public class UserListIconController : MonoBehaviour {

    public delegate void OnIconTapDelegate(UserListIconController sender);
	public delegate void OnTapDelegate(UserListIconController sender);
    public delegate void OnIconLongTapDelegate(UserListIconController sender);

    public event OnTapDelegate OnIconTapEvent;
    public event OnTapDelegate OnIconLongTapEvent;
	public event OnTapDelegate OnTapEvent;

	protected bool isPressed = false;
	protected bool isCanceled = false;
	protected float beginTime;
	protected float longTapInterval = 0.3f;

	public ListUnitIconController unitIcon;
    public GeneralIconButton button;
	public UILabel nameLabel;
	public UILabel rankLabel;
    public UILabel lastPlayedLabel;
    public GameObject isFollowingObject;
    public GameObject isMutualObject;
    public GameObject dragScrollView;
    public UISprite emblemSp;
    public UISprite followSp;
    
	protected Data.Friend friendData;
	protected Data.UnitData unit;

    
    public void SetScrollView(UIScrollView contentScrollView)
    {
        // The dragScrollView object must carry a UIDragScrollView, so that dragging on this row
        // scrolls the given list.
        dragScrollView.GetComponent<UIDragScrollView>().scrollView = contentScrollView;
    }

	public Data.Friend FriendData {
		get { return friendData; }
		set {
			friendData = value;
			// The value must be non-null; the friend's leader unit goes to the icon, and the other
			// fields go to labels and markers.
			UnitData = friendData.LeaderUnit;
			UserName = friendData.UserName;
			Rank = friendData.UserLevel;
			LastPlayed = friendData.GetLastLoginAsString();
            // Only 1 counts as true; any other value hides the marker.
            IsFollowing = (friendData.IsFollowing == 1);
            IsMutual = (friendData.IsMutual == 1);
		}
	}

	public string UserName {
		get { return nameLabel.text; }
		set {
			nameLabel.text = value;
		}
	}

	public int Rank {
		// Rank is read back by parsing the label, so this works only while the label holds a
		// number.
		get { return Convert.ToInt32(rankLabel.text); }
		set {
			rankLabel.text = value.ToString ();
		}
	}

	public string LastPlayed {
		get { return lastPlayedLabel.text; }
		set {
            lastPlayedLabel.text = value;
        }
    }

    public bool IsFollowing
    {
        get { return isFollowingObject.activeSelf; }
        set
        {
            isFollowingObject.SetActive(value);
        }
    }
    public bool IsMutual
    {
        get { return isMutualObject.activeSelf; }
        set
        {
            isMutualObject.SetActive(value);
        }
    }

	public Data.UnitData UnitData {
		get { return unit; }
		set {
			unit = value;
			// The icon is optional; without it the unit is stored but not shown.
			if(unitIcon != null){
				unitIcon.UnitData = unit;
			}
		}
	}

	void Start () {
		if (unitIcon != null) {
			// Subscribers receive this row rather than the inner icon, and nothing is raised when
			// no handler is attached.
			unitIcon.OnTapEvent += (sender) => { if(this.OnIconTapEvent != null){ this.OnIconTapEvent(this); } };
			unitIcon.OnLongTapEvent += (sender) => { if(this.OnIconLongTapEvent != null){ this.OnIconLongTapEvent(this); } };
		}

		if (button != null)
		{
			button.OnTapEvent += (sender) => { if (this.OnTapEvent != null) { this.OnTapEvent(this); } };
		}
	}
}
