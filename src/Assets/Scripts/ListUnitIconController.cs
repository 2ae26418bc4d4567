/*
 * Draws one unit icon in a list from a Data.UnitData and its table row. Assigning UnitData runs
 * Reload, which sets the button state and the frame, element, rarity and image, caches the table
 * row, and then has ReloadLabel fill the label by LabelType. Start forwards the inner button's tap
 * and long tap to three channels in turn: event subscribers, the Action fields, and a method named
 * by a "Component/Method" string on a chosen GameObject. A separate press timer in OnPress and
 * Update calls unitDataAction once a press lasts longer than longTapInterval. The Start animation
 * plays in Start or after DelayedCount frames.
 */
using System;
using System.Runtime.CompilerServices;

using UnityEngine;
using Data;
using Chara;

public class ListUnitIconController : MonoBehaviour 
{
	/// <summary>
	/// In Reload, Disabled turns the button off and greys the image, and None clears the rarity
	/// sprite name.
	/// </summary>
	public enum DisplayStyle : int
	{
		Normal = 0,
		Disabled,
		None,
	}
	public DisplayStyle Display {
		get { return _display; }
		set { _display = value; }
	}
	/// <summary>
	/// In ReloadLabel, Level and Rarity both show the level, Custom keeps the current text and None
	/// hides the label. Types with no branch there, such as LevelMax or SellPrice, keep the earlier
	/// text.
	/// </summary>
	public enum LabelTypeList : int
	{
		Level = 0,
		LevelMax,
		HP,
		Attack,
		Heal,
		Speed,
		Cost,
		Rarity,
		SellPrice,
		LibraryID,
		CanEvolution,
		Custom,
		None,
	}

	public LabelTypeList LabelType {
		get { return labelType; }
		set { labelType = value; }
	}

	[HideInInspector] public GameObject OnTapDelegateObject;
	[HideInInspector] public int OnTapMethodSelected;
	/// <summary>
	/// InvokeDelegateMethod reads this as "ComponentTypeName/MethodName" on OnTapDelegateObject;
	/// the long tap pair works the same way.
	/// </summary>
	[HideInInspector] public string OnTapMethod;
	
	[HideInInspector] public GameObject OnLongTapDelegateObject;
	[HideInInspector] public int OnLongTapMethodSelected;
	[HideInInspector] public string OnLongTapMethod;

	public Action<ListUnitIconController> OnTapAction; // OnTap()のトリガー

	public Action<ListUnitIconController> OnLongTapAction; // OnLongTap()のトリガー

	public delegate void OnTapDelegate( ListUnitIconController sender );
	public delegate void OnLongTapDelegate( ListUnitIconController sender );
	/// <summary>
	/// Both events store into private delegate fields. The button handlers set up in Start invoke
	/// them with this icon as sender.
	/// </summary>
	public event OnTapDelegate OnTapEvent { add { onTapDelegate += value; } remove { onTapDelegate -= value; } }
	public event OnTapDelegate OnLongTapEvent { add { onLongTapDelegate += value; } remove { onLongTapDelegate -= value; } }

	/// <summary>
	/// In seconds; Update compares it against Time.realtimeSinceStartup.
	/// </summary>
	protected float longTapInterval = 0.3f;
	protected LabelTypeList labelType = defaultLabel;

	public GeneralIconButton iconButton;
	public UISprite unitFrame;
	public UISprite unitRarity;
	public UISprite unitElement;
	public UITexture unitImage;
	public UILabel unitLabel;
	public int BadgeNum = 0;
	public Menu.BadgeController Badge = null;
	/// <summary>
	/// Set by ShowBadge and HideBadge, so Start does not hide a badge that was set up before Start
	/// ran.
	/// </summary>
	protected bool _badgeDefault = false;

	/// <summary>
	/// Number of Update calls to wait before the Start animation plays; 0 or less plays it at once
	/// in Start.
	/// </summary>
	public int DelayedCount = 0;
	protected int _waiting = 0;

