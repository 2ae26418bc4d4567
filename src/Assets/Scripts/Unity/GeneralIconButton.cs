using System;
using UnityEngine;
using Sound;

/// <summary>
/// 一覧のアイコンボタン. タップとロングタップを通知する (UnitListIconButton と同じ作り).
/// </summary>
public class GeneralIconButton : MonoBehaviour
{
    /// <summary>
    /// タップ/ロングタップの通知.
    /// </summary>
    public delegate void OnTapDelegate(GeneralIconButton sender);

    /// <summary>
    /// タップされた時.
    /// </summary>
    public event OnTapDelegate OnTapEvent;

    /// <summary>
    /// 長押しされた時.
    /// </summary>
    public event OnTapDelegate OnLongTapEvent;

    /// <summary>
    /// 長押しと判定するまでの時間.
    /// </summary>
    public float longTapInterval = 0.3f;

    protected bool isPressed = false;

    /// <summary>
    /// 長押しを通知したら、離した時のタップは通知しない.
    /// </summary>
    protected bool isCanceled = false;

    /// <summary>
    /// 押している時間.
    /// </summary>
    protected float pressTime;

    protected bool isEnabled = true;

    /// <summary>
    /// ボタンの有効/無効. 無効の時はコライダー(UIButton)を切り、タップを受けない.
    /// </summary>
    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
        set
        {
            isEnabled = value;
            UIButton button = GetComponent<UIButton>();
            if (button != null)
            {
                button.isEnabled = value;
            }
            else
            {
                Collider c = GetComponent<Collider>();
                if (c != null)
                {
                    c.enabled = value;
                }
            }
            if (!value)
            {
                isPressed = false;
            }
        }
    }

    private void OnClick()
    {
        if (!isEnabled || isCanceled)
        {
            isCanceled = false;
            return;
        }
        if (OnTapEvent != null)
        {
            SoundManager.PlaySE("GS_Tick_High02");
            OnTapEvent(this);
        }
        else
        {
            SoundManager.PlaySE("GS_Select_Negative");
        }
    }

    private void OnPress(bool pressed)
    {
        if (!isEnabled)
        {
            return;
        }
        isPressed = pressed;
        if (pressed)
        {
            isCanceled = false;
            pressTime = 0f;
        }
    }

    /// <summary>
    /// ドラッグしたら長押しにしない.
    /// </summary>
    private void OnDrag(Vector2 delta)
    {
        isPressed = false;
    }

    private void Update()
    {
        if (!isPressed)
        {
            return;
        }
        pressTime += Time.deltaTime;
        if (pressTime > longTapInterval)
        {
            isPressed = false;
            if (OnLongTapEvent != null)
            {
                isCanceled = true;
                SoundManager.PlaySE("GS_Select_Positive");
                OnLongTapEvent(this);
            }
            else
            {
                SoundManager.PlaySE("GS_Select_Negative");
            }
        }
    }
}
