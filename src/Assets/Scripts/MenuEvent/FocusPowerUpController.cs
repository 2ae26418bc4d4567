/*
 * Runs the power-up tutorial in the same way as the evolution one: Start plays the PowerUpDemo
 * script and registers Explain, which parses a '|' or ',' separated command, updates the cursor
 * and one scene object, then resumes the story. Unlike the evolution tutorial, the cursor is
 * hidden for every command whose first token is not a cursor key, so each step shows it only on
 * the stat it points at.
 */
using UnityEngine;
using System.Collections.Generic;

public class FocusPowerUpController : MonoBehaviour {

    public GameObject StatusObj,MaterialObj,ResultObj;
    public GameObject ResetObj, PowerUpObj, BackObj;
    public GameObject CursorObj,focusStatus,focusMaterial,focusResult,focusButton;

    /// <summary>
    /// Local cursor positions for each stat or option a step can point at.
    /// </summary>
    private Dictionary<string, Vector3> CursorPosDic;

    static readonly string tutorialPowUpText = "PowerUpDemo";
    void Start () {
        Demo.StoryPlayer.PlayWithScript(tutorialPowUpText, "Default");
        Demo.StoryPlayer.DemoCallAction(this.Explain);

        CursorPosDic = new Dictionary<string, Vector3>();
        CursorPosDic.Add("evolution" , new Vector3(-76f, 264f, 0f));
        CursorPosDic.Add("limitBreak" , new Vector3(-76f, 244f, 0f));
        CursorPosDic.Add("lv" , new Vector3(-102f, 156f, 0f));
        CursorPosDic.Add("heal" , new Vector3(152f, 156f, 0f));
        CursorPosDic.Add("speed" , new Vector3(152f, 190f, 0f));
        CursorPosDic.Add("attack" , new Vector3(152f, 228f, 0f));
        CursorPosDic.Add("hp" , new Vector3(152f, 264f, 0f));
        CursorPosDic.Add("exp" , new Vector3(152f, 98f, 0f));
	}
	
    public void Explain( string inStr )
    {
        string[] explain = ParseStr(inStr);

        if( explain.Length < 1 )
        {
            Demo.StoryPlayer.DemoResume();
            return;
        }
        // The cursor is updated before the end check and the object toggles, so a command such as
        // "status|true" hides the cursor while showing StatusObj.
        if( CursorPosDic.ContainsKey(explain[0]) )
        {
            CursorObj.SetActive(true);
            CursorObj.transform.localPosition = CursorPosDic[explain[0]];
        }
        else{
            CursorObj.SetActive(false);
        }

        // The end command resumes the story, then switches this object off.
        if( explain[0] == "end" )
        {
            Demo.StoryPlayer.DemoResume();
            this.gameObject.SetActive(false);
            return;
        }

        // A lone token such as "hp" only moves the cursor and resumes.
        if( explain.Length <= 1 )
        {
            Demo.StoryPlayer.DemoResume();
            return;
        }
        // The first token picks the object and the second is the flag, e.g. "powerup|false" hides
        // PowerUpObj.
        if( explain[0] == "status" )
        {
            SetObjectActive(StatusObj, explain[1]);
        }
        else if( explain[0] == "material" )
        {
            SetObjectActive(MaterialObj,explain[1]);
        }
        else if( explain[0] == "result" )
        {
            SetObjectActive(ResultObj,explain[1]);
        }
        else if( explain[0] == "reset" )
        {
            SetObjectActive(ResetObj,explain[1]);
        }
        else if( explain[0] == "powerup" )
        {
            SetObjectActive(PowerUpObj,explain[1]);
        }
        else if( explain[0] == "back" )
        {
            SetObjectActive(BackObj,explain[1]);
        }
        else if( explain[0] == "focusStatus" )
        {
            SetObjectActive(focusStatus,explain[1]);
        }
        else if( explain[0] == "focusMaterial" )
        {
            SetObjectActive(focusMaterial,explain[1]);
        }
        else if( explain[0] == "focusResult" )
        {
            SetObjectActive(focusResult,explain[1]);
        }
        else if( explain[0] == "focusButton" )
        {
            SetObjectActive(focusButton,explain[1]);
        }

        Demo.StoryPlayer.DemoResume();
    }

    void SetObjectActive(GameObject inObj, string inStrFlag)
    {
        bool a_flg = false;
        // Only a parseable true or false changes the object; other text is ignored.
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
