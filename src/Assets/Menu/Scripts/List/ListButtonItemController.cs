/*
 * A list button that stores caller-defined string, int and float values and raises OnTapEvent with
 * itself when FireTap is called, ignoring the button passed in.
 */
using UnityEngine;
using Common;

public class ListButtonItemController : MonoBehaviour {

    public UIButton button;
    public UILabel label;

    [HideInInspector]
    public string valueString = string.Empty;
    [HideInInspector]
    public int valueInt;
    [HideInInspector]
    public float valueFloat;

    public delegate void OnTapDelegate( ListButtonItemController sender );
    public event OnTapDelegate OnTapEvent;

    public void Start () {
	}

    public void SetLabel( string str )
    {
        // The label is optional; without one SetLabel does nothing.
        if( label != null )
        {
            label.text = str;
        }
    }

    public UIButton GetButton()
    {
        return button;
    }

    public void FireTap( UIButton sender )
    {
        OnTapEvent( this ); 
    }


}