	#region transition animation controll
	protected Animator _animator = null;

	/// <summary>
	/// Does nothing until Start has fetched an Animator, or when the object has none.
	/// </summary>
	public void PlayAnimation(string timeline, float transTime = 0.0f)
	{
		if (_animator != null)
		{
			_animator.CrossFade(timeline, transTime);
		}
	}

	public void ShowBadge(int num)
	{
		if (this.Badge != null)
		{
			this.Badge.gameObject.SetActive(true);
			this.Badge.Number = num;
		}

		_badgeDefault = true;
	}

	public void HideBadge()
	{
		if ( this.Badge != null )
		{
			this.Badge.gameObject.SetActive( false );
		}

		_badgeDefault = true;
	}
	#endregion

	//ロングプレス用
	protected bool	isPressed = false;		//現在押されてるかどうか
	protected float	beginTime = 0.0f;		//押され始めた時間

	public Action<Data.UnitData> unitDataAction;

	#region MonoBehaviour interface
	public void Start()
	{
		_animator = GetComponent<Animator>();

		// Subscribers run first, then OnTapAction, then the named method, so all three may fire
		// for one tap.
		iconButton.OnTapEvent += (sender) =>
		{
			if(onTapDelegate != null)
			{
				onTapDelegate(this);
			}
			if(this.OnTapAction != null)
			{
				this.OnTapAction( this );
			}

			//外部から与えられた情報から指定メソッドを呼ぶ
			InvokeDelegateMethod( OnTapDelegateObject, OnTapMethod );
		};

		iconButton.OnLongTapEvent += (sender) =>
		{
			if(onLongTapDelegate != null)
			{
				onLongTapDelegate(this);
			}
			if(this.OnLongTapAction != null)
			{
				this.OnLongTapAction( this );
			}
			
			//外部から与えられた情報から指定メソッドを呼ぶ
			InvokeDelegateMethod( OnLongTapDelegateObject, OnLongTapMethod );
		};
		
		if (DelayedCount > 0)
		{
			// Example: DelayedCount 3 sets _waiting to 3; Update lowers it to 2, 1, 0 and plays
			// the animation on the third call.
			_waiting = DelayedCount;
		}
		else
		{
			this.PlayAnimation("Start", 0.0f);
		}

		if ( !_badgeDefault )
		{
			this.HideBadge();
		}
	}

	//ロングプレス用
	public void Update()
	{
		// Fires once per press: beginTime comes from OnPress, and clearing isPressed stops repeats
		// until the next press. Example: pressed at 10.0 s, the first Update after 10.3 s calls
		// unitDataAction.
		if(isPressed && (beginTime+longTapInterval < Time.realtimeSinceStartup) && UnitData != null)
		{
			unitDataAction(UnitData);
			isPressed = false;
		}
		if (_waiting > 0)
		{
			_waiting--;
			if (_waiting == 0)
			{
				this.PlayAnimation("Start", 0.0f);
			}
		}
	}
	#endregion
	protected void InvokeDelegateMethod( GameObject target, string targetPath )
	{
		// Uses the first component whose short type name equals the part before '/'. Its public
		// method named by the second part is invoked with no arguments. The search stops at that
		// component even when it has no such method.
		if( (targetPath != string.Empty) && (target != null) )
		{
			string[] path = targetPath.Split( '/' );
			
			MonoBehaviour[] list = target.GetComponents<MonoBehaviour>();
			foreach( var mono in list )
			{
				if( mono.GetType().Name == path[0] )
				{
					var mi = mono.GetType().GetMethod( path[1] );
					if( mi != null )
					{
						mi.Invoke( mono, null );
					}
					break;
				}
			}
		}
	}
	
	public Data.UnitData UnitData { 
		get { 
			return unitData;
		} 
		set {
			// Every assignment, null included, redraws the icon.
			unitData = value;
			Reload ();
		}
	}

