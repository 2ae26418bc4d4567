/*
 * A yes/no dialog that fills its title, message and button labels, records the pressed button in
 * Result, and notifies listeners before closing. Each button has its own event plus the shared
 * OnPressEvent; the Attach methods keep at most one delegate per button registered through them,
 * and both are detached after any press so the next use of the reused dialog starts without them.
 */
using UnityEngine;

public class YesNoDialogController : Menu.DialogController
{
    public Responer resp;

    public UILabel messageLabel;
    public UILabel yesButtonLabel;
    public UILabel noButtonLabel;

    public enum ResultType
    {
        No,
        Yes
    }

    public ResultType Result { get; protected set; }

    public delegate void OnPressYesDelegate( YesNoDialogController sender );
    public delegate void OnPressNoDelegate( YesNoDialogController sender );
    public System.Action<YesNoDialogController> OnPressEvent;
    public event OnPressYesDelegate OnPressYesEvent;
    public event OnPressNoDelegate OnPressNoEvent;

    /// <summary>
    /// Remembers the delegate added by AttachYesEvent so it can be removed again; handlers added to
    /// OnPressYesEvent directly are not tracked.
    /// </summary>
    protected OnPressYesDelegate activePressYesDelegate = null;
    protected OnPressNoDelegate activePressNoDelegate = null;

    public void AttachYesEvent( OnPressYesDelegate e )
    {
        // Detaching first means attaching twice replaces the earlier delegate instead of firing
        // both.
        DetachPressYesEvent();
        OnPressYesEvent += e;
        activePressYesDelegate = e;
    }

    public void DetachPressYesEvent()
    {
        if( activePressYesDelegate == null )
        { return;   }

        OnPressYesEvent -= activePressYesDelegate;

        activePressYesDelegate = null;
    }


    public void AttachNoEvent( OnPressNoDelegate e )
    {
        DetachPressNoEvent();
        OnPressNoEvent += e;
        activePressNoDelegate = e;
    }

    public void DetachPressNoEvent()
    {
        if( activePressNoDelegate == null )
        { return;   }

        OnPressNoEvent -= activePressNoDelegate;

        activePressNoDelegate = null;
    }

    private string defaultTitle = "Information";

    public void SetMessage( string title, string message )
    {
        // An empty title falls back to "Information"; the one-argument overload always uses that
        // title.
        if( title == string.Empty )
        {
            title = defaultTitle;
        }
        titleLabel.text = title;
        messageLabel.text = message;
    }

    public void SetMessage( string message = "" )
    {
        titleLabel.text = defaultTitle;
        messageLabel.text = message;
    }

    public void SetButtonLabel( string textYes = "YES", string textNo = "NO" )
    {
        yesButtonLabel.text = textYes;
        noButtonLabel.text = textNo;
    }

    public void OnPressYes()
    {
        Sound.SoundManager.PlaySE( "GS_Select_Positive" );
        Result = ResultType.Yes;

        // The button-specific event fires before OnPressEvent, both after Result is set, so
        // handlers can read sender.Result.
        if( OnPressYesEvent != null )
        {
            OnPressYesEvent( this );
        }
        if( OnPressEvent != null )
        {
            OnPressEvent( this );
        }
        Common.Debug.Log( "PressYES" );

        // OnPressEvent is not cleared here, so a delegate assigned to it stays until it is
        // replaced.
        DetachPressNoEvent();
        DetachPressYesEvent();

        OnCloseDialog();
    }

    public void OnPressNo()
    {
        Sound.SoundManager.PlaySE( "GS_Select_Negative" );
        Result = ResultType.No;

        if( OnPressNoEvent != null )
        {
            OnPressNoEvent( this );
        }

        if( OnPressEvent != null )
        {
            OnPressEvent( this );
        }
        Common.Debug.Log( "PressNO" );

        DetachPressNoEvent();
        DetachPressYesEvent();

        OnCloseDialog();
    }

    public virtual void OnCloseDialog()
    {
        // Labels are blanked before closing so the previous text does not show on the next use.
        titleLabel.text = string.Empty;
        messageLabel.text = string.Empty;
        Close();
    }
}
