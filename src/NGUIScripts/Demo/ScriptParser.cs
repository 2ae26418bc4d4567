using UnityEngine;
using System;
using System.Collections.Generic;

namespace Demo
{
	/// <summary>
	/// Script Parser.
	/// 
	/// スクリプトパーサーは＠から始まるシーンの配置や遷移に必要なコマンドをパースする
	/// This script parses information of '@', which is required to position
	/// each chracter and to control the flow(show, hide, move...)
	/// characters in a scene. 
	/// </summary>
	public class ScriptParser
	{
	    public ScriptParser ()
	    {
	    }
	
	    /// <summary>
	    /// Parses the script of at path.
	    /// パスからスクリプトを読み込んで解析する
	    /// </summary>
	    /// <returns>The script.</returns>
	    /// <param name='path'>
	    /// Path.
	    /// </param>
	    public ScriptRef ParseScript(string path)
	    {
	        // A missing asset reads as an empty string, which yields zero commands rather than
	        // null.
	        return ParseScriptWithText (ReadFile (path), path);
	    }
	
	    /// <summary>
	    /// Parses the script.
	    /// スクリプトを解析
	    /// </summary>
	    /// <returns>The script.</returns>
	    /// <param name='asset'>
	    /// Asset.
	    /// </param>
	    public ScriptRef ParseScript(TextAsset asset)
	    {
	        return ParseScriptWithText (asset.text, asset.name);
	    }
	
	    /// <summary>
	    /// Parses the script with text.
	    /// テキストからスクリプトを解析
	    /// </summary>
	    /// <returns>The script with text.</returns>
	    /// <param name='text'>
	    /// Text.
	    /// </param>
	    /// <param name='name'>
	    /// Name.
	    /// </param>
	    public ScriptRef ParseScriptWithText(string text, string name = "")
	    {
	        ScriptRef res = new ScriptRef ();
	        res.Commands = ParseFile (text);
	        // The shown ParseFile never returns null, so an empty script still gives a ScriptRef.
	        if (res.Commands == null) {
	            return null;
	        }
	        res.Path = name;
	        res.Title = string.Empty;
	        return res;
	    }
	
	    ///<summary>
	    ///Reads the file.
	    /// </summary>
	    /// <returns>The file.</returns>
	    /// <param name='path'>
	    /// Path.
	    /// </param>
	    protected string ReadFile(string path)
	    {
	        TextAsset textAsset = AssetLoader.Load<TextAsset> (path);
	        if (textAsset == null) {
	            Common.Debug.LogWarning ("Can't load script:" + path);
	            return string.Empty;
	        }
	        return textAsset.text;
	    }
	
	    protected ScriptCommand[] ParseFile(string text)
	    {        
	        ScriptCommand[] res = Parse (text);
	        return res;
	    }
	
	    protected ScriptCommand[] Parse(string script)
	    {
	        // Only CRLF is normalised; a lone CR stays in the line.
	        string[] temp = script.Replace ("\r\n", "\n").Split ("\n".ToCharArray ());
	        List<ScriptCommand> commands = new List<ScriptCommand> ();
	        ScriptCommand prevCommand = null;
	        for (int i=0; i<temp.Length; i++) {
	            string line = temp [i];
	            line = line.Trim ("\t ".ToCharArray ());
	            //コメントアウト実現
	            int comm = line.IndexOf ("//");
	            if (comm != -1)
	                line = line.Substring (0, comm);
				
	            //空行を飛ばす
	            if (line == string.Empty) {
	                continue;
	            }
	            
	            //コメント
	            if (line.StartsWith ("//") || (line.StartsWith ("#") && !line.StartsWith ("##"))) {
	                continue;
	            }
	
	            if (line.StartsWith ("@") || line.StartsWith ("##")) {
	                //コマンド
	                ScriptCommand com = ConvertCommand (line);
	                if (com != null) {
	                    commands.Add (com);
	                    prevCommand = com;
	                }
	            } else {
	                //テキスト
	                if (prevCommand != null && 
	                    prevCommand.Method == "@text" && 
	                    prevCommand.Attr.HasKey ("embed")) {
	                    //1行前がテキスト
	                    prevCommand.Attr.Set ("content", prevCommand.Attr.GetValue ("content") + "\\n" + line);
	                } else {
	                    // Text lines that directly follow an embedded @text are merged into it,
	                    // joined by a literal backslash and n. Any command in between starts a new
	                    // @text.
	                    ScriptCommand command = new ScriptCommand ();
	                    command.Method = "@text";
	                    command.Attr.Add ("embed", "embed");
	                    command.Attr.Add ("content", line);
	                    prevCommand = command;
	                    commands.Add (command);
	                }
	            }
	        }
	        return commands.ToArray ();
	    }
	
	    protected ScriptCommand ConvertCommand(string str)
	    {
	        ScriptCommand ret = new ScriptCommand ();
	        
	        // Tokens split on spaces and tabs, so attribute values cannot contain them.
	        string[] t = str.Split (" \t".ToCharArray (), StringSplitOptions.RemoveEmptyEntries);
	        // Only the method is lowercased; attribute keys keep their case.
	        ret.Method = t [0].ToLower ();

	        if (t.Length < 2) {
	            return ret;
	        }
	        for (int i=1; i < t.Length; i++) {
	            if (t [i].Contains (":")) {
	                string[] tt = t [i].Split (":".ToCharArray ());
	                // Only the first two colon parts are used: "a:b:c" sets a to b and drops c.
	                ret.Attr.Set (tt [0], tt [1]);
	            } else {
	                // A bare word becomes both key and value.
	                ret.Attr.Set (t [i], t [i]);
	            }
	        }
	
	
	
	        return ret;
	    }
    }
}