	/// <summary>
	/// アイコンの表示をUnitDataから更新する
	/// </summary>
	public void Reload ()
	{
		Data.UnitData data = this.UnitData;

		if ( Display == DisplayStyle.Disabled )
		{
			iconButton.IsEnabled = false;
		}
		else
		{
			iconButton.IsEnabled = true;
		}


		// Without data the icon shows the dummy image and a black frame, with element and rarity
		// hidden. ReloadLabel then shows "???" unless the label type is None or Custom.
		if ( data == null)
		{
			if (unitElement != null)
			{
				unitElement.gameObject.SetActive( false );
			}

			if (unitFrame != null)
			{
				unitFrame.spriteName = "icon-character-normal-black";
			}
			
			if(unitRarity != null)
			{
				unitRarity.gameObject.SetActive( false );
			}
			
			if (unitLabel != null)
			{
				this.ReloadLabel();
			}
			
			if(unitImage != null)
			{
				UnitIconCache.GetIconAsync(Chara.Util.DummyIconPath, false, (iconTex) => {
					if (iconTex != null) {
						unitImage.mainTexture = iconTex;
					}
				});
			}
			return;
		}
		
		if (unitRarity != null)
		{
			unitRarity.gameObject.SetActive(true);
		}
		if (unitElement != null)
		{
			unitElement.gameObject.SetActive( true );
		}
		
		// An invalid unit stops here, after rarity and element are shown but before the sprites,
		// image, cached row or label are updated.
		if( !data.IsValidUnit() )
		{
			return;
		}
		
		Table.UnitData unitTable = Table.TableManager.GetUnitData(data.UnitID);
		// ReloadLabel reads this cached row, so its stat values depend on Reload having passed
		// this point.
		this.detailData = unitTable;
		string graphicPath = Chara.Util.GetIconPath(unitTable.GetGraphicPath());
		if (unitFrame != null)
		{
			unitFrame.spriteName = string.Format("icon-character-{0}-{1}",
				Chara.Util.GetLegendaryTag(unitTable.Tags),
				Chara.Util.GetFrameName(unitTable.Rarity)
			);
		}
		
		if (unitElement != null)
		{
			unitElement.spriteName = string.Format("icon-element-{0}-{1}",
				Chara.Util.GetElementName( unitTable.Element ),
				Chara.Util.GetFrameName(unitTable.Rarity)
			);
		}

		if (unitRarity != null)
		{
			unitRarity.spriteName = "icon-rarity-" + Chara.Util.GetRarity( unitTable.GetRarity() );
			if( Display == DisplayStyle.None )
			{
				unitRarity.spriteName = string.Empty;
			}
		}

		if (unitImage != null)
		{
			// The texture is set when the cache callback runs; a null texture leaves the current
			// one in place.
			UnitIconCache.GetIconAsync(graphicPath, false, (iconTex) => {
				if (iconTex != null) {
					unitImage.mainTexture = iconTex;
				}
			});
			if( Display == DisplayStyle.Disabled )
			{
				unitImage.color = new Color( 0.5f, 0.5f, 0.5f );
			}
		}
		
		this.ReloadLabel();
	}

	#region Label Control

	public string LabelText { 
		get {
			return _text;
		} 
		set {
			_text = value;
			if (unitLabel != null) {
				unitLabel.text = _text;
			}
		}
	}

	public Color LabelColor {
		get {
			return _color;
		}
		set {
			_color = value;
			if (unitLabel != null) {
				unitLabel.color = _color;
			}
		}
	}

