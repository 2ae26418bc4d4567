/*
 * Typewriter text display. RunString turns each "@[name]" into an '@' marker and queues the names
 * in order. Update, called once per frame, appends one character to the "textLabel" label every
 * runSpeed frames and runs the next queued command at each marker. For example "Hi@[slowly]yo"
 * gives baseText "Hi@yo" and the commands ["slowly"].
 */
using UnityEngine;
using System.Collections.Generic;

public class TalkManager
{
	int delay = 0;
	int runSpeed = 3;
	bool isRunning = false;
	public string text = null;
	public string baseText = null;
	int cur=0;
	
	List<string> commandList = new List<string>();
	int commandIndex = 0;
	
	int frameCnt=0;
	
	
    public void Update() {
		
		if(isRunning && frameCnt%runSpeed==0){
			
			if(baseText.Length <= cur){
				isRunning  = false;
				return;
			}
			
			
			if(baseText[cur]=='@'){
				RunCommand(commandList[commandIndex]);
				cur++;
			}else{
				text = text + baseText[cur];	
				cur++;
			}
			GameObject obj = GameObject.Find("textLabel");
			obj.GetComponent<UILabel>().text=text;
		}
		
		
		frameCnt++;
		if(frameCnt == 100000)frameCnt = 0;
	}
	
	public void RunCommand(string spell){
		// Resetting the frame count restarts the step timing after a command.
		frameCnt = 0;
		Common.Debug.Log(spell);
		switch(spell){
			case "speedy"://速い
				runSpeed = 1;
				break;
				
			case "slowly"://遅い
				runSpeed = 20;
				break;
				
			case "normal"://普通
				runSpeed = 6;
				break;
				
			case "new"://続き
				text = string.Empty;
				break;
		
		}
		
		// Unknown names still advance the index, which keeps markers and commands paired.
		commandIndex++;
	}
	
	public void RunString(string text){
		cur = 0;
		isRunning = true;
		
		commandList = new List<string>();
		commandIndex = 0;
		
		
		int i = 0;
		
		int commandNum = -1;
		bool flag = false;
		string saveString=string.Empty;
		for(; text.Length > i; i++){
			// At least one character must follow "@["; i++ skips the bracket.
			if(text.Length > i+2  && text.Substring(i,2)=="@[" && flag == false){
				flag = true;
				commandNum++;
				commandList.Add(string.Empty);
				saveString = saveString + "@";
				i++;
			}else
			if(text.Substring(i,1)=="]" && flag != false){
				flag = false;
			}else
			
			if(flag == false){
				saveString = saveString +text.Substring(i,1);
			}else
			
			if(flag == true){
				commandList[commandNum] = commandList[commandNum] + text.Substring(i,1);
			}
		
		}
		
		baseText = saveString;
	}
	
}
