using UnityEngine;

/// <summary>
/// 強制的にアニメーションを反転させないようにするコンポーネント。
/// Start() or Update() の処理中に使わないと無効
/// 
/// 親の scale.z が (-) になったとき発動し会いスケールを補正する
/// Update() でも対応している理由
/// プレハブ生成時親子関係の初期化よりスケールの反転が遅いケースがある
/// その対策です
/// </summary>
[ExecuteInEditMode]
public class NoFlipEffect : MonoBehaviour {
	/// <summary>
	/// Makes sure the z scale is negated at most once, since a second negation would undo the
	/// correction.
	/// </summary>
	private bool	isFlip;
	// Use this for initialization
	void Start () {
		if(!isFlip){
			GameObject	parentObj	= transform.parent.gameObject;
			if (parentObj)
			{
				if(parentObj.transform.localScale[2] < 0){
					Vector3	local	= transform.localScale;
					// The parent's z is negative, so negating ours keeps the combined world z
					// scale positive.
					local[2]	*= -1;
					transform.localScale = local;
				}
			}
			isFlip	= true;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(!isFlip){
			GameObject	parentObj	= transform.parent.gameObject;
			if (parentObj)
			{
				if(parentObj.transform.localScale[2] < 0){
					Vector3	local	= transform.localScale;
					local[2]	*= -1;
					transform.localScale = local;
				}
			}
			isFlip	= true;
		}
	}
}
