/*
 * Runs the evolution tutorial: Start plays the EvolutionDemo story script and registers Explain as
 * its callback, and each call carries a command that shows or hides a scene object or moves the
 * cursor. Commands are split on '|' or ',', the first token naming the target and the second a
 * true/false flag. Every path through Explain ends with DemoResume, so the story continues after
 * each command, and "end" also deactivates this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class FocusEvolutionController : MonoBehaviour {

    public GameObject beforeObj, afterObj, materialObj, evolutionObj;
    public GameObject focusBeforeObj, focusAfterObj, focusMaterialObj, focusEvolutionObj;
    public GameObject cursorObj;

    /// <summary>
    /// Cursor positions keyed by command name; other commands leave the cursor where it is.
    /// </summary>
    private Dictionary<string, Vector3> cursorDic;

    static readonly string tutorialEvoText = "EvolutionDemo";
    void Start () {
        cursorDic = new Dictionary<string, Vector3>();
        cursorDic.Add("beforeEvolution" , new Vector3(-66f, 256f, 0f));
        cursorDic.Add("afterEvolution" , new Vector3(0f, 20f, 0f));

        Demo.StoryPlayer.PlayWithScript(tutorialEvoText, "Default");
        Demo.StoryPlayer.DemoCallAction(this.Explain);
    }

    public void Explain( string inStr )
    {
        string[] explain = ParseStr(inStr);

        if( explain.Length <= 0 )
        {
            Demo.StoryPlayer.DemoResume();
            return;
        }
        // The end command resumes the story before this object is switched off.
        if( explain[0] == "end" )
        {
            Demo.StoryPlayer.DemoResume();
            gameObject.SetActive(false);
            return;
        }
        // A cursor key activates and moves the cursor, and with no flag token that is all the
        // command does.
        if( cursorDic.ContainsKey(explain[0]) )
        {
            cursorObj.SetActive(true);
            cursorObj.transform.localPosition = cursorDic[explain[0]];
        }

        if( explain.Length <= 1 )
        {
            Demo.StoryPlayer.DemoResume();
            return;
        }
        // For example "after|false" splits to ["after", "false"] and hides afterObj; an unknown
        // name or a flag that is not true or false changes nothing.
        if( explain[0] == "before" )
        {
            SetObjectActive(beforeObj, explain[1]);
        }
        else if( explain[0] == "after" )
        {
            SetObjectActive(afterObj,explain[1]);
        }
        else if( explain[0] == "material" )
        {
            SetObjectActive(materialObj,explain[1]);
        }
        else if( explain[0] == "evolution" )
        {
            SetObjectActive(evolutionObj,explain[1]);
        }
        else if( explain[0] == "focusBefore" )
        {
            SetObjectActive(focusBeforeObj ,explain[1]);
        }
        else if( explain[0] == "focusAfter" )
        {
            SetObjectActive(focusAfterObj,explain[1]);
        }
        else if( explain[0] == "focusMaterial" )
        {
            SetObjectActive(focusMaterialObj,explain[1]);
        }
        else if( explain[0] == "focusEvolution" )
        {
            SetObjectActive(focusEvolutionObj,explain[1]);
        }
        else if( explain[0] == "cursor" )
        {
            SetObjectActive(cursorObj,explain[1]);
        }

        Demo.StoryPlayer.DemoResume();
    }

    void SetObjectActive(GameObject inObj, string inStrFlag)
    {
        bool a_flg = false;
        // bool.TryParse accepts true or false in any letter case; anything else leaves the object
        // untouched.
        if( bool.TryParse( inStrFlag, out a_flg) )
        {
            inObj.SetActive(a_flg);
        }
    }

    string[] ParseStr( string inStr )
    {
        string[] a_str = inStr.Split( "|,".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
        return a_str;
    }
}
