/*
 * Spawns a character from a Demo prefab under DemoPanel, renames it and its face child after the
 * given name, and stands it above the board sprite.
 */
using UnityEngine;

public class CharacterCreator : MonoBehaviour {
	public CharacterCreator () { }
	public GameObject create(string name, string prefab,bool isFlippedX)
	{
		GameObject obj = AssetLoader.Load<GameObject>("Demo/" + prefab + ".prefab");

		//ベースから作成
		GameObject g = Instantiate (obj) as GameObject;
		float charaimageh = g.GetComponent<UISprite> ().height;
		float boardh = GameObject.Find ("board").GetComponent<UISprite> ().height * 0.95f;

		g.name = name;
		if (g.transform.FindChild ("face") != null) {
			g.transform.FindChild ("face").name = name+"face";}
		//座標を入れる
		g.transform.parent = GameObject.Find ("DemoPanel").transform;
		// A negative x scale mirrors the character when isFlippedX is set.
		g.transform.localScale = new Vector3 (1*(isFlippedX?-1:1), 1, 1);
		Common.Debug.Log (charaimageh);
		// For example, an image height of 400 and a board height of 200 give y = 200 + 190 = 390.
		g.transform.localPosition = new Vector3 (-100, charaimageh / 2f + boardh, 0);
		return g;
	}
}
