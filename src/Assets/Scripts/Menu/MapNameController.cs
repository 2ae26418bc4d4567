/*
 * Keeps a map name and copies each value set through MapName into nameLabel when one is assigned.
 * Start stores the attached Animator in anim.
 */
using UnityEngine;

public class MapNameController : MonoBehaviour {

    public UILabel nameLabel;
    public string mapName = string.Empty;

	protected Animator anim;

	// Use this for initialization
	void Start () {
		anim = GetComponent <Animator> ();
	}

    public string MapName
    {
        get
        {
            return mapName;
        }

        set
        {
            mapName = value;
            if (nameLabel != null)
            {
                nameLabel.text = mapName;
            }
        }
    }
}
