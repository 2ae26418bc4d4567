/*
 * Moves, places, fades and reparents UI objects found by name, converting between several
 * coordinate forms: raw world positions, screen values scaled by UIRootFinder's screen size,
 * widget positions and named preset slots. Movement is handed to iTween. Fades are queued as
 * string tasks that Update applies one step per call until each task's step count reaches zero.
 * The preset slots depend on an object named board, and the screen-based helpers on objects named
 * Camera and DemoPanel.
 */
using UnityEngine;
using System.Collections.Generic;
public class SpriteController : MonoBehaviour {
	//全ての描画物に共通する
	//タスク型でリストにためて1frameごとに1回呼び出す
	public SpriteController()
	{
		// Each task is [kind, object name, alpha step, remaining steps]. Update reads index 3 of
		// every task, so each task needs at least four entries.
		taskList = new List<List<string>>();
	}
	//タスクリスト
	List<List<string>> taskList;
	//ワールドポジションからウィドスポジションへの纏め
	public static Vector3 GetWidPos(Vector3 worldPos){
		// Screen.width*2/Screen.height is integer division, so at 1280x720 it gives 3, not 3.56,
		// before scaling by screen width. x is then shifted left by half of that factor.
		float gPos = Screen.width*2/Screen.height*UIRootFinder.GetScreenSize().x;//(1working/horizontal unit);
		Vector3 pos = new Vector3(
		                          gPos*worldPos.x-gPos/2,
		                          gPos*(worldPos.y),
		                          0);
		return pos;
	}
	public static Vector3 GetWorldPosFromScreenPos(Vector3 screenPos){
		Vector2 vec = UIRootFinder.GetScreenSize();
		// Divides by the screen size and doubles y: at 1280x720, (640,360) becomes (0.5,1).
		Vector3 pos = new Vector3(screenPos.x/vec.x,
		                          screenPos.y/vec.y*2,
		                          0
		                          );
		return pos;
	}

	// Update is called once per frame
	public void Update () {
		// Each pending fade steps once per call, and a task whose count has reached zero is then
		// removed from the list.
		if(taskList.Count>0){
			for(int i=0;i<taskList.Count;i++){
				if(taskList[i][0] == "fadeTo")fadeTask(taskList[i]);
				if(taskList[i][3] == "0"){
					taskList.Remove(taskList[i]);
				}
			}
		}
	}
	//移動系のメソッド
	public void MoveBy(GameObject target,float duration,Vector3 vec){
		iTween.MoveBy(target,vec,duration);
	}
	public void MoveTo(GameObject target,float duration,Vector3 vec){
		iTween.MoveTo(target,vec,duration);
	}
	public void MoveTo_s(GameObject target,float duration,Vector3 vec){
		//input 0 to 1
		Vector3 worldPos = GetWorldPosFromScreenPos(vec) + GameObject.Find("DemoPanel").transform.position;

		// The screen value has already been converted and offset by the DemoPanel object's
		// position, so the tween goes to an absolute world point.
		MoveTo(target,duration,worldPos);
	}
	//by screen
	public void MoveBy_s(GameObject target,float duration,Vector3 vec){

		GameObject camera = GameObject.Find("Camera");
		Camera cam = camera.GetComponent<Camera>();
		// Subtracting the current position turns the camera's world point into the relative move
		// iTween.MoveBy expects, so the object ends at that screen point.
		Vector3 worldPos = cam.ScreenToWorldPoint(vec) - target.transform.position;
		MoveBy(target,duration,worldPos);
	}
	//by widget pos
	public void MoveTo_wid(GameObject target,float duration,Vector3 vec){
		//そのままではスクリーン座標での移動になってしまうので、
		float gPos = Screen.width*2/Screen.height*UIRootFinder.GetScreenSize().x;//(1working/horizontal unit);
		Vector3 worldPos = GetWidPos(vec);
		iTween.MoveTo(target,worldPos,duration);
	}

	public void PlaceBy(GameObject target,Vector3 vec){
		target.transform.position += vec;
	}
	public void PlaceTo(GameObject target,Vector3 vec){
		target.transform.position = vec;
	}
	//by screen
	public void PlaceBy_s(GameObject target,Vector3 vec){
		GameObject camera = GameObject.Find("Camera");
		Camera cam = camera.GetComponent<Camera>();
		// Half the screen size is added before conversion, so the input is measured from the
		// screen centre.
		target.transform.position += cam.ScreenToWorldPoint(vec+new Vector3(UIRootFinder.GetScreenSize().x/2,UIRootFinder.GetScreenSize().y/2,0));
	}
	//by screen
	public void PlaceTo_s(GameObject target,Vector3 pos){
		//input 0 to 1

		Vector3 worldPos = GetWorldPosFromScreenPos(pos) + GameObject.Find("DemoPanel").transform.position;

		target.transform.position = worldPos;
	}
	//by widpos
	public void PlaceTo_wid(GameObject target,Vector3 pos){

		// Both axes scale by screen width. With a width of 1280, (0.5,0.2) gives the local
		// position (0,256).
		target.transform.localPosition = new Vector3(-UIRootFinder.GetScreenSize().x/2 + UIRootFinder.GetScreenSize().x*pos.x,UIRootFinder.GetScreenSize().x*pos.y,0);
	
	}

