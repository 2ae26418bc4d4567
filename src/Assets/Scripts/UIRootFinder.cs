/*
 * Static lookups for the UIRoot found by object name and for sizes; the screen size is fixed at
 * 640 by 1136.
 */
using UnityEngine;
//どうしても必要だけど直参照したくないときはコレを使って回避

public class UIRootFinder {

	
	public static UIRoot GetUIRoot(){
		return GameObject.Find ("UI Root").GetComponent<UIRoot> ();
	}
	
	//ルート設定画像サイズ取得
	public static Vector2 GetResolutionSize(){
		Vector2 size = new Vector2((float)GetUIRoot().manualWidth,(float)GetUIRoot().manualHeight);
		return size;
	}
	//画面サイズ取得
	public static Vector2 GetScreenSize(){
		return new Vector2(640f,1136f);
	}
}
