using UnityEngine;
using System.Collections.Generic;
public class ScriptLoader
{
	enum MethodKind{
		SPRITE,
		TALK,
		MOVEBY
	}
	public TextAsset demoScript;
	//シナリオファイルから読み込むやつ
	public List<List<string>> scriptList;
	
	//現在読んでいるシナリオナンバー
	int scriptNo;
	public ScriptLoader()
	{
		scriptList = new List<List<string>>();
	}	

	public void LoadFile(){
		int count = 0;
		int mojiF = 0;
		char pre = ' ';
		char next = 'Z';
		string str = string.Empty;
		
		List<string> ls = new List<string>();
		if(demoScript == null){
			return;
		}
		string t = demoScript.text.ToString();
		int i = 0;
		while(t.Length > i ){
			
			pre = next;
			next = t[i++];
			//空行と空行を削除
			if(str == string.Empty && next == '\n'){
				continue;
			}
			//タブ二個を削除
			if(pre == '\t' && next == '\t'){
				continue;
			}
			
			//コメントアウト用
			if(next == '/'){
				count ++;
			}else if(count > 0){
				str += '/';
				count = 0;
			}
			if(count == 2){
				//行の末端までスキップ
				for(;next != '\n' && t.Length>i+1;++i,next = t[i]){
				}
				count = 0;
				continue;
			}else//それ以外はそのまま
			{
				//エスケープ文字列 \n の置き換え処理
				if(next == '\\'){
					mojiF ++;
				}else{
					if(mojiF > 0 && next == 'n'){
						str += '\n';
						mojiF = 0;
						continue;
					}
					mojiF = 0;
				}
				
				//コマンドを判定する。これがtalk以外は各空白を削除する
				if(ls.Count > 0 && ls[0] != "talk" && next == ' ') {
					continue;
				}

				
				if(next == '\t' || next == '\n'){
					ls.Add(str);
					Common.Debug.Log(str);
					str = string.Empty;
					if(next == '\n'){
						scriptList.Add(ls);
						ls = new List<string>();
					}
				}else if(count == 0 && mojiF == 0){
					str += next;
				}
			}
		}
	
	
	}
	public List<List<string>> GetScriptList(){
		return this.scriptList;
	}
	

}