	public void ReloadLabel()
	{
		Data.UnitData unit = UnitData;
		Table.UnitData unitTable = detailData;
		
		if (unitLabel == null) {
			return;
		}
		
		// Kept so the Custom type can reassign it, which also pushes the stored text back to the
		// label.
		string prevText = LabelText;
		if (LabelType == LabelTypeList.None) {
			LabelText = string.Empty;
			unitLabel.gameObject.SetActive(false);
			return;
		}
		unitLabel.gameObject.SetActive(true);
		
		if (LabelType == LabelTypeList.Custom) {
			LabelText = prevText;
			return;
		}
		
		LabelColor = Color.white;
		
		if (unit == null || unitTable == null) {
			LabelText = "???";
			return;
		}
		
		if (LabelType == LabelTypeList.Level || LabelType == LabelTypeList.Rarity) {
			LabelText = "Lv." + unit.UnitLv;
			// Red at the extended cap, yellow at the base cap. Example: with GetLevelMax 50 and
			// LvExt 10, level 60 is red, 55 is yellow and 49 is white.
			if (unit.UnitLv >= unitTable.GetLevelMax() + unit.LvExt) {
				LabelColor = Color.red;
			} else if (unit.UnitLv >= unitTable.GetLevelMax()) {
				LabelColor = Color.yellow;
			}
		} else if (LabelType == LabelTypeList.HP) {
			LabelText = Chara.Util.CalcUnitHp(unitTable, unit.UnitLv, unit.HPExt).ToString();
		} else if (LabelType == LabelTypeList.Attack) {
			LabelText = Chara.Util.CalcUnitAttack(unitTable, unit.UnitLv, unit.AtkExt).ToString();
		} else if (LabelType == LabelTypeList.Heal) {
			LabelText = Chara.Util.CalcUnitHeal(unitTable, unit.UnitLv, unit.HealExt).ToString();
		} else if (LabelType == LabelTypeList.Speed) {
			LabelText = Chara.Util.CalcUnitSpeed(unitTable, unit.UnitLv, unit.SpdExt).ToString();
		} else if (LabelType == LabelTypeList.Cost) {
			LabelText = unitTable.UnitCost.ToString();
		} else if (LabelType == LabelTypeList.LibraryID) {
			LabelText = "No." + unitTable.LibraryID;
		} else if (LabelType == LabelTypeList.CanEvolution) {
			LabelText = unit.CanEvolution() ? "Rankup!" : string.Empty;
		}
	}

	#endregion
	protected DisplayStyle _display;
	/// <summary>
	/// Initial value of labelType for every icon.
	/// </summary>
	protected static readonly LabelTypeList defaultLabel = LabelTypeList.Level;
	
	#region Input Event
	protected UnitData unitData = null;
	protected Table.UnitData detailData = null;
	private string _text = null;
	private UnityEngine.Color _color;
	private event OnTapDelegate onTapDelegate;
	private event OnTapDelegate onLongTapDelegate;

	public UISprite UnitFrame {
		get {
			return unitFrame;
		}
	}

	public UISprite UnitElement {
		get {
			return unitElement;
		}
	}

	public UITexture UnitImage {
		get {
			return unitImage;
		}
	}
	
	public UISprite UnitRarity {
		get {
			return unitRarity;
		}
	}

	public void SetImageColor(Color inColor)
	{
		unitImage.color = inColor;
	}

	/// <summary>
	/// Opens the unit detail without waiting for the long press timer, and only when a unit is set.
	/// </summary>
	public void PushUnitDetail()
	{
		if(UnitData != null) 
		{
			unitDataAction(UnitData);
		}
	}
	
	//ロングプレス用
	void OnPress(bool pressed)
	{
		// Called with true on press and false on release. A release before longTapInterval clears
		// isPressed, so Update never fires.
		isPressed = pressed;
		if(pressed==true)
			beginTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Writes the label directly without changing LabelText, so a later ReloadLabel with type
	/// Custom puts the stored text back over it.
	/// </summary>
	public void SetUnitLabel( string inStr )
	{
		if( unitLabel != null )
		{
			unitLabel.text = inStr;
		}
	}

	#endregion
}
