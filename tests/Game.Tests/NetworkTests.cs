using System;
using Data;
using Network;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Issue 4: each request family of the game, driven through its own request class against the server stand-in.
	public class NetworkTests : FreshEngine
	{
		public NetworkTests()
		{
			GameServer.Server.Install();
		}

		protected static bool RunUntil(Func<bool> done, float seconds = 60f)
		{
			for (float t = 0f; t < seconds && !done(); t += EngineHost.FrameTime)
			{
				EngineHost.Step();
			}
			return done();
		}

		// Starts a request of T and runs frames until it ended; its status, as its callers read it.
		protected static NetworkStatus Run<T>(Action request) where T : NetworkController<T>
		{
			request();
			Assert.True(RunUntil(() => NetworkController<T>.Status == NetworkStatus.Succeeded || NetworkController<T>.Status == NetworkStatus.Faild));
			return NetworkController<T>.Status;
		}

		// A request of T that succeeds: its result text.
		protected static string Send<T>(Action request) where T : NetworkController<T>
		{
			Assert.True(Run<T>(request) == NetworkStatus.Succeeded, NetworkController<T>.ErrorMsg);
			return NetworkController<T>.Result;
		}

		protected static UserLoginData Parse(string json)
		{
			UserLoginData data = new UserLoginData();
			AwsJsonSerializer.Serialize(json, data);
			return data;
		}

		// TitleController.StartLogin for a new player: create, then log in with what came back (no asset download).
		protected static UserLoginData NewUser()
		{
			UserLoginData title = new UserLoginData(null, null);
			title.UserData = new Data.UserData(null, null);
			title.UserData.UserID = -1;
			UserLoginData created = null;
			Send<NewUserCreate>(() => NewUserCreate.Create(title, data => created = data));
			LoginController.Login(created);
			Assert.True(RunUntil(() => !LoginController.IsRunning));
			Assert.Equal(NetworkStatus.Succeeded, LoginController.Status);
			return LoginController.NewLoginData;
		}

		[Fact]
		public void User_CreateLoginAndName()
		{
			UserLoginData user = NewUser();
			Assert.True(user.UserData.UserID > 0);
		}
	}
}
