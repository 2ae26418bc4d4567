/*
 * One row of an achievement list: the owner fills AchieveInfo and the three flags, then Reload
 * pushes title, description, reward and medal text into the AnimationDriver and plays the state
 * that matches the flags. EmitClick raises OnClick with this row as sender.
 */
using UnityEngine;
using Table;
using Common;

public class ListAchieveController
    : MonoBehaviour
{
    public delegate void EventDelegate( ListAchieveController sender );
    public event EventDelegate OnClick;
    public event EventDelegate OnCancel;

    protected Util.AnimationDriver driver;

    public Table.AchieveTable AchieveInfo;

    public bool IsHidden = false;
    public bool IsReceived = false;
    public bool IsFulfiled = false;

    public UISprite newSprite;
    public UISprite receivedSprite;

    void Awake()
    {
        // Fetched once here; Reload uses it for every refresh.
        driver = gameObject.GetComponent<Util.AnimationDriver>();
    }

    public void EmitClick()
    {
        if( OnClick != null )
        {
            OnClick( this );
        }
    }

    public void Reload()
    {
        if( AchieveInfo == null )
        {   return;     }

        // Hidden rows show "???" placeholders and the Hidden state, and leave the received and new
        // sprites as they were.
        if( IsHidden )
        {
            driver.SetParameter( "Title", "???" );
            driver.SetParameter( "Desc", "???" );
            driver.SetParameter( "Reward", LocalizeManager.GetLocalizeString("SysMsg_AchieveList_Prize2") + "???" );
            driver.SetParameter( "Medal", "NoMedal" );

            driver.SetParameter( "IsReceived", false );
            driver.SetParameter( "IsFulfilled", false );

            driver.Play( "Hidden" );
        }
        else
        {
            driver.SetParameter( "Title", AchieveInfo.Title );
            driver.SetParameter( "Desc", AchieveInfo.Desc );
            driver.SetParameter( "Reward", LocalizeManager.GetLocalizeString("SysMsg_AchieveList_Prize2") + Util.Presents.ToShortString(AchieveInfo.Presents) );
            // A fulfilled row's medal parameter is the table value plus "Medal", e.g. Gold gives
            // GoldMedal; otherwise it is NoMedal.
            driver.SetParameter( "Medal", IsFulfiled ? AchieveInfo.Medal + "Medal" : "NoMedal" );

            Common.Debug.LogFormat( "Achieve: T:{0} M:{1} R:{2} F:{3}", AchieveInfo.Title, AchieveInfo.Medal, IsReceived, IsFulfiled );

            receivedSprite.gameObject.SetActive( IsReceived );
            // The new marker shows only for a fulfilled reward not yet received.
            newSprite.gameObject.SetActive( !IsReceived && IsFulfiled );


            // Fulfilled and received plays Received, fulfilled only plays Fulfilled, and anything
            // not fulfilled plays Default even if IsReceived is set.
            if( IsFulfiled )
            {
                driver.Play( IsReceived ? "Received" : "Fulfilled" );
            }
            else
            {
                driver.Play("Default");
            }
        }
    }
}
