/*
 * Debug panel for one unit. It shows the unit's icon, name, rarity and element, and accepts a new
 * level. SetData must run first, because sending reads the stored user and unit. A valid level of
 * at least 1 is posted as JSON in a form field. On success it is written into the local unit data,
 * the enclosing formation screen is flagged for rebuild, and the panel closes.
 */
using UnityEngine;
using System;
using System.Collections;

public class DebugUnitLevel : MonoBehaviour {
    public UITexture iconTexture;
    public UIInput levelInput;
    public UILabel okButtonLabel;
    public UILabel nameLabel;
    public UILabel rarityLabel;
    public UILabel elemLabel;

    protected Data.UserData userData;
    protected Data.UnitData unitData;
    // Use this for initialization
    public void SetData (Data.UserData user, Data.UnitData unit)
    {
        this.userData = user;
        this.unitData = unit;
        Table.UnitData unitData = Table.TableManager.GetUnitData (unit.UnitID);
        string path = Chara.Util.GetIconPath (unitData.GetGraphicPath ());
        Texture texture = Chara.UnitIconCache.GetIcon (path, true);
        iconTexture.mainTexture = texture;
        levelInput.value = unit.UnitLv.ToString();
        okButtonLabel.text = "OK";
        Table.UnitData ud = Table.TableManager.GetUnitData (unit.UnitID);
        nameLabel.text = ud.UnitName;
        rarityLabel.text = "Rare: " + ud.GetRarity (); 
        elemLabel.text = ud.GetElement ();
    }

    public void SendUnitLevel () {
        int level = 0;
        if (Int32.TryParse (levelInput.value, out level)) {
            // Non-numeric input and values below 1 are rejected with a message. No upper limit is
            // checked here.
            if (level < 1) {
                DebugInfo.SendLog ("Level value is invalid.", 1.0f);
                return;
            }
            UnitNewLevel unl = new UnitNewLevel ();
            unl.userID = userData.UserID;
            unl.insID = unitData.InstanceID;
            unl.level = level;
            StartCoroutine (SendNewLevel (unl));
        }
        else {
            DebugInfo.SendLog ("Level value is invalid.", 1.0f);
        }
    }

    public void CloseWindow () {
        this.gameObject.SetActive (false);
    }

	/// <summary>
	/// LitJson serialises these public fields, so their names become the JSON keys sent to the
	/// server.
	/// </summary>
	protected class UnitNewLevel {
		public int userID;
		public string insID;
		public int level;
	}

    protected IEnumerator SendNewLevel (UnitNewLevel unl) {
        string json = LitJson.JsonMapper.ToJson (unl);
        string url = Common.Define.SetUnitLevelURL;
        WWWForm form = new WWWForm ();
        form.AddField ("UnitNewLevel", json);
        WWW www = new WWW(url, form);
        okButtonLabel.text = "Sending...";
        // Waits for the request. On error the button reads Retry, and local data stays unchanged
        // until a later send succeeds.
        yield return www;
        if (!String.IsNullOrEmpty(www.error)) {
            okButtonLabel.text = "Retry";
            yield break;
        }
        else {
            unitData.SetLevelForDebug (unl.level);
            // Expects a FormationController among this panel's parents.
            Menu.FormationController fc = GetComponentInParent<Menu.FormationController> ();
            fc.RebuildUI = true;
            CloseWindow ();
        }
    }
}
