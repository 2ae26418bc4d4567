using UnityEngine;

/// <summary>
/// Stamina棒を伸縮させる処理.
/// TypeがSlicedのSpriteに対し、スクリプト内で最大値、現在値を共有しゲージを伸び縮みさせる.
/// </summary>
public class StaminaBarController : MonoBehaviour
{
	/// <summary>
	/// 表示するスプライト.
	/// </summary>
	public UISprite foreground;
	public UIProgressBar progressBar;
	public UILabel label;

	protected float max_;
	protected float value_;

	/// <summary>
	/// 最大値を更新.
	/// </summary>
	/// <param name="max">Max.</param>
	public void SetMax (float max)
	{
		max_ = max;
	}

	/// <summary>
	/// 現在値を更新.
	/// </summary>
	/// <param name="value">Value.</param>
	public void SetValue (float value)
	{
		value_ = value;
		// SetMax must be called first, because the bar is the ratio value / max_.
		progressBar.value = value / max_;
		// Values below 1 hide the foreground so no sliver shows at near-zero stamina.
		if( value < 1 ) {
			foreground.enabled = false;
		} else {
			foreground.enabled = true;
		}
		// D3 pads to three digits, e.g. 45 shows as "045". Longer numbers are not cut.
		string showText = string.Format ("Stamina {0:D3} / {1:D3}", (int)value_, (int)max_);
		label.text = showText;
	}
}
