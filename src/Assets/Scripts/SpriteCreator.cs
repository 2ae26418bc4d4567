/*
 * Builds NGUI sprites under the "DemoPanel" object from atlas prefabs loaded by name. Create
 * instantiates the atlas and sizes the sprite from its atlas cell and the size argument. It then
 * applies position markers and flipping, and can rescale the sprite against a parent sprite.
 * CreateWindow builds a sliced frame sprite the same way and then calls Create for a child sprite.
 * Both methods share the depth counter, so automatic depths keep rising across calls on one
 * instance.
 */
using UnityEngine;
using System;
using LC=LitJson;
using Common;
using Demo;

public class SpriteCreator{

    /// <summary>
    /// Next automatic depth, used when the depth argument is 0 and incremented after each use, so
    /// automatic sprites get 0, 1, 2 and so on.
    /// </summary>
    public int depth=0;
    //pos・・座標
    //depth・・Zindex。0だと自動（大きい数は前に表示される）
    //ParentがあったらそのParentに対してサイズを設定（ローカル設定）
	public GameObject Create(string name,string atlasName,string image,Vector2 pos,Vector2 size,bool isFlippedX,int depth,GameObject parent){
		
		GameObject cam = GameObject.Find("Camera");
		Camera camera=cam.GetComponent<Camera>();
		
	    //Spriteオブジェクトの作成
		GameObject newItem = new GameObject();
		newItem.name=name;
		newItem.AddComponent<UISprite>();
		newItem.transform.parent=GameObject.Find("DemoPanel").transform;
		UISprite sp = (UISprite)newItem.GetComponent("UISprite");
		
		//まんがアトラスの読み込み
        GameObject managaAtlas;
        // Each call instantiates a fresh copy of the atlas prefab and parents it to DemoPanel.
        managaAtlas = GameObject.Instantiate(AssetLoader.Load<GameObject>("Demo/"+atlasName+".prefab")) as GameObject;
		
		UIAtlas FieldAtlas = (UIAtlas)managaAtlas.GetComponent("UIAtlas");

		
		//アトラスデータをパネルの子要素に入れる
		managaAtlas.transform.parent=GameObject.Find("DemoPanel").transform;
		managaAtlas.layer = LayerMask.NameToLayer("NGUI");
		
		//スプライトの位置をDemoPanelに
		newItem.transform.position = GameObject.Find("DemoPanel").transform.position;
        
		//UISpriteにアトラスとspritenameを指定
        sp.atlas=FieldAtlas;
        
        sp.spriteName=image;
		// Pixel size of the atlas cell, which is later multiplied into localScale.
		float height = FieldAtlas.GetSprite(image).height;
		float width =FieldAtlas.GetSprite(image).width;
		
		/*----------------------------------------
		  サイズごとに指定
		----------------------------------------*/
		float screenScale;
		
		//640ベースにするため
		screenScale = UIRootFinder.GetScreenSize().x/640;
		// A negative size.x fits the width to 640 and keeps the aspect ratio, so a 200x100 cell
		// becomes 640x320. A negative size.y fits the height to 1136, so the same cell becomes
		// 2272x1136.
		if(size.x<0)
		{
			height = height * UIRootFinder.GetScreenSize().x/width;
			width = UIRootFinder.GetScreenSize().x;
		
		}else if(size.y<0){
		
			width = width * UIRootFinder.GetScreenSize().y/height;
			height = UIRootFinder.GetScreenSize().y;
		
		}else if(size.x==1000)
		{
			// GetScreenSize is fixed at 640 wide, so screenScale is 1 and the value 1000 keeps the
			// cell's pixel size.
			size.x = screenScale;
			size.y = screenScale;
			
			width *= size.x;
			height *= size.y;
			
			
		}else{
		//----------------------------------------
		//サイズ変更　元のまんがに対する倍率を
		//----------------------------------------
			width *= size.x;
			height *= size.y;
		}
		

		


		//----------------------------------------
		//	リアル画像用の位置計算
		//スプライトサイズを調整
		//----------------------------------------
		if(pos.y <= -100000)
		{
			//左端
			pos.x=0;
			// Coordinates at or beyond ±100000 act as markers. The y checks run before the x
			// checks, and every marker resets the offset to the panel origin.
			pos.y=0;
		}else if(pos.y >= 100000)
		{
			//右端
			pos.x=0;
			pos.y=0;
		}else if(pos.x <= -100000)
		{
			//左
			pos.x=0;
			pos.y=0;
			// Only the left marker flips the sprite here; isFlippedX below can also flip it but
			// never unflips it.
			sp.flip=UIBasicSprite.Flip.Horizontally;

		}else if(pos.x >= 100000)
		{
			//右
			pos.x=0;
			pos.y=0;
		}
		
		if(isFlippedX==true)
		{
			sp.flip=UIBasicSprite.Flip.Horizontally;
		}
		
		// pos is an offset added to the panel's world position set earlier.
		newItem.transform.position += new Vector3(pos.x, pos.y, 0f); 
		// Size is applied through localScale, not through the sprite's own width and height.
		newItem.transform.localScale = new Vector3(width, height, 0);
		
		//Zindex決定
		if(depth==0)  
		{        //0の場合自動
			sp.depth =this.depth;
			this.depth++;
		}else{  
			sp.depth = depth;
		}
          
		
		/*----------------------------------------
		  ParentがあったらParentのサイズを拡大縮小率で補正して設定（ローカル設定）
		----------------------------------------*/
	if(parent!=null)
		{
			
		//newItemの親をparentにして画面固定
		newItem.gameObject.transform.parent= parent.transform;
		
		//設定されたサイズを設定(parentがワールドのサイズのとき)
		
		//ローカルスケール
		UISprite parentSp = parent.GetComponent<UISprite>();
		// par_r is the parent's displayed width over its atlas cell width. A parent shown at 320
		// from a 160 cell gives 2, which doubles this sprite.
		float width2=parentSp.localSize.x;
		
		float par_r = width2 / parentSp.GetAtlasSprite().width;
		newItem.transform.localScale = new Vector3(width*par_r, height*par_r , 0);
		
		
        //ParentのFlipのタイプを調べて適切に
		sp.flip = parent.GetComponent<UISprite>().flip;
		// The parent's flip replaces any flip set above.
		bool flipflag = (sp.flip==UIBasicSprite.Flip.Horizontally) ? true:false;

		
		float AspectRatio = UIRootFinder.GetScreenSize().x/UIRootFinder.GetScreenSize().y;
		
		//なんかまんがにすると親要素の好ポジションなだけ勝手に動くから
	    newItem.transform.position=parent.transform.position;
		// Reparenting moves the sprite, so it is reset to the parent's world position plus pos.
		newItem.transform.position +=new Vector3(pos.x,pos.y,0f);
		}
      return newItem;
	}
	/*----------------------------------------
	  Windowを作る
	----------------------------------------*/
	public GameObject CreateWindow(string name,string atlasName,string image,Vector2 pos,Vector2 winSize,int depth){

		//ウィンドゥウ(Sprite)の作成
		GameObject newItem = new GameObject();
		newItem.name=name;
		newItem.AddComponent<UISprite>();
		newItem.transform.parent=GameObject.Find("DemoPanel").transform;
		UISprite sp = (UISprite)newItem.GetComponent("UISprite");
		
		//「ウィンドゥウ用の」アトラスの読み込み
        GameObject FieldAtlas;
        FieldAtlas = GameObject.Instantiate(AssetLoader.Load<GameObject>("Demo/"+atlasName+".prefab")) as GameObject;
		UIAtlas FtAtlas = (UIAtlas)FieldAtlas.GetComponent("UIAtlas");

		//アトラスデータをパネルの子要素に入れる
		FieldAtlas.transform.parent=GameObject.Find("DemoPanel").transform;
		FieldAtlas.layer = LayerMask.NameToLayer("NGUI");
		
		//UISpriteに画像（セルの名前）を指定
        sp.atlas=FtAtlas;
        sp.spriteName=image;
		
		//枠スプライト設定
		sp.type=UIBasicSprite.Type.Sliced;
		// Slice borders are 30% of the cell width on every side, so a 100-pixel cell gets 30;
		// SetBorder is called on the atlas's own sprite entry.
		int bor = (int)((float)FtAtlas.GetSprite(image).width*0.3f);
		FtAtlas.GetSprite(image).SetBorder(bor,bor,bor,bor);
		
		//スプライトの位置をDemoPanelに
		newItem.transform.position = GameObject.Find("DemoPanel").transform.position;	
 		
		//localpositionの設定　＋ポジションの設定
		newItem.transform.localPosition=SpriteController.GetWidPos(new Vector3(pos.x,pos.y,0f));
		
		//画面の大きさに合わせて拡大縮小
		float sclaeX=Screen.width*2/Screen.height*UIRootFinder.GetScreenSize().x;
		float sclaeY=sclaeX;
		
		// Screen.width*2/Screen.height is evaluated in integers before it is multiplied by 640.
		// Both axes use that same factor, scaled by winSize.
		newItem.transform.localScale=new Vector3(sclaeX*winSize.x,sclaeY*winSize.y,0f);

		//Zindex決定
		if(depth==0)  
		{        //0の場合自動
			sp.depth =this.depth;
			this.depth++;
		}else{  
			sp.depth = depth;
		}
		
		Camera FolderMCa = GameObject.Find("Camera").GetComponent<Camera>();
		
		
		//子要素の設置
		Vector3 IPos = new Vector3(0,0,0);
		// Child sprite "kwf01" from the same atlas, one depth above the window, sized at screen
		// scale through the 1000 marker, with no parent.
		GameObject TongariObj = Create("tongari",atlasName,"kwf01",IPos,new Vector2(1000,1000),false,sp.depth+1,null);
		
		TongariObj.transform.parent = newItem.transform;
		TongariObj.transform.localScale = new Vector3(1,1,1);
		// In the window's local space the child sits at x 960 (640 × 1.5) and at y equal to 0.528
		// of the window's vertical scale.
		TongariObj.transform.localPosition = new Vector3(UIRootFinder.GetScreenSize().x*1.5f,newItem.transform.localScale.y*0.528f,0f) ; 
		
		return newItem;
	}
}
