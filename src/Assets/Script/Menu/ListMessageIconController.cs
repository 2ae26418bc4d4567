/*
 * One row in the message list. Setting Message refreshes the title, attachment summary, elapsed
 * time and unread marker, and disables the button once the message is received. A button tap
 * raises OnPressEvent.
 */
using UnityEngine;

public class ListMessageIconController : MonoBehaviour {

	public delegate void OnPressDelegate(ListMessageIconController sender);
	
	public event OnPressDelegate OnPressEvent;

	public GeneralIconButton		button;
	public UILabel			titleLabel;
	public UILabel			presentLabel;
	public UILabel			timeLabel;	
	public UI2DSprite		newSprite;
	
	protected Animator _animator;
	
	//プロパティ
	protected Data.UserMessageData _message;
	
	/// <summary>
	/// The setter reloads at once; Reload reads Message without a null check, so a null message
	/// throws.
	/// </summary>
	public Data.UserMessageData Message {
		get { return _message; }
		set {
			_message = value;
			Reload();
		}
	}
	
	void Awake() {
		_animator = GetComponent<Animator>();
	}
	
	void Start() {
		if(button != null) {
			button.OnTapEvent += delegate (GeneralIconButton sender) {
				OnPress();
			};
		}
	}
	
	public void PlayAnimation(string timeline, float transTime = 0) {
		if(_animator != null) {
			_animator.CrossFade(timeline, transTime);
		}
	}

	public void Reload() {
		if (titleLabel != null) {
			// A null title shows "???".
			titleLabel.text 	= Message.Title ?? "???";
		}
		
		if (presentLabel != null) {
			presentLabel.text 	= Util.Presents.ToShortString(Message.Attachment) ?? string.Empty;
		}
		
		if (timeLabel != null) {
			long sendDate = Message.SendDate;
			timeLabel.text 		= new Util.JSTimeSpan(sendDate).GetSuiteStirng();
		}
		
		if (newSprite != null) {
			// The new marker shows while Read is anything but 1.
			newSprite.gameObject.SetActive(Message.Read != 1);
		}
		
		//受け取り済みの場合、ボタンを無効にする
		bool isReceived = Message.Received == 1;
		if(isReceived && button != null) {
			button.IsEnabled = false;
		} else if (button != null) {
			button.IsEnabled = true;
		}
	}

	
	public void OnPress() {
		if(OnPressEvent != null) {
			OnPressEvent(this);
		}
	}
	
	/// <summary>
	/// Links the button's drag handler to the list so dragging a row scrolls the list.
	/// </summary>
	public void SetScrollView(UIScrollView view) {
		if(button == null)
			return;
		
		UIDragScrollView sv = button.GetComponent<UIDragScrollView>();
		if(sv != null) {
			sv.scrollView = view;
		}
	}
}
