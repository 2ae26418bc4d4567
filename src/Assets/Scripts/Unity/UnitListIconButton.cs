using System;
using UnityEngine;
using Sound;

/// <summary>
/// Icon button of the unit list that reports taps and long taps.
/// </summary>
[RequireComponent(typeof(UIButton))]
public class UnitListIconButton : MonoBehaviour
{
    /// <summary>
    /// Declaration of tap delegate.
    /// </summary>
    public delegate void OnTapDelegate(UnitListIconButton sender);

    /// <summary>
    /// Declaration of long tap delegate.
    /// </summary>
    public delegate void OnLongTapDelegate(UnitListIconButton sender);

    /// <summary>
    /// Event is called when you tap
    /// </summary>
    public event OnTapDelegate OnTapEvent;

    /// <summary>
    /// Event is called when you are long tap
    /// </summary>
    public event OnTapDelegate OnLongTapEvent;

    /// <summary>
    /// Flag is press
    /// </summary>
    protected bool isPressed = false;

    /// <summary>
    /// Flag is cancel
    /// </summary>
    protected bool isCanceled = false;

    /// <summary>
    /// Start time
    /// </summary>
    protected float beginTime;

    /// <summary>
    /// Long tap interval
    /// </summary>
    protected float longTapInterval = 0.3f;

    /// <summary>
    /// selectNumberPanel
    /// </summary>
    public GameObject selectNumberPanel;

    /// <summary>
    /// listCharaFrame
    /// </summary>
    public GameObject listCharaFrame;

    /// <summary>
    /// listCharaRere
    /// </summary>
    public GameObject listCharaRere;

    /// <summary>
    /// listCharaElement
    /// </summary>
    public GameObject listCharaElement;

    /// <summary>
    /// Property of UnitData
    /// </summary>
    public Data.UnitData UnitData { get; set; }

    /// <summary>
    /// Property of UserData
    /// </summary>
    public object UserData { get; set; }

    /// <summary>
    /// Click navigation
    /// </summary>
    private void OnClick()
    {
        // isCanceled is set once a long tap fires, so the release click is not also reported as a
        // tap.
        if (this.isCanceled)
        {
            return;
        }
        // With no tap handler attached, a negative sound plays instead.
        if (OnTapEvent != null)
        {
            SoundManager.PlaySE("GS_Tick_High02");
        }
        else
        {
            SoundManager.PlaySE("GS_Select_Negative");
        }
        if (OnTapEvent != null)
        {
            this.OnTapEvent(this);
        }
    }

    /// <summary>
    /// Action of push switch
    /// </summary>
    /// <param name="pressed">Is Pressed</param>
    private void OnPress(bool pressed)
    {
        this.isPressed = pressed;
        if (pressed)
        {
            // Each new press clears the previous cancel.
            this.isCanceled = false;
            // realtimeSinceStartup ignores Time.timeScale, so long-tap timing holds while the game
            // is paused.
            this.beginTime = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Dragging cancels the long tap
    /// </summary>
    /// <param name="delta"></param>
    private void OnDrag(Vector2 delta)
    {
        // A drag stops the long-tap timer so scrolling the list does not trigger it. isCanceled is
        // left unchanged.
        this.isPressed = false;
    }

    /// <summary>
    /// Update
    /// </summary>
    private void Update()
    {
        // The long tap fires once the press is held past longTapInterval; for example, a press at
        // 10.0 s fires on the first frame after 10.3 s.
        if (this.isPressed && this.beginTime + this.longTapInterval < Time.realtimeSinceStartup)
        {
            if (this.OnLongTapEvent != null)
            {
                this.OnLongTapEvent(this);
                SoundManager.PlaySE("GS_Select_Positive");
                // Only a handled long tap suppresses the following click. When it is unhandled,
                // the release can still tap.
                this.isCanceled = true;
            }
            else
            {
                SoundManager.PlaySE("GS_Select_Negative");
            }

            // isPressed is cleared so a held press fires only once.
            this.isPressed = false;
        }
    }
}
