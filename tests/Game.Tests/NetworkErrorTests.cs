using System.Text;
using Common;
using Data;
using Network;
using UnityEngine;
using Xunit;
using Server = GameServer.Server;

namespace Game.Tests
{
	// NetworkController's error paths, retries, encrypted answers and task polling.
	public class NetworkErrorTests : NetworkTestBase
	{
		[Fact]
		public void ErrorStatus_ReachesOnErrorEventAndErrorMsg_NoAnswerIsRetriable()
		{
			UserLoginData user = NewUser();
			string error = null;
			int results = 0, ends = 0;
			UserFind.Instance.AttachResultEvent(sender => results++);
			UserFind.Instance.AttachErrorEvent(sender => error = sender.error);
			UserFind.Instance.onEnd = sender => ends++;
			Assert.Equal(NetworkStatus.Faild, Run<UserFind>(() => UserFind.Request(user.UserData, "NOBODY")));
			Assert.Equal("404 Not Found" + System.Environment.NewLine + "No user of that ID", error);
			Assert.Equal(error, UserFind.ErrorMsg);
			Assert.Equal(new[] { 0, 1 }, new[] { results, ends });
			Assert.Equal(404, UserFind.Instance.StatusCode);
			Assert.False(UserFind.Instance.IsRetriable);

			WWW.Handler = null;
			Assert.Equal(NetworkStatus.Faild, Run<UserFind>(() => UserFind.Request(user.UserData, "NOBODY")));
			Assert.StartsWith(LocalizeManager.GetLocalizeString("SysMsg_NetworkController_Faild"), UserFind.ErrorMsg);
			Assert.True(UserFind.Instance.IsRetriable);
		}

		[Fact]
		public void CpuBusy_IsRetriedFourTimes_ThenGivenUp()
		{
			UserLoginData user = NewUser();
			Record();
			try
			{
				Server.CpuBusyAnswers = 4;
				Send<Book>(() => Book.Request(user.UserData));
				Assert.Equal(new[] { "/book", "/book", "/book", "/book", "/book" }, Paths.ToArray());

				Server.CpuBusyAnswers = 5;
				Assert.Equal(NetworkStatus.Faild, Run<Book>(() => Book.Request(user.UserData)));
				Assert.StartsWith(LocalizeManager.GetLocalizeString("SysMsg_NetworkController_Busy"), Book.ErrorMsg);
				Assert.True(Book.Instance.IsRetriable);
			}
			finally
			{
				Server.CpuBusyAnswers = 0;
			}
		}

		[Fact]
		public void OldAppVersion_RequiresAVersionUp()
		{
			UserLoginData user = NewUser();
			try
			{
				Server.RequiredAppVersion = "99.0.0";
				Assert.Equal(NetworkStatus.Faild, Run<Book>(() => Book.Request(user.UserData)));
				Assert.Equal(426, Book.Instance.StatusCode);
				Assert.True(Book.Instance.IsVersionUpRequired);
			}
			finally
			{
				Server.RequiredAppVersion = null;
			}
		}

		[Fact]
		public void EncryptedAnswer_IsDecrypted()
		{
			UserLoginData user = NewUser();
			WWWResponse answer = null;
			Record(response => answer = response);
			UserLoginData book = Read<UserLoginData>(Send<Book>(() => Book.Request(user.UserData)));
			Assert.Equal(user.UserData.UserID, book.UserData.UserID);
			Assert.Equal("1", answer.Headers["X-SECURE-ENCODED"]);
			Assert.DoesNotContain("UserData", Encoding.UTF8.GetString(answer.Body));
		}

		[Fact]
		public void TaskAnswer_IsPolledUntilComplete()
		{
			UserLoginData user = NewUser();
			Record();
			try
			{
				Server.TaskAnswers = 1;
				UserLoginData book = Read<UserLoginData>(Send<Book>(() => Book.Request(user.UserData)));
				Assert.Equal(user.UserData.UserID, book.UserData.UserID);
			}
			finally
			{
				Server.TaskAnswers = 0;
			}
			Assert.Equal(3, Paths.Count);
			Assert.StartsWith("/task/check/", Paths[1]);
			Assert.Equal(Paths[1], Paths[2]);
		}
	}
}
