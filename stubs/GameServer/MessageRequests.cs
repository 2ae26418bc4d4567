// Part of the stand-in of the game's server: the message family (/message/*, /achieve/receive, /book, /news, /user/news/read): the present box, achievements, the unit book, the news.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Data;
using Table;

namespace GameServer
{
	public static class MessageRequests
	{
		public static void Register(Dictionary<string, Func<Call, string>> routes)
		{
			routes["/message/receive"] = Receive;
			routes["/message/receive/all"] = Receive;
			routes["/achieve/receive"] = ReceiveAchievement;
			routes["/book"] = Book;
			routes["/news"] = GetNews;
			routes["/user/news/read"] = ReadNews;
		}

		// /message/receive {UserID, MessageID}, /message/receive/all {UserID} -> UserLoginData with PresentItem: the attachments are granted.
		static string Receive(Call call)
		{
			string presents = string.Empty;
			bool all = call.Path == "/message/receive/all";
			foreach (UserMessageData message in Aws.Child<UserMessage>(call.User, "UserMessage").items)
			{
				if (message.Received == 0 && (all || message.MessageID == call.Long("MessageID")))
				{
					presents += message.Attachment;
					Aws.Set(message, "Received", 1);
					Aws.Set(message, "Read", 1);
				}
			}
			if (!all && presents == string.Empty)
			{
				throw new ServerError(404, "No such message");
			}
			return UserRequests.Presented(call, presents);
		}

		// {UserID, Type, Value} -> UserLoginData with PresentItem: the AchieveTable row's presents once its flag Type reached Value; flag "GET-Type-Value" marks it received.
		static string ReceiveAchievement(Call call)
		{
			UserFlag flags = Aws.Child<UserFlag>(call.User, "UserFlag");
			foreach (CsvObject row in Tables.All(TableManager.TableType.AchieveTable))
			{
				AchieveTable achieve = Tables.Wrap<AchieveTable>(row);
				if (achieve.Type == call.Str("Type") && achieve.Value == call.Int("Value") && achieve.IsActive == 1)
				{
					if (flags.GetFlagValue(achieve.Type) < achieve.Value || flags.GetFlag(achieve.GetFlagName()) != null)
					{
						throw new ServerError(409, "The achievement cannot be received");
					}
					flags.items.Add(new UserFlagData(call.UserID, achieve.GetFlagName(), 1));
					return UserRequests.Presented(call, achieve.Presents);
				}
			}
			throw new ServerError(404, "No such achievement");
		}

		// {UserID} -> UserLoginData (UserUnitBook).
		static string Book(Call call)
		{
			Aws.Child<UserUnitBook>(call.User, "UserUnitBook");
			return Aws.Json(call.User);
		}

		// {UserID} -> UserLoginData with News.
		static string GetNews(Call call)
		{
			UserLoginData user = call.User;
			Aws.SetRaw(user, "News", NewsList());
			return Aws.Json(user);
		}

		// {UserID, LastReadID} -> status only.
		static string ReadNews(Call call)
		{
			call.Account.NewsReadID = Math.Max(call.Account.NewsReadID, call.Long("LastReadID"));
			call.Save();
			return "{}";
		}

		// ##### The operator's side: news and messages #####

		public class NewsEntry
		{
			public long DistributeID;
			public string Title;
			public string Content;
			public string Image;
			public long PublishDate;
		}

		static string NewsFile
		{
			get { return Path.Combine(Server.DataFolder, "news.json"); }
		}

		static List<NewsEntry> LoadNews()
		{
			JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
			return File.Exists(NewsFile) ? JsonSerializer.Deserialize<List<NewsEntry>>(File.ReadAllText(NewsFile), options) : new List<NewsEntry>();
		}

		/// <summary>The news as the client reads them, newest first.</summary>
		public static News NewsList()
		{
			News news = new News(null, null);
			List<NewsEntry> entries = LoadNews();
			for (int i = entries.Count - 1; i >= 0; i--)
			{
				NewsData data = new NewsData();
				Aws.Set(data, "DistributeID", entries[i].DistributeID);
				Aws.Set(data, "Title", entries[i].Title);
				Aws.Set(data, "Content", entries[i].Content);
				Aws.Set(data, "Image", entries[i].Image);
				Aws.Set(data, "PublishDate", entries[i].PublishDate);
				news.items.Add(data);
			}
			return news;
		}

		public static void PostNews(string title, string content, string image)
		{
			List<NewsEntry> entries = LoadNews();
			NewsEntry entry = new NewsEntry();
			entry.DistributeID = entries.Count + 1;
			entry.Title = title;
			entry.Content = content;
			entry.Image = image ?? string.Empty;
			entry.PublishDate = Aws.Now();
			entries.Add(entry);
			Directory.CreateDirectory(Server.DataFolder);
			File.WriteAllText(NewsFile, JsonSerializer.Serialize(entries, new JsonSerializerOptions { IncludeFields = true }));
		}

		/// <summary>Puts a message with presents "(Type:Value)" in a user's present box.</summary>
		public static void SendMessage(UserLoginData user, Account account, string title, string content, string attachment)
		{
			UserMessageData message = new UserMessageData();
			Aws.Set(message, "MessageID", ++account.MessageSeq);
			Aws.Set(message, "Title", title);
			Aws.Set(message, "Content", content);
			Aws.Set(message, "Attachment", attachment);
			Aws.Set(message, "SendDate", Aws.Now());
			Aws.Child<UserMessage>(user, "UserMessage").items.Add(message);
		}
	}
}
