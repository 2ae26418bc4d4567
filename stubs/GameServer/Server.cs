// Part of the stand-in of the game's server: the entry the host installs (WWW.Handler), the routing by URL, the game's request frame (decrypt, hash check, encrypted answer) and the test hooks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Data;
using UnityEngine;

namespace GameServer
{
	public static class Server
	{
		static string dataFolder;
		static Dictionary<string, Func<Call, string>> routes;
		static Dictionary<string, string> tasks = new Dictionary<string, string>();
		static HashSet<string> polledTasks = new HashSet<string>();
		static int answerCount;

		/// <summary>Where the users' state lives. Default: a "server" folder inside EngineHost.DataFolder.</summary>
		public static string DataFolder
		{
			get { return dataFolder ?? Path.Combine(EngineHost.DataFolder, "server"); }
			set { dataFolder = value; }
		}

		/// <summary>Test hook: the next N requests of the game are answered "CPU busy" (HTTP 200, X-STATUS-CODE 503).</summary>
		public static int CpuBusyAnswers;
		/// <summary>Test hook: requests of an older AppVersion than this are answered 426 (null: any version).</summary>
		public static string RequiredAppVersion;
		/// <summary>Test hook: the next N requests are answered "/task/check/..."; the first poll is "working", the second brings the answer.</summary>
		public static int TaskAnswers;
		/// <summary>The last reports of /SendException (ExceptionMessage json), newest last.</summary>
		public static readonly List<string> ExceptionReports = new List<string>();

		/// <summary>The operator's side: posts a news item (what /news and the login answer show).</summary>
		public static void PostNews(string title, string content, string image = "")
		{
			MessageRequests.PostNews(title, content, image);
		}

		/// <summary>The operator's side: puts a message with presents "(Type:Value)..." in a user's present box.</summary>
		public static void SendMessage(int userId, string title, string content, string attachment)
		{
			UserLoginData user = Users.Load(userId);
			Account account = Users.LoadAccount(userId);
			MessageRequests.SendMessage(user, account, title, content, attachment);
			Users.Save(user);
			Users.SaveAccount(account);
		}

		/// <summary>Points the WWW stand-in at the server: game server, asset server, nothing else.</summary>
		public static void Install()
		{
			if (routes == null)
			{
				routes = new Dictionary<string, Func<Call, string>>();
				UserRequests.Register(routes);
				FieldRequests.Register(routes);
				BattleRequests.Register(routes);
				VsRequests.Register(routes);
				PartyRequests.Register(routes);
				TownRequests.Register(routes);
				FriendRequests.Register(routes);
				MessageRequests.Register(routes);
				ShopRequests.Register(routes);
			}
			WWW.Handler = Handle;
		}

		public static WWWResponse Handle(WWWRequest request)
		{
			if (request.IsBundle)
			{
				return AssetServer.Answer(request);
			}
			string host = Common.Define.ServerURL;
			if (!request.Url.StartsWith(host + "/") || request.Method != "POST")
			{
				return null;
			}
			string path = request.Url.Substring(host.Length);
			if (path == "/SendException" || path == "/battle/gameover" || path == "/SetUnitLevel")
			{
				return PlainForm(path, ParseForm(Encoding.UTF8.GetString(request.Body)));
			}
			return GameRequest(path, request);
		}

