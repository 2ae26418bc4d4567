/*
 * Runs a scene script one line at a time. The loader supplies each line as a list of strings: the
 * first entry is a command such as @sprite, or plain dialogue text, and the other entries are
 * key:value pairs. RunScript(int) turns those pairs into a Hashtable, fills in defaults for
 * missing keys, and passes the work to the sprite, window, character and talk helpers made in the
 * constructor. The parameterless RunScript moves through the lines with an internal counter and
 * pauses while isWait is set or while a @delay count is still running down. init must run after
 * demoScript is assigned and before stepping begins.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class ScriptController
{
	public ScriptLoader loader;
	public TalkManager talkManager;
	public SpriteCreator spriteCreator;
	public SpriteController spriteController;
	public CharacterCreator characterCreator;

	/// <summary>
	/// Copied into the loader by init, so assign it before init is called.
	/// </summary>
	public TextAsset demoScript;

	int delayTime;
	public bool isWait;

	/// <summary>
	/// Index of the next line RunScript() will execute. It grows by one on each executed call and
	/// is not limited by the script length.
	/// </summary>
	int scriptNo;
	public ScriptController()
	{
		loader = new ScriptLoader();
		talkManager = new TalkManager();
		spriteCreator = new SpriteCreator();
		spriteController = new SpriteController();
		characterCreator = new CharacterCreator();
	}
	// Use this for initialization
	public void init () {
		loader.demoScript = demoScript;
		loader.LoadFile();
		scriptNo = 0;

		delayTime = 0;
		isWait = false;
	}
	
	/// <summary>
	/// Executes one script line. Keys missing from the line read as null from the Hashtable, which
	/// is how each branch picks its defaults. A key read without a null check is required, and
	/// leaving it out throws NullReferenceException. A first entry that matches no command,
	/// including an unknown @ word, is shown as dialogue with " ▼" appended.
	/// </summary>
	public void RunScript (int scriptID)
	{
		//コマンド型でかつコマンドで終わるところまで来たら
		if(loader.scriptList.Count <= scriptID)return;
		List<string> splitScript = loader.scriptList[scriptID];
		//コマンド型によって変える
		string method = splitScript[0];
		Common.Debug.Log(method);
		Hashtable h = new Hashtable();
		// Every entry after the command becomes a key:value pair. A repeated key makes
		// Hashtable.Add throw.
		CreateHashTable(ref h,ref splitScript);

		if(method == "@sprite"){
			//立絵表示
			List<float> point = new List<float>();
			// The preset words become a ±100000 coordinate on one axis, passed to Create. Any
			// other text must be a list such as (10,20), and only its first two numbers are used.
			if(h["pos"] == null){
				point.Add(0);
				point.Add(0);
			}else if(h["pos"].ToString() == "bottom"){
				point.Add(0);
				point.Add(-100000);
			}else if(h["pos"].ToString() == "top"){
				point.Add(0);
				point.Add(100000);
			}else if(h["pos"].ToString() == "left"){
				point.Add(-100000);
				point.Add(0);
			}else if(h["pos"].ToString() == "right"){
				point.Add(100000);
				point.Add(0);
			
			}else {
				GetValueListFromString(h["pos"].ToString(),ref point);
			}
			List<float> size = new List<float>();
			// A missing size means (1,1), "fit" sends (-1,-1) and "auto" sends (1000,1000). Other
			// text is parsed as numbers.
			if(h["size"] == null){
				size.Add(1.0f);
				size.Add(1.0f);
			}else if(h["size"].ToString() == "fit"){
				size.Add(-1);
				size.Add(-1);
			}else if(h["size"].ToString() == "auto"){
				size.Add(1000);
				size.Add(1000);
			}else {
				GetValueListFromString(h["size"].ToString(),ref size);
			}


			GameObject parent = null;
			if(h["parent"] != null){
				parent = GameObject.Find(h["parent"].ToString());
			}
			bool dir = false;
			if(h["dir"] != null && h["dir"].ToString() == "right"){
				dir = true;
			}

			int depth = 0;
			if(h["depth"] != null){
				// int.Parse throws on text that is not a whole number.
				depth = int.Parse(h["depth"].ToString());
			}

			spriteCreator.Create(
				h["name"].ToString(),
				h["atlas"].ToString(),
				h["image"].ToString(),
				new Vector2(point[0],point[1]),
				new Vector2(size[0],size[1]),
				dir,
				depth,
				parent
				);
			// Create must have made an object with this name that has a parent, because the
			// parent's world position is the base for the placement below.
			Vector3 basePos = GameObject.Find(h["name"].ToString()).transform.parent.transform.position;
			//配置
			if(h["pos"] == null){
				//ここでポジション指定が無い場合、呼び出しで指定する。
			}else if(h["pos"].ToString() == "left"){
				GameObject target = GameObject.Find(h["name"].ToString());
				// Sizes are normalised by screen size. With a 1280x720 screen and a scale.x of
				// 640, width is 0.5 and aspect about 1.78, so the sprite starts at x =
				// (-1-0.5)*1.78 ≈ -2.67 plus the base, then slides right by 0.3/1.78 ≈ 0.17 over
				// one second.
				float width = target.transform.localScale.x/UIRootFinder.GetScreenSize().x;
				float height = target.transform.localScale.y/UIRootFinder.GetScreenSize().y;
				
				GameObject board = GameObject.Find("board");
				// An object named "board" with a UISprite must exist. Its height raises the sprite
				// by 1.9 board heights.
				float boardHeight = board.GetComponent<UISprite>().height/UIRootFinder.GetScreenSize().y;
				float aspect = UIRootFinder.GetScreenSize().x/UIRootFinder.GetScreenSize().y;
				
				spriteController.PlaceTo(target,
				                         new Vector3((-1-width)*aspect+basePos.x,
				            				height+boardHeight*1.9f+basePos.y,0)
				                         );
				spriteController.MoveBy(target,1.0f,
				                             new Vector3(0.3f/aspect,0,0)
				                             );
			}else if(h["pos"].ToString() == "right"){
				GameObject target = GameObject.Find(h["name"].ToString());
				float width = target.transform.localScale.x/UIRootFinder.GetScreenSize().x;
				float height = target.transform.localScale.y/UIRootFinder.GetScreenSize().y;
				
				GameObject board = GameObject.Find("board");
				float boardHeight = board.GetComponent<UISprite>().height/UIRootFinder.GetScreenSize().y;
				float aspect = UIRootFinder.GetScreenSize().x/UIRootFinder.GetScreenSize().y;
				
				// Mirror of the left case: the sprite starts off to the right and slides left by
				// the same amount.
				spriteController.PlaceTo(target,
				                         new Vector3((1+width)*aspect+basePos.x,
				            				height+boardHeight*1.9f+basePos.y,0)
				                         );
				spriteController.MoveBy(target,1.0f,
				                             new Vector3(-0.3f/aspect,0,0)
				                             );
			}
			else if(h["pos"].ToString() == "bottom"){
				GameObject target = GameObject.Find(h["name"].ToString());
				// The position is reset to the origin first. The sprite then starts one normalised
				// height below the base and rises by twice that height over one second.
				target.transform.position = new Vector3(0,0,0);
				Common.Debug.Log("target height " + target.transform.localScale.y);
				spriteController.PlaceTo(target,
				                         new Vector3(basePos.x,-target.transform.localScale.y/UIRootFinder.GetScreenSize().y + basePos.y,0)
				                         );
				//メッセージウィンドウの裏から入ってくるように
				spriteController.MoveBy(target,1.0f,
				               new Vector3(0,target.transform.localScale.y/UIRootFinder.GetScreenSize().y*2,0));
			}
		}else if(method == "@window"){
			List<float> point = new List<float>();
			if(h["pos"] == null){
				point.Add(0);
				point.Add(0);
			}else {
				GetValueListFromString(h["pos"].ToString(),ref point);
			}

			List<float> size = new List<float>();
			// Unlike @sprite, size has no default here and must be given.
			GetValueListFromString(h["size"].ToString(),ref size);

			int depth = 0;
			if(h["depth"] != null){
				depth = int.Parse(h["depth"].ToString());
			}
			spriteCreator.CreateWindow(
				h["name"].ToString(),
				h["atlas"].ToString(),
				h["image"].ToString(),
				new Vector2(point[0],point[1]),
				new Vector2(size[0],size[1]),
				depth
				);
		
		}else if(method == "@moveby"){
			List<float> to = new List<float>();
			// vec must hold three numbers, such as (1,0,0).
			GetValueListFromString(h["vec"].ToString(),ref to);
			spriteController.MoveBy(
				GameObject.Find(h["target"].ToString()),
				float.Parse(h["duration"].ToString()),
				new Vector3(to[0],to[1],to[2])
				);
		}else if(method == "@moveby_s"){
			List<float> to = new List<float>();
			GetValueListFromString(h["vec"].ToString(),ref to);
			// duration goes through int.Parse here, so a value such as 1.5 throws FormatException.
			spriteController.MoveBy_s(
				GameObject.Find(h["target"].ToString()),
				int.Parse(h["duration"].ToString()),
				new Vector3(to[0],to[1],to[2])
				);
		}else if(method == "@move"){
			float duration = 1;
			if(h["duration"] != null){
				duration = float.Parse(h["duration"].ToString());
			}
			// to must be one of the names GetConstPos registers, otherwise the dictionary lookup
			// throws.
			spriteController.MoveToConstPos(GameObject.Find(h["target"].ToString()),
			                                 duration,
			                                 h["to"].ToString());
		}else if(method == "@character"){
			string name;
			if(h["name"] == null){
				name = "noName";
			}else {
				name = h["name"].ToString();

			}
			bool flipX;
			if(h["flipX"] == null){
				flipX = false;
			}else{
				// bool.Parse accepts true or false in any letter case and throws on other text.
				flipX = bool.Parse(h["flipX"].ToString());
			}
			characterCreator.create(
				name,
				h["prefab"].ToString(),
				flipX
				);
		}else if(method == "@placeTo"){
			List<float> to = new List<float>();
			GetValueListFromString(h["pos"].ToString(),ref to);
			// Only two numbers are read, and the cast to Vector3 sets z to 0.
			spriteController.PlaceTo(GameObject.Find(h["target"].ToString()),(Vector3)new Vector2(to[0],to[1]
			                                          ));
		}else if(method == "@placeTo_wid"){
			List<float> widPos = new List<float>();
			GetValueListFromString(h["widpos"].ToString(),ref widPos);
			spriteController.PlaceTo_wid(GameObject.Find(h["target"].ToString()),
			                           new Vector3(widPos[0],widPos[1],0));
		}else if(method == "@setPosition"){
			List<float> pos = new List<float>();
			// Keys are tried in the order screen, pos, widpos. When none of them is present the
			// line does nothing.
			if(h["screen"] != null){
				GetValueListFromString(h["screen"].ToString(),ref pos);
				spriteController.SetPosition(GameObject.Find(h["target"].ToString()),new Vector2(pos[0],pos[1]));
			}else if(h["pos"] != null){
				string str = h["pos"].ToString();
				// These eight words are exactly the keys GetConstPos registers. Any other pos text
				// is parsed as two numbers.
				if(str == "left" || str == "right"||
				   str == "out-right" || str == "out-left" ||
				   str == "bottom" || str == "out-bottom"||
				   str == "top" || str == "out-top"){
					spriteController.PlaceToConstPos(GameObject.Find(h["target"].ToString()), str);
				}else{

					GetValueListFromString(h["pos"].ToString(),ref pos);
					spriteController.SetPosition(GameObject.Find(h["target"].ToString()),
					                             new Vector2(pos[0],pos[1]));
				}
			}else if(h["widpos"] != null){
				GetValueListFromString(h["widpos"].ToString(),ref pos);
				spriteController.PlaceTo_wid(GameObject.Find(h["target"].ToString()),new Vector3(pos[0],pos[1],0));
			}
		}else if(method == "@setParent"){
			GameObject parent = GameObject.Find(h["parent"].ToString());
			GameObject child = GameObject.Find(h["child"].ToString());
			spriteController.SetParent(parent,child);
		}
		else if(method == "@fadeTo"){
			float duration = 1;
			if(h["duration"] != null){
				duration = float.Parse(h["duration"].ToString());
			}
			spriteController.fadeTo(GameObject.Find(h["target"].ToString()),
			                        duration,
			                        float.Parse(h["alpha"].ToString()));
		}else if(method == "@fadeIn"){
			float duration = 1;
			if(h["duration"] != null){
				duration = float.Parse(h["duration"].ToString());
			}
			spriteController.fadeTo(GameObject.Find(h["target"].ToString()),
			                        duration,
			                        1);
		}
		else if(method == "@fadeOut"){
			float duration = 1;
			if(h["duration"] != null){
				duration = float.Parse(h["duration"].ToString());
			}
			spriteController.fadeTo(GameObject.Find(h["target"].ToString()),
			                        duration,
			                        0);
		}else if(method == "@talkTarget"){
			//話者の指定を行う
			spriteController.talkTarget(h["target"].ToString());
		}else if(method == "@changeImage"){
			//立絵の差分を変更するためのコマンド
			GameObject target = GameObject.Find(h["target"].ToString());
			string image = h["image"].ToString();
			spriteController.changeSpriteImage(target,image);
		}else if(method == "@delay"){
			//つぎのセリフを表示するまでの時間を指定する
			delayTime += (int)System.Math.Round(float.Parse(splitScript[1].ToString())*60);
		}else if(method == "@wait"){
			//プレイヤーの入力を受け付けて、continue
			isWait = true;
		}else{
			//セリフ
			talkManager.RunString(splitScript[0] + " ▼");
		}

		Common.Debug.Log("--------------------------------------------------------");
	}

	/// <summary>
	/// Advances the script by at most one line per call. While waiting it does nothing, while a
	/// delay is pending it uses up one tick, and otherwise it runs the line at scriptNo and moves
	/// the counter on.
	/// </summary>
	public void RunScript(){
		if(isWait)return;
		//delay中なら減算
		if(delayTime > 0){
			delayTime--;
			return;
		}
		RunScript(scriptNo);
		scriptNo ++;
	}

	/// <summary>
	/// These overloads append to dst without clearing it. The string-to-number overloads throw
	/// FormatException on text that does not parse.
	/// </summary>
	void ListCopy(List<string>dst,List<string> src){
		foreach(var s in src){
			dst.Add(s);
		}
	}
	void ListCopy(List<float>dst,List<float>src){
		foreach(var s in src){
			dst.Add(s);
		}
	}
	void ListCopy(List<float>dst,List<string> src){
		foreach(var s in src){
			dst.Add(float.Parse (s));
		}
	}
	void ListCopy(List<int> dst,List<int> src){
		foreach(var s in src){
			dst.Add(s);
		}
	}
	void ListCopy(List<int>dst,List<string> src){
		foreach(var s in src){
			dst.Add(int.Parse (s));
		}
	}
	/// <summary>
	/// Splits each entry at its first ':' into key and value. Every entry whose text equals the
	/// first entry is skipped, not only the first one. Later colons are dropped, so a:b:c gives key
	/// a and value bc, and an entry with no colon becomes a key with an empty value.
	/// </summary>
	void CreateHashTable(ref Hashtable table,ref List<string> list){
		foreach(var item in list){
			if(item == list[0])continue;
			//: のまえと後で半殺しにする
			string key = string.Empty;
			string value = string.Empty;
			bool isValue = false;
			foreach(var s in item){
				if(s == ':'){
					isValue = true;
					continue;
				}
				if(!isValue){
					key += s;
				}else{
					value +=  s;
				}
			}
			table.Add(key,value);
			Common.Debug.Log(key + ":" + value);
		}
	}
	/// <summary>
	/// Splits comma-separated text into floats and ignores every parenthesis. For example, (0.5,-1)
	/// gives 0.5 and -1. Empty text, or an empty field such as (1,), leaves an empty string that
	/// float.Parse rejects.
	/// </summary>
	void GetValueListFromString(string str,ref List<float> dst){
		int commaPos = 0;
		List<string> ls = new List<string>();
		ls.Add(string.Empty);
		foreach(char c in str){
			//("a","b")みたいな形式なので、(と)はスルー
			if(c == '(' || c == ')')continue;
			if(c == ','){
				commaPos ++;
				ls.Add(string.Empty);
				continue;
			}
			ls[commaPos] += c;
		}
		ListCopy(dst,ls);

	}

}
