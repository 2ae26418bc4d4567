/*
 * Shows one material icon with a frame, a rarity sprite, a texture loaded asynchronously and a
 * label. Setting MaterialData calls Reload, which reads the material table entry. Reload uses
 * Display to enable or grey the button and LabelType to choose the label text. With null data it
 * shows the unknown image, and an Amount label shows "???". Start forwards button taps and long
 * taps to OnTapAction and OnLongTapAction.
 */
using UnityEngine;
using Data;

public class ListMaterialIconController : MonoBehaviour {
	/// <summary>
	/// Disabled turns the button off and greys the image; None blanks the rarity sprite.
	/// </summary>
	public enum DisplayStyle
	{
		Normal,   /// 通常
		Disabled, /// 選択不能
		None,     /// 表示のみ
	}

	/// <summary>
	/// Amount shows "x" plus the count, Custom keeps the LabelText set from outside, and None hides
	/// the label.
	/// </summary>
	public enum LabelTypeList
	{
		Amount,
		Custom,
		None,
	}

	public System.Action<ListMaterialIconController> OnTapAction;
	public System.Action<ListMaterialIconController> OnLongTapAction;

	public GeneralIconButton iconButton;
	public UISprite			iconFrame;
	public UISprite			iconRarity;
	public UITexture		iconImage;		
	public UILabel 			iconLabel;
	public int BadgeNum;
	public Menu.BadgeController Badge;
	protected bool _badgeDefault;

	public int DelayedCount;
	/// <summary>
	/// Update counts this down by one per frame until it reaches zero.
	/// </summary>
	protected int _waiting;
	
	protected Animator _animator;
	
	protected DisplayStyle _display;

	protected readonly string itemDir = "Item/";
	/// <summary>
	/// The static constructor runs before any instance exists, so new icons start with Amount.
	/// </summary>
	protected LabelTypeList labelType = defaultLabel;

	protected static readonly LabelTypeList defaultLabel;
	
	static ListMaterialIconController() {
		defaultLabel = LabelTypeList.Amount;
	}
	
	
	public DisplayStyle Display {
		get { 
			return _display; 
		}
		set {
			_display = value;
		}
	}
	
	public LabelTypeList LabelType {
		get {
			return labelType;
		}
		set {
			labelType = value;
		}
	}	
	
	protected Data.UserMaterialData materialData;
	/// <summary>
	/// The setter reloads at once, so set Display and LabelType first, or call Reload after
	/// changing them.
	/// </summary>
	public Data.UserMaterialData MaterialData {
		get { return materialData; }
		set {
			materialData = value;
			Reload();
		}
	}

	public Table.MaterialData detailData;
	
	// Use this for initialization
	public void Start () {
		// The handlers read the action fields at tap time, so the actions can be replaced after
		// Start.
		_animator = GetComponent<Animator>();

		iconButton.OnTapEvent += delegate(GeneralIconButton sender) {
			
			if(OnTapAction != null) {
				OnTapAction(this);
			}
		};

		iconButton.OnLongTapEvent += delegate(GeneralIconButton sender) {
			
			if(OnLongTapAction != null) {
				OnLongTapAction(this);
			}
		};
	}
	
	public void Update() {
		if(_waiting > 0) _waiting--;
	}
	
	public void Reload() {

		Data.UserMaterialData data = MaterialData;
		// The enabled state is applied before the null check, so it holds even with no data.
		if(Display == ListMaterialIconController.DisplayStyle.Disabled) {
			iconButton.IsEnabled = false;
		}
		else {
			iconButton.IsEnabled = true;
		}
		
		if (data == null) {
			if(iconFrame != null) {
				iconFrame.spriteName = "icon-item-normal";
			}
			
			if(iconRarity != null) {
				iconRarity.gameObject.SetActive(false);				
			}
			if (iconLabel != null) {
				ReloadLabel();
			}
			if(iconImage != null) {
				// When the loader returns null, the previous texture is kept.
				Item.ItemIconCache.GetIconAsync(Item.Util.UnknownPath, true, delegate(Texture iconTex) {
					if ( iconTex != null) {
						iconImage.mainTexture = iconTex;
					}
				});
			}
		
			return;
		}
		if(iconRarity != null) {
			iconRarity.gameObject.SetActive(true);	
		}
			
		Table.MaterialData master = Table.TableManager.GetMaterialData(data.ItemID);

		// Cached so ReloadLabel can check the table entry.
		detailData = master;

		string iconPath = itemDir + master.GraphicPath;

		if(iconRarity != null) {
			iconRarity.spriteName = "None";
			
			if(Display == DisplayStyle.None) {
				iconRarity.spriteName = string.Empty;
			}
		}
		
		if(iconImage != null) {
			Item.ItemIconCache.GetIconAsync(iconPath, true, delegate(Texture iconTex) {
				if ( iconTex != null) {
					iconImage.mainTexture = iconTex;
				}
			});
			
			if(Display == DisplayStyle.Disabled) {
				// Half-grey tint marks the icon as not selectable.
				iconImage.color = new Color(0.5f, 0.5f, 0.5f);
			}
			else {
				iconImage.color = Color.white;
			}
		}

		ReloadLabel();
	}
	
	
	
	private string GetRarity(int inRarityNum)
    {
        if (inRarityNum == 1) return "c";
        else if (inRarityNum == 2) return "uc";
        else if (inRarityNum == 3) return "r";
        else if (inRarityNum == 4) return "hr";
        else if (inRarityNum == 5) return "sr";
        else if (inRarityNum == 6) return "pr";
        else if (inRarityNum == 7) return "cr";
        else return "None";
    }
	
	
	private string _text;
	public string LabelText {
		get { return _text; }
		set {
			_text = value;
			if(iconLabel != null) {
				iconLabel.text = _text;
			}
		}
	}
	
	private Color _color;
	public Color LabelColor {
		get { return _color; }
		set {
			_color = value;
			if(iconLabel != null) {
				iconLabel.color = _color;
			}
		}
	}
	
	/// <summary>
	/// Custom keeps the current text; with Amount, missing data or table entry shows "???".
	/// </summary>
	public void ReloadLabel() {
		Data.UserMaterialData data = MaterialData;
		Table.MaterialData master = detailData;
		
		//何にない場合の表示はしない
		if(iconLabel == null)
			return;
		
		// The text is saved and written back through the setter so iconLabel is refreshed.
		string temp = LabelText;
		if (LabelType == LabelTypeList.None) {
			LabelText = string.Empty;
			iconLabel.gameObject.SetActive(false);
			return;
		}
		else {
			iconLabel.gameObject.SetActive(true);
			if (LabelType == LabelTypeList.Custom) {
				LabelText = temp;
				return;
			}
		}
		
		// The color is reset to white only on the Amount path.
		LabelColor = Color.white;
		
		if(data == null || master == null) {
			LabelText = "???";
			return;
		}
		
		

		if (LabelType == LabelTypeList.Amount) {
			LabelText = "x"+data.Num;
		}
	}
}
