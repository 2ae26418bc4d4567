using System;
using System.IO;
using System.Text;
using Data;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its world in statics: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// A fresh engine for each test: no objects, singletons or loaded tables, and its own persistentDataPath.
	public abstract class FreshEngine : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

		protected FreshEngine()
		{
			EngineHost.DataFolder = dataFolder;
			EngineHost.Reset();
			ForgetStatics();
		}

		// Game statics outlive EngineHost.Reset, where a new process would start without them: the strict user flags that
		// a demo's end leaves pending (UserFlag.strictFlags) would skip the next test's name entry; the title effects' cache
		// holds destroyed objects; the store and the receipt file path belong to the former player.
		protected static void ForgetStatics()
		{
			System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
			((System.Collections.IDictionary)typeof(UserFlag).GetField("strictFlags", flags).GetValue(null)).Clear();
			((System.Collections.IDictionary)typeof(TitleEffectManager).GetField("instanceCache", flags).GetValue(null)).Clear();
			typeof(Soomla.Store.StoreEvents).GetField("runner", flags).SetValue(null, null);
			typeof(Soomla.Store.SoomlaStore).GetProperty("Initialized").SetValue(null, false);
			typeof(Menu.SoomlaCrystalShopImpl).GetField("ReceiptFilePath", flags).SetValue(null, Common.Define.LocalDetaFolder + "/receipt.dat");
		}

		public void Dispose()
		{
			EngineHost.Reset();
			ForgetStatics();
			WWW.Handler = null;
			// a save that AsyncDataWriter's thread (a battle's, the field's) was still writing may land meanwhile: try again
			for (int tries = 0; Directory.Exists(dataFolder); tries++)
			{
				try
				{
					Directory.Delete(dataFolder, true);
				}
				catch (IOException) when (tries < 20)
				{
					System.Threading.Thread.Sleep(50);
				}
			}
		}
	}

	public class DataTests : FreshEngine
	{
		// A login answer as the server sends it: plain values, {"S"|"N"} wrappers, {"L":[{"M":{..}}]} and plain lists.
		const string LoginJson = @"{
			""UserData"": { ""UserID"": { ""N"": ""42"" }, ""UserName"": { ""S"": ""Alan"" }, ""Stamina"": 7,
				""StaminaUpdateTime"": { ""N"": ""1000"" }, ""Gold"": 500 },
			""UserParty"": { ""L"": [
				{ ""M"": { ""UnitID"": { ""S"": ""U0101"" }, ""InstanceID"": { ""S"": ""11"" }, ""UnitLv"": { ""N"": ""3"" } } },
				{ ""M"": { ""UnitID"": { ""S"": ""U0301"" }, ""InstanceID"": { ""S"": ""12"" }, ""UnitLv"": { ""N"": ""5"" } } } ] },
			""UserFlag"": [ { ""FlagID"": ""FieldClearMap1"", ""UserID"": 42, ""Value"": 2 } ]
		}";

		static UserLoginData Parse(string json)
		{
			UserLoginData data = new UserLoginData();
			AwsJsonSerializer.Serialize(json, data);
			return data;
		}

		[Fact]
		public void LoginAnswerIsParsedAndMergedIntoTheOlder()
		{
			UserLoginData login = Parse(LoginJson);
			Assert.Equal(42, login.UserData.UserID);
			Assert.Equal("Alan", login.UserData.UserName);
			Assert.Equal(500, login.UserData.Gold);
			Assert.Equal(new[] { "U0101", "U0301" }, new[] { login.UserParty.Items[0].UnitID, login.UserParty.Items[1].UnitID });
			Assert.Equal(5, login.UserParty.Items[1].UnitLv);
			Assert.Equal(2, login.UserFlag.GetFlagValue("FieldClearMap1"));

			// the newer replaces what it has; the older keeps the rest, and its stamina (spent on the device)
			login.Merge(Parse(@"{ ""UserData"": { ""UserID"": 42, ""UserName"": ""Bob"", ""Stamina"": 3, ""Gold"": { ""N"": ""900"" } },
				""UserParty"": { ""L"": [] } }"));
			Assert.Equal("Bob", login.UserData.UserName);
			Assert.Equal(900, login.UserData.Gold);
			Assert.Equal(7, login.UserData.Stamina);
			Assert.Equal(1000, login.UserData.StaminaUpdateTime);
			Assert.Empty(login.UserParty.Items);
			Assert.Equal(2, login.UserFlag.GetFlagValue("FieldClearMap1"));

			// stamina bought (ShopMenuController): the server's stamina wins
			UserLoginData bought = Parse(@"{ ""UserData"": { ""UserID"": 42, ""Stamina"": 30 } }");
			bought.IsStaminaUpdate = true;
			login.Merge(bought);
			Assert.Equal(30, login.UserData.Stamina);
		}

		[Fact]
		public void EncryptedSavesLoadBack()
		{
			// UserLoginData: TitleController saves and loads it with Define.UserDataCryptKey
			Parse(LoginJson).SaveWithEncrypt(Common.Define.UserDataPathCrypto, Common.Define.UserDataCryptKey);
			Assert.DoesNotContain("Alan", File.ReadAllText(Common.Define.UserDataPathCrypto));
			UserLoginData login = new UserLoginData(null, null);
			login.UserData = new Data.UserData(null, null);
			login.LoadWithDecrypt(Common.Define.UserDataPathCrypto, Common.Define.UserDataCryptKey);
			Assert.Equal("Alan", login.UserData.UserName);
			Assert.Equal(7, login.UserData.Stamina);
			Assert.Equal("12", login.UserParty.Items[1].InstanceID);
			Assert.Equal(2, login.UserFlag.GetFlagValue("FieldClearMap1"));

			// LocalData: BattleController saves it with the user ID as key
			Data.Local.LocalData local = new Data.Local.LocalData();
			Data.Local.UnitData unit = new Data.Local.UnitData();
			unit.InstanceID = "11";
			unit.CurrentHP = 123.5f;
			unit.CurrentSp2 = new[] { 4, 30 };
			Data.Local.StatusData poison = new Data.Local.StatusData();
			poison.StatusType = Data.Local.StatusData.StatusTypes.Poison;
			poison.Value = 60f;
			poison.Turn = 3;
			poison.Phase = Data.Local.StatusData.PhaseType.TurnEnd;
			unit.StatusList.items.Add(poison);
			local.PartyData.items.Add(unit);
			local.SaveWithEncrypt(Common.Define.LocalDataPathCrypto, "42");

			Data.Local.LocalData loaded = new Data.Local.LocalData();
			loaded.LoadWithDecrypt(Common.Define.LocalDataPathCrypto, "42");
			Data.Local.UnitData u = loaded.PartyData.Items[0];
			Assert.Equal("11", u.InstanceID);
			Assert.Equal(123.5f, u.CurrentHP);
			Assert.Equal(new[] { 4, 30 }, u.CurrentSp2);
			Data.Local.StatusData s = u.StatusList.Items[0];
			Assert.Equal(Data.Local.StatusData.StatusTypes.Poison, s.StatusType);
			Assert.Equal(new object[] { 60f, 3, Data.Local.StatusData.PhaseType.TurnEnd }, new object[] { s.Value, s.Turn, s.Phase });

			// another user's key does not open it
			Assert.ThrowsAny<Exception>(() => new Data.Local.LocalData().LoadWithDecrypt(Common.Define.LocalDataPathCrypto, "7"));
		}

		[Fact]
		public void DecimalsReadAndSaveAlikeOnADecimalCommaDevice()
		{
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				// the server writes 7.5; the device's own save of 123.5 loads back
				Assert.Equal(7.5, Parse(LoginJson.Replace(@"""Stamina"": 7", @"""Stamina"": { ""N"": ""7.5"" }")).UserData.Stamina);
				Data.Local.LocalData local = new Data.Local.LocalData();
				Data.Local.UnitData unit = new Data.Local.UnitData();
				unit.CurrentHP = 123.5f;
				local.PartyData.items.Add(unit);
				local.SaveWithEncrypt(Common.Define.LocalDataPathCrypto, "42");
				Data.Local.LocalData loaded = new Data.Local.LocalData();
				loaded.LoadWithDecrypt(Common.Define.LocalDataPathCrypto, "42");
				Assert.Equal(123.5f, loaded.PartyData.Items[0].CurrentHP);
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void UserFlagsAreSentAndStrictOnesRestoredUntilTheServerHasThem()
		{
			UserLoginData login = Parse(LoginJson);
			WWWRequest sent = null;
			WWW.Handler = r => { sent = r; return null; };

			// MenuController.SetDemoEndFlag
			login.UserFlag.SetFlag("DemoFlag_testdemo", 1, UserFlag.FlagType.Strict);
			Assert.Equal(1, login.UserFlag.GetFlagValue("DemoFlag_testdemo"));
			Assert.EndsWith("/user/flag/set", sent.Url);
			Assert.Equal("42", sent.Headers["x-user-id"]);
			string form = Util.NetworkCrypter.Decrypt(sent.Headers["x-request-code"], "42", Encoding.UTF8.GetString(sent.Body));
			Assert.Contains("\"FlagID\":\"DemoFlag_testdemo\"", Uri.UnescapeDataString(form));
			login.UserFlag.SetFlag("Rating_test", 1, UserFlag.FlagType.Server);
			Assert.Equal(0, login.UserFlag.GetFlag("Unknown", 0).GetValue());

			// the next login's data lacks them: Restore (MenuController:231) puts back the strict one only
			UserLoginData next = Parse(LoginJson);
			next.UserFlag.Restore();
			Assert.Equal(1, next.UserFlag.GetFlagValue("DemoFlag_testdemo"));
			Assert.Null(next.UserFlag.GetFlag("Rating_test"));
			Assert.Equal(2, next.UserFlag.GetFlagValue("FieldClearMap1"));

			// once the server's data has it, it is not put back any more
			Parse(LoginJson.Replace("\"Value\": 2 }", "\"Value\": 2 }, { \"FlagID\": \"DemoFlag_testdemo\", \"Value\": 1 }")).UserFlag.Restore();
			UserLoginData later = Parse(LoginJson);
			later.UserFlag.Restore();
			Assert.Null(later.UserFlag.GetFlag("DemoFlag_testdemo"));
		}

		[Fact]
		public void UnitListSortOrders()
		{
			// Instance "3" and "10": Alan (U0101) Lv10 and Lv5, "1": Lucia (U0401) Lv20 favourite, "2": Kai (U0701) Lv1
			UserLoginData login = Parse(@"{ ""UserParty"": [
				{ ""UnitID"": ""U0101"", ""InstanceID"": ""3"", ""UnitLv"": 10 },
				{ ""UnitID"": ""U0101"", ""InstanceID"": ""10"", ""UnitLv"": 5 },
				{ ""UnitID"": ""U0401"", ""InstanceID"": ""1"", ""UnitLv"": 20, ""Favorite"": 1 },
				{ ""UnitID"": ""U0701"", ""InstanceID"": ""2"", ""UnitLv"": 1 } ] }");
			Common.LocalizeManager.LocalizationLang = "English";
			// HP = HP + (HpMax - HP) * (Lv - 1) / (LevelMax - 1): Alan Lv10 400+800*9/29 = 648, Lv5 400+800*4/29 = 510,
			// Lucia Lv20 700, Kai Lv1 420. Attack: 194, 153, 180, 140. Speed: 59, 54, 70, 65. Heal: 64, 51, 300, 50.
			// Ties (same master row) go by instance ID as a number.
			var cases = new (System.Collections.IComparer comparer, string order)[]
			{
				(new Data.UnitData.IDComparer(), "3,10,1,2"),			// LibraryID 1, 1, 4, 8
				(new Data.UnitData.RarityComparer(), "2,3,10,1"),		// rarity 3, 2, 2, 1
				(new Data.UnitData.FavoriteComparer(), "1,2,3,10"),
				(new Data.UnitData.HPComparer(), "1,3,10,2"),
				(new Data.UnitData.AttackComparer(), "3,1,10,2"),
				(new Data.UnitData.SpeedComparer(), "1,2,3,10"),
				(new Data.UnitData.HealComparer(), "1,3,10,2"),
				(new Data.UnitData.LevelComparer(), "1,3,10,2"),
				(new Data.UnitData.ReceiveComparer(), "1,2,3,10"),
				(new Data.UnitData.ElementCpmparer(), "3,10,2,1"),		// Fire, Fire, Water, Light
				(new Data.UnitData.TypesCpmparer(), "1,2,3,10"),		// Cleric, Ranger, Swordsman
				(new Data.UnitData.CostCpmparer(), "2,3,10,1"),			// cost 6, 4, 4, 2
			};
			foreach (var c in cases)
			{
				Data.UnitData[] list = login.UserParty.items.ToArray();
				Array.Sort(list, c.comparer);
				Assert.Equal(c.order, string.Join(",", Array.ConvertAll(list, u => u.InstanceID)));
			}
		}
	}
}
