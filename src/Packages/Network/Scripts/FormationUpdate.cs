/*
 * Sends the user's current formation, all formation pages and the team power as one JSON body. The
 * isPvp flag only chooses the endpoint, the regular formation URL or the versus URL; the body is
 * the same either way.
 */
using UnityEngine;
using LitJson;
using Data;

namespace Network
{
	public class FormationUpdate : NetworkController<FormationUpdate>
	{
		static public void Request(UserData user, string currentForm, FormationData[] formations, bool isPvp, int power)
		{
			Instance.RequestM(user, currentForm, formations, isPvp, power);
		}
		protected void RequestM(UserData user, string currentForm, FormationData[] formations, bool isPvp, int power)
		{
			var req = new UpdateFormationData();
			req.UserID = user.UserID;
			req.CurrentFormation = currentForm;
			req.FormationData = formations;
			req.TeamPower = power;

			var json = JsonMapper.ToJson(req);
			if(!isPvp)
			{
				BeginRequest(user.UserID, Common.Define.FormationUpdateURL, json);
			}
			else
			{
				BeginRequest(user.UserID, Common.Define.FormationVsUpdateURL, json);
			}

			
		}
	}
}