	public void MoveToConstPos(GameObject target,float duration,string pos){
		//opsList map
		Dictionary<string ,Vector3>posList = new Dictionary<string, Vector3>();
		// A fresh table is built on each call from the target's current size. An unknown name
		// throws KeyNotFoundException.
		GetConstPos(target,ref posList );
		MoveTo_s(target,duration, posList[pos]);
	}

	public void PlaceToConstPos(GameObject target,string pos){
		//opsList map
		Dictionary<string ,Vector3>posList = new Dictionary<string, Vector3>();
		GetConstPos(target,ref posList );
		PlaceTo_s(target,posList[pos]);
		
	}

	//リストを作ってそこから持ってくる
	public void GetConstPos(GameObject target,ref Dictionary<string,Vector3> posList){
		//画面のサイズを取得
		Vector2 screenSize = UIRootFinder.GetScreenSize();
		//targetのサイズを参照
		Vector2 tSize = target.GetComponent<UISprite>().localSize;
		//表示したい位置は画面サイズと対象サイズから
		//めっせーじうぃんどの高さの取得 + つじつま合わせ	+対象面の高さ正規化
		float msgSpriteHeight = GameObject.Find("board").GetComponent<UISprite>().height * 0.95f  + tSize.y/2;
		//初期化したのをポジションリストに登録
		posList.Add("left",new Vector3(screenSize.x*-0.33f,msgSpriteHeight,0));
		// Values are in screen units and later pass through GetWorldPosFromScreenPos: at 1280x720,
		// "left" has x -422.4, which becomes -0.33. posList must start empty, since Dictionary.Add
		// throws on a key already present.
		posList.Add("right",new Vector3(screenSize.x*0.33f,msgSpriteHeight,0)
		            );
		posList.Add("out-left",new Vector3(-screenSize.x/2 - tSize.x,msgSpriteHeight,0)
		            );
		posList.Add("out-right",new Vector3(screenSize.x/2+ tSize.x,msgSpriteHeight,0)
		            );
		posList.Add("top",new Vector3(0,screenSize.y-tSize.y/2,0));
		posList.Add("bottom",new Vector3(0,tSize.y/2,0));
		posList.Add("out-top",new Vector3(0,screenSize.y + tSize.y,0));
		posList.Add("out-bottom",new Vector3(0,-tSize.y,0));
	}

	public void SetPosition(GameObject target,Vector2 pos){
		float screen_ac;
		screen_ac = UIRootFinder.GetScreenSize().x/UIRootFinder.GetScreenSize().y;
		// Maps 0..1 onto -1..1, with x stretched by the aspect ratio: (0.5,0.5) gives the origin
		// and (1,0) gives (aspect,-1).
		target.transform.localPosition = new Vector3((pos.x*2-1)*screen_ac,pos.y*2 -1,0);
	}
	//親子関係を持たせる
	public void SetParent(GameObject parent,GameObject child){
		child.transform.parent = parent.transform;
	}
	//フェードを掛けさせる
	public void fadeTo(GameObject target,float duration,float alpha){
		UISprite uisprite = target.GetComponent<UISprite>();
		fadeTo(uisprite,duration,alpha);
	}
	public void fadeTo(UISprite sp,float duration,float alpha){
		// The stored step is the difference from the current alpha, split into duration*60 parts
		// with a minimum of one. Fading from 0 to 1 over 0.5 gives 30 steps of about 0.033, and a
		// duration of 0 applies the whole change in one step.
		alpha -= sp.alpha;
		int splitCount = Mathf.Max(1, (int)(duration*60));
		float splineAlpha = alpha/splitCount;
		List<string> task = new List<string>();
		task.Add("fadeTo");//メソッド判別用
		task.Add(sp.gameObject.name);
		task.Add(splineAlpha.ToString());
		task.Add(splitCount.ToString());
		taskList.Add(task);
	}
	public void fadeTask(List<string> task){
		// The object is looked up by name on every step, so it must keep its name while the fade
		// runs.
		UISprite sp = GameObject.Find(task[1]).GetComponent<UISprite>();
		sp.alpha += float.Parse(task[2]);
		task[3] = (int.Parse(task[3])-1).ToString();
	}
	public void talkTarget(string _target){
		if(_target == "none"){
			// "none" moves the object named tongari to x 10000 and keeps its y and z.
			GameObject togWin = GameObject.Find("tongari");
			Vector3 tPos = togWin.transform.position;
			togWin.transform.position = new Vector3(10000,tPos.y,tPos.z);
		}else{
			GameObject target = GameObject.Find(_target);
			GameObject togWin = GameObject.Find("tongari");
			// A target at an x greater than 0 puts the marker at 0.3 and flips it. An x of 0 or
			// less counts as the left side.
			float x = (target.transform.position.x > 0)? 0.3f:-0.3f;
			Vector3 tPos = togWin.transform.position;
			togWin.transform.position = new Vector3(x,tPos.y,tPos.z);
			if(target.transform.position.x > 0){
				togWin.GetComponent<UISprite>().flip = UIBasicSprite.Flip.Horizontally;
			}else{
				togWin.GetComponent<UISprite>().flip = UIBasicSprite.Flip.Nothing;
			}
		}
	}



	//キャラクター画像の差分を変えたりできるようにする
	public void changeSpriteImage(GameObject target,string image){
		UISprite us = target.GetComponent<UISprite>();
		// Only the sprite name is set here. Position, size and alpha are not touched.
		us.spriteName = image;
	}

	public void jumpBy(Vector2 vec){

	}
}
