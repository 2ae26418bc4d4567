using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Data;
using Network;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The game's request classes, used as their callers use them, answered by the server stand-in.
	public abstract class NetworkTestBase : FreshEngine
	{
		// The paths the game asked for, in order (recorded once Record() was called).
		protected readonly List<string> Paths = new List<string>();

		protected NetworkTestBase()
		{
			GameServer.Server.Install();
		}

		protected void Record(Func<WWWResponse, WWWResponse> answer = null)
		{
			Func<WWWRequest, WWWResponse> server = WWW.Handler;
			WWW.Handler = request =>
			{
				Paths.Add(request.Url.Substring(Define.ServerURL.Length));
				return answer != null ? answer(server(request)) : server(request);
			};
		}

		protected static bool RunUntil(Func<bool> done, float seconds = 60f)
		{
			for (float t = 0f; t < seconds && !done(); t += EngineHost.FrameTime)
			{
				EngineHost.Step();
			}
			return done();
		}

		// Starts a request of T and runs frames until it has ended.
		protected static NetworkStatus Run<T>(Action request) where T : NetworkController<T>
		{
			request();
			Assert.Equal(NetworkStatus.Connecting, NetworkController<T>.Status);
			Assert.True(RunUntil(() => NetworkController<T>.Status == NetworkStatus.Succeeded || NetworkController<T>.Status == NetworkStatus.Faild));
			return NetworkController<T>.Status;
		}

		// A request of T that succeeds: its result.
		protected static string Send<T>(Action request) where T : NetworkController<T>
		{
			Assert.True(Run<T>(request) == NetworkStatus.Succeeded, NetworkController<T>.ErrorMsg);
			return NetworkController<T>.Result;
		}

		protected static T Read<T>(string json) where T : AwsObjectBase, new()
		{
			T data = new T();
			AwsJsonSerializer.Serialize(json, data);
			return data;
		}

		// LoginController.Login / MoveArea with no asset download, up to its end (tables included).
		protected static UserLoginData Login(Action request)
		{
			request();
			Assert.True(RunUntil(() => !LoginController.IsRunning || LoginController.Status == NetworkStatus.Faild));
			Assert.True(LoginController.Status == NetworkStatus.Succeeded, LoginController.ErrorMsg);
			return LoginController.NewLoginData;
		}

		// TitleController.StartLogin of a new player: create, then log in with what came back.
		protected static UserLoginData NewUser()
		{
			UserLoginData title = new UserLoginData(null, null);
			title.UserData = new Data.UserData(null, null);
			title.UserData.UserID = -1;
			UserLoginData created = null;
			Send<NewUserCreate>(() => NewUserCreate.Create(title, data => created = data));
			return Login(() => LoginController.Login(created));
		}
	}

	public class NetworkTests : NetworkTestBase
	{
		[Fact]
		public void Tables_AreDownloadedOnlyWhenNewerOrMissing()
		{
			UserLoginData user = NewUser();
			string path = Define.GetLocalTablePath(Table.TableManager.TableType.AreaData);
			string csv = File.ReadAllText(Path.Combine(EngineHost.SrcFolder, "Assets/resources/Table/AreaData.csv"));
			Assert.Equal(csv, Util.Crypter.LoadWithDecrypt(path, user.UserData.UserID.ToString()));

			Record();
			Login(() => LoginController.Login(user));
			Assert.Equal(new[] { "/user/update" }, Paths.ToArray());
			File.Delete(path);
			Paths.Clear();
			Login(() => LoginController.Login(user));
			Assert.Equal(new[] { "/user/update", "/sync/get" }, Paths.ToArray());
			Assert.Equal(csv, Util.Crypter.LoadWithDecrypt(path, user.UserData.UserID.ToString()));
		}
	}
}
