/*
 * Shrinks the UILabel horizontally when scaleWidth is set and its width exceeds maxWidth, scaling
 * x by maxWidth / width (200 wide with a maximum of 100 gives 0.5); it acts only when UpdateLabel
 * is called.
 */
using UnityEngine;
using Common;

[RequireComponent(typeof(UILabel))]
public class LabelConstraint : MonoBehaviour {

	private UILabel label;
	protected Vector3 localScale;

	public bool scaleWidth = false;
	public int maxWidth = 100;

	public void Awake()
	{
		label = GetComponent<UILabel>();
		localScale = Vector3.one;
	}

	public void UpdateLabel()
	{
		if( scaleWidth && label.width > maxWidth ) {
			float rate = (float)maxWidth / (float)label.width;
			if( localScale.x != rate ) {
				localScale = new Vector3( rate, 1.0f, 1.0f );
				transform.localScale = localScale;
				Common.Debug.LogFormat( "Label shrinked" );
			}
		}
	}
}
