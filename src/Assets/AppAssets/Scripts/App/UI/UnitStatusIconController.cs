/*
 * Drives one unit's status widget. It shows HP and SP gauges scaled along x, colours the HP bar by
 * the fraction left, and shows a skill-ready marker, a dying mask and a status icon that cycles
 * through a list once per second. Callers push values through SetHp and SetSp. The two-argument
 * overloads must run before the one-argument ones, because those clamp against and divide by the
 * stored maxima. Update advances the icon rotation and polls GetCharaUnit. Together with OnPress,
 * GetCharaUnit turns a held press into a long-tap that yields CharaUnit once per second of
 * holding.
 */
using UnityEngine;

public class UnitStatusIconController : MonoBehaviour {
    /// <summary>
    /// Prefix joined to each icon name to form the sprite name given to statusIconSprite.
    /// </summary>
    const string StatusIconPath = "effects-icon/";
    public Chara.UnitController CharaUnit {
        get;
        set;
    }
    public ListUnitIconController unitIconController;

    public UISprite hpBarSprite;
    public GameObject hpGaugeRoot;
    public GameObject hpCrisis;
    public UILabel hpLabel;

    public UISprite spBarSprite;
    public GameObject spGaugeRoot;
    public GameObject spSkillReady;
    public UILabel reserveNumLabel;

    public UISprite statusIconSprite;
    public UISprite dyingMask;

    public GameObject reserveSprite;
    /// <summary>
    /// tapFlag follows the current press state. longTapCnt is the realtimeSinceStartup moment at
    /// which the next long-tap is due.
    /// </summary>
    bool tapFlag = false;
    float longTapCnt = 0;
    /// <summary>
    /// Both defaults are the same colour, so reaching full SP changes no colour unless one of them
    /// is overridden on the component.
    /// </summary>
    public Color32 maxSpBarColor = new Color32(35, 151, 156, 255);
    public Color32 defSpBarColor = new Color32(35, 151, 156, 255);
    readonly float TapLength = 1.0f;
    protected int hp = 0;
    protected int hpMax = 0;
    /// <summary>
    /// Only index 0 of the SP arrays is ever read.
    /// </summary>
    protected int[] sp = {0, 0, 0};
    protected int[] spMax = {0, 0, 0};

    /// <summary>
    /// Starts empty, so Update does no icon cycling until SetStatusIconList supplies two or more
    /// names.
    /// </summary>
    protected string[] statusIconList = new string[0];
    protected const float statusIconSwitchSpan = 1.0f;
    protected float statusIconTime = 0;
    protected int currentStatusIconIndex = 0;

    // Use this for initialization
    void Start() {
        tapFlag = false;
        longTapCnt = 0;
    }

    /// <summary>
    /// Stores the maximum first, because the one-argument overload clamps to it and divides by it.
    /// </summary>
    public virtual void SetHp(int hp_, int hpMax_) {
        hpMax = hpMax_;
        SetHp(hp_);
    }

    /// <summary>
    /// Clamps to the range 0 to hpMax, then updates the label, the gauge width and the colour band.
    /// For example, 30/100 gives 0.3, which is orange, and 20/100 gives exactly 0.2, which is not
    /// above 0.2, so it falls to red with the crisis marker shown.
    /// </summary>
    public virtual void SetHp(int hp_) {
        if (hp_ > hpMax)
            hp_ = hpMax;
        if (hp_ < 0)
            hp_ = 0;
        hp = hp_;

        hpLabel.text = hp.ToString() + "/" + hpMax.ToString();
        float rate = (float)hp / (float)hpMax;
        Vector3 s = hpGaugeRoot.transform.localScale;
        s.x = rate;
        hpGaugeRoot.transform.localScale = s;
        // Crisis is hidden first so that only the red branch turns it back on.
        hpCrisis.SetActive(false);
        if (0.5f < rate) {
            Color color = new Color32(78, 164, 105, 255);
            hpBarSprite.color = color;
        }
        else if (0.2f < rate && rate <= 0.5f) {
            Color color = new Color32(237, 162, 75, 255);
            hpBarSprite.color = color;
        } else {
            hpCrisis.SetActive(true);
            Color color = new Color32(195, 71, 73, 255);
            hpBarSprite.color = color;
        }
    }