		// The frame of NetworkController.BeginRequestCo: body = NetworkCrypter.Encrypt(requestCode, userId, form).
		static WWWResponse GameRequest(string path, WWWRequest request)
		{
			string userId, requestCode;
			request.Headers.TryGetValue("x-user-id", out userId);
			request.Headers.TryGetValue("x-request-code", out requestCode);
			Dictionary<string, string> form;
			try
			{
				form = ParseForm(Util.NetworkCrypter.Decrypt(requestCode, userId, Encoding.UTF8.GetString(request.Body)));
			}
			catch (Exception)
			{
				return Error(400, "Bad request");
			}
			string data = Field(form, "Data");
			string requestId = Field(form, "RequestID");
			if (Field(form, "RequestCode") != requestCode || Util.Digest.GetRequestHash(requestId + userId, data) != requestCode)
			{
				return Error(403, "Invalid request code");
			}
			if (RequiredAppVersion != null && IsOlder(Field(form, "AppVersion"), RequiredAppVersion))
			{
				return Error(426, "A newer version of the app is required");
			}
			if (CpuBusyAnswers > 0)
			{
				CpuBusyAnswers--;
				return Answer(200, 503, "CPU busy");
			}

			string answer;
			if (path.StartsWith("/task/check/"))
			{
				if (!tasks.TryGetValue(path, out answer))
				{
					return Error(404, "Unknown task");
				}
				if (polledTasks.Remove(path))
				{
					tasks.Remove(path);
					answer = "{\"Status\":\"complete\",\"Message\":" + answer + "}";
				}
				else
				{
					polledTasks.Add(path);
					answer = "{\"Status\":\"working\"}";
				}
			}
			else
			{
				Func<Call, string> route;
				if (!routes.TryGetValue(path, out route))
				{
					return Error(404, "Not found: " + path);
				}
				try
				{
					answer = route(new Call(path, int.Parse(userId), data));
				}
				catch (ServerError e)
				{
					return Error(e.Status, e.Message);
				}
				catch (Exception e)
				{
					return Error(500, "Internal server error: " + e.Message);
				}
				if (TaskAnswers > 0)
				{
					TaskAnswers--;
					string task = "/task/check/" + Util.Digest.GetSHA256(requestId + path).Substring(0, 16);
					tasks[task] = answer;
					answer = task;
				}
			}

			// An encrypted answer as NetworkController decrypts it: IV from GetRequestHash(X-RESPONSE-CODE, userId).
			string responseCode = Util.Digest.GetSHA256(requestId + "/" + (++answerCount));
			WWWResponse response = Answer(200, 200, Util.NetworkCrypter.Encrypt(responseCode, userId, answer));
			response.Headers["X-SECURE-ENCODED"] = "1";
			response.Headers["X-RESPONSE-CODE"] = responseCode;
			return response;
		}

		// Plain WWWForm posts, no crypto.
		static WWWResponse PlainForm(string path, Dictionary<string, string> form)
		{
			if (path == "/SendException")
			{
				ExceptionReports.Add(Field(form, "ExceptionMessage"));
				if (ExceptionReports.Count > 20)
				{
					ExceptionReports.RemoveAt(0);
				}
				return Answer(200, 200, "OK");
			}
			try
			{
				Call call = path == "/SetUnitLevel" ? new Call(path, 0, Field(form, "UnitNewLevel")) : new Call(path, 0, Field(form, "Data"));
				string answer = path == "/SetUnitLevel" ? PartyRequests.SetUnitLevel(call) : BattleRequests.GameOver(call);
				return Answer(200, 200, answer);
			}
			catch (ServerError e)
			{
				return Error(e.Status, e.Message);
			}
			catch (Exception e)
			{
				return Error(500, "Internal server error: " + e.Message);
			}
		}

		static WWWResponse Answer(int httpStatus, int status, string body)
		{
			WWWResponse response = new WWWResponse();
			response.StatusCode = httpStatus;
			response.Headers["X-STATUS-CODE"] = status.ToString();
			response.Body = Encoding.UTF8.GetBytes(body);
			return response;
		}

		// An application error: HTTP status = X-STATUS-CODE, so that the client's www.error is set.
		static WWWResponse Error(int status, string message)
		{
			return Answer(status, status, message);
		}

		static Dictionary<string, string> ParseForm(string body)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in body.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0)
				{
					form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
			}
			return form;
		}

		static string Field(Dictionary<string, string> form, string name)
		{
			string value;
			return form.TryGetValue(name, out value) ? value : string.Empty;
		}

		static bool IsOlder(string version, string required)
		{
			Version a, b;
			if (Version.TryParse(version, out a) && Version.TryParse(required, out b))
			{
				return a < b;
			}
			return version != required;
		}
	}

	/// <summary>An application error answered with this status (the message is the body).</summary>
	public class ServerError : Exception
	{
		public int Status { get; private set; }

		public ServerError(int status, string message) : base(message)
		{
			Status = status;
		}
	}
}
