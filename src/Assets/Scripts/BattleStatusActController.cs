/*
 * One action row of the status popup; lineAct_ names the row ("front", "middle" or "back") that
 * the popup fills.
 */
using UnityEngine;

public class BattleStatusActController : MonoBehaviour {
	public string lineAct_ = "front";
	public UILabel name_;
	public UILabel desc_;

	public string nameTex {
		set {
			name_.text = value;
		}
	}
	public string descTex {
		set {
			desc_.text = value;
		}
	}

	public void Init(){
		nameTex = string.Empty;
		descTex = string.Empty;
	}
}