    public void SetSp(int[] sp_, int[] spMax_) {
        spMax = spMax_;
        SetSp(sp_);
    }

    /// <summary>
    /// An empty array is ignored. A negative first entry is clamped to 0 inside the caller's own
    /// array, and that array is then kept by reference. The unit counts as skill-ready when sp[0]
    /// reaches spMax[0]. Otherwise the reserve marker is hidden as well.
    /// </summary>
    public virtual void SetSp(int[] sp_) {
        if (sp_.Length > 0) {
            //スキル残数
            if (sp_[0] < 0) {
                sp_[0] = 0;
            }
            this.sp = sp_;
            if (sp[0] >= spMax[0]) {
                spBarSprite.color = maxSpBarColor;
                spSkillReady.gameObject.SetActive(true);
            }
            else {
                ShowReserveSkill(false);
                spBarSprite.color = defSpBarColor;
                spSkillReady.gameObject.SetActive(false);
            }
            // With no positive maximum, the bar's fillAmount is zeroed instead of dividing, and
            // the gauge scale keeps its previous value.
            if (spMax[0] <= 0) {
                spBarSprite.fillAmount = 0;
            }
            else {
                // Overflow is capped: sp 3 with max 2 gives 1.5, which becomes 1.
                float rate = (float)sp[0] / (float)spMax[0];
                if (rate >= 1.0f)
                    rate = 1.0f;
                Vector3 s = spGaugeRoot.transform.localScale;
                s.x = rate;
                spGaugeRoot.transform.localScale = s;
            }
        }
    }

    public void ShowReserveSkill(bool reserve) {
        if (reserveSprite != null)
            reserveSprite.SetActive(reserve);
    }


    public void ShowDyingMask(bool isDying) {
        this.dyingMask.gameObject.SetActive(isDying);
    }

    /// <summary>
    /// Resets the timer and index so the first icon of a new list gets a full display span. A null
    /// or empty list hides the sprite.
    /// </summary>
    public void SetStatusIconList (string[] iconList) {
        this.statusIconList = iconList;
        if (statusIconList != null && statusIconList.Length > 0) {
            this.statusIconSprite.gameObject.SetActive (true);
            this.statusIconSprite.spriteName = StatusIconPath + iconList [0];
        }
        else {
            this.statusIconSprite.gameObject.SetActive (false);
        }
        statusIconTime = 0;
        this.currentStatusIconIndex = 0;
    }



    void Update() {

        GetCharaUnit();

        if (statusIconList != null && statusIconList.Length > 1) {
            statusIconTime += Time.deltaTime;
            // Uses > and then resets to 0, so each icon stays slightly over one second and any
            // surplus time is dropped.
            if (statusIconTime > statusIconSwitchSpan) {
                // Wraps around. With three icons the index runs 0, 1, 2, 0.
                currentStatusIconIndex = (currentStatusIconIndex + 1) % statusIconList.Length;
                this.statusIconSprite.spriteName = StatusIconPath + statusIconList[currentStatusIconIndex];
                statusIconTime = 0;
            }
        }
    }

    /// <summary>
    /// Called by the UI on both press and release. Either way, the next long-tap is scheduled one
    /// TapLength after now.
    /// </summary>
    void OnPress(bool pressed) {
        tapFlag = pressed;
        longTapCnt = Time.realtimeSinceStartup + TapLength;
    }
    /// <summary>
    /// Returns CharaUnit only while the press is held and its deadline has passed, then pushes the
    /// deadline one TapLength further, so a long hold yields the unit once per second. It returns
    /// null in every other case.
    /// </summary>
    public Chara.UnitController GetCharaUnit() {
        if (tapFlag && longTapCnt < Time.realtimeSinceStartup) {
            longTapCnt = Time.realtimeSinceStartup + TapLength;
            return CharaUnit;
        }
        return null;
    }
}
