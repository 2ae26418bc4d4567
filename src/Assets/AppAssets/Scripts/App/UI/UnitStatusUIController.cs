/*
 * Shows a unit's HP and SP as fill amounts on bar sprites, colours the SP bar by whether the skill
 * is ready, and cycles a status icon once per second. Icon names are used as sprite names
 * directly, without a path prefix. As with the other status widget, the two-argument SetHp and
 * SetSp store the maximum before delegating, and Update only rotates icons when the list holds at
 * least two names.
 */
using UnityEngine;

public class UnitStatusUIController : MonoBehaviour
{
    protected const float statusIconSwitchSpan = 1.0f;

    public UISprite hpBarSprite;
    public UISprite spBarSprite;
    public UITexture iconTexture;

    public UISprite statusIconSprite;
    public UISprite dyingMask;
    public GameObject frameSprite;
    public GameObject reraSprite;
    public GameObject reserveSprite;
    public Color32 maxSpBarColor = new Color32(100, 255, 50, 255);
    public Color32 defSpBarColor = new Color32(251, 175, 58, 255);
    protected int hp = 0;
    protected int hpMax = 0;
    protected int[] sp = {0, 0, 0};
    protected int[] spMax = {0, 0, 0};
    
    protected string[] statusIconList = new string[0];
    protected float statusIconTime = 0;
    protected int currentStatusIconIndex = 0;

    public void SetHp(int hp_, int hpMax_)
    {
        hpMax = hpMax_;
        SetHp(hp_);
    }

    /// <summary>
    /// Clamps to the range 0 to hpMax and writes the ratio as fillAmount. For example, 45 of 60
    /// fills 0.75 of the bar.
    /// </summary>
    public void SetHp(int hp_)
    {
        if (hp_ > hpMax)
            hp_ = hpMax;
        if (hp_ < 0)
            hp_ = 0;
        hp = hp_;
        hpBarSprite.fillAmount = hp / (float)hpMax;
    }

    public void SetSp(int[] sp_, int[] spMax_)
    {
        spMax = spMax_;
        SetSp(sp_);
    }

    /// <summary>
    /// Ignores an empty array. It clamps a negative first entry to 0 inside the caller's array and
    /// keeps that array by reference. It uses only index 0, and hides the reserve marker whenever
    /// SP is below the maximum.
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
            }
            else {
                ShowReserveSkill(false);
                spBarSprite.color = defSpBarColor;
            }
            if (spMax[0] <= 0) {
                spBarSprite.fillAmount = 0;
            }
            else {
                // The ratio is not capped here: sp 5 with max 4 passes 1.25 to the sprite.
                spBarSprite.fillAmount = sp[0] / (float)spMax[0];
            }
        }
    }

    public void ShowReserveSkill(bool reserve) {
        if (reserveSprite != null)
            reserveSprite.SetActive(reserve);
    }


    public void ShowDyingMask(bool isDying)
    {
        this.dyingMask.gameObject.SetActive(isDying);
    }

    /// <summary>
    /// A null or empty list hides the icon. Otherwise the first name is shown at once, and the
    /// timer and index restart so it gets a full span.
    /// </summary>
    public void SetStatusIconList(string[] iconList)
    {
        this.statusIconList = iconList;
        if (statusIconList != null && statusIconList.Length > 0)
        {
            this.statusIconSprite.gameObject.SetActive(true);
            this.statusIconSprite.spriteName = iconList[0];
        }
        else
        {
            this.statusIconSprite.gameObject.SetActive(false);
        }
        statusIconTime = 0;
        this.currentStatusIconIndex = 0;
    }



    void Update() {
        if (statusIconList != null && statusIconList.Length > 1)
        {
            statusIconTime += Time.deltaTime;
            if (statusIconTime > statusIconSwitchSpan)
            {
                // Modulo wraps the index back to the first icon after the last.
                currentStatusIconIndex = (currentStatusIconIndex + 1) % statusIconList.Length;
                this.statusIconSprite.spriteName = statusIconList[currentStatusIconIndex];
                statusIconTime = 0;
            }
        }
    }
}
