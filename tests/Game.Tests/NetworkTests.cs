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
	// Issue 4: the game's request classes, used as their callers use them, answered by the server stand-in.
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

		protected static string UserJson(UserLoginData user)
		{
			return "{\"UserID\":" + user.UserData.UserID + "}";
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

		// The operator puts presents in the user's box; the user receives them all (MessageListController.ReceiveAll).
		protected static UserLoginData Gift(UserLoginData user, string presents)
		{
			GameServer.Server.SendMessage(user.UserData.UserID, "Gift", string.Empty, presents);
			return Read<UserLoginData>(Send<MessageReceiveAll>(() => MessageReceiveAll.Request(user.UserData)));
		}

		// What the server stand-in stored for the user: what the game parsed must be the same.
		protected static UserLoginData Stored(UserLoginData user)
		{
			return GameServer.Users.Load(user.UserData.UserID);
		}

		protected static Data.UnitData Unit(UserLoginData data, string instanceId)
		{
			return data.UserParty.Items.FirstOrDefault(u => u.InstanceID == instanceId);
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

		[Fact]
		public void Field_MovesToAPlaceOfAnOpenArea()
		{
			UserLoginData user = NewUser();
			UserLoginData moved = Login(() => LoginController.MoveArea(user.UserData, "1-1", new Vector2(900, 1000)));
			Assert.Equal("(900,1000)", moved.UserData.FieldPos);
			Assert.Equal(Stored(user).FieldEnemy.Items.Select(e => e.InstanceID), moved.FieldEnemy.Items.Select(e => e.InstanceID));

			Assert.Equal(NetworkStatus.Faild, Run<LoginController>(() => LoginController.MoveArea(user.UserData, "1-2")));
		}

		[Fact]
		public void Battle_FieldBattleAndItsResult_AndADemoBattle()
		{
			UserLoginData user = NewUser();
			FieldEnemyData enemy = user.FieldEnemy.Items.First(e => e.PatternID == "P0101");
			BattleData battle = Read<BattleData>(Send<BattleRequest>(() => BattleRequest.Request(user.UserData, enemy.InstanceID)));
			Assert.NotEmpty(battle.EnemyParty.UnitDetail.Items);

			// BattleController.WinRequestBegin: a goblin and two herbs dropped
			BattleResultRequest request = new BattleResultRequest();
			request.UserID = user.UserData.UserID;
			request.MapAreaID = user.UserData.MapAreaID;
			request.EnemyPartyInsID = enemy.InstanceID;
			request.EnemyPatternID = enemy.PatternID;
			request.BossExp = enemy.BossExp;
			request.UserExp = enemy.BossExp;
			request.DroppedUnits = new[] { new DropItemSet("E0101", 1) };
			request.DroppedItems = new DropItemSet[0];
			request.DroppedMaterials = new[] { new DropItemSet("M0001", 2) };
			request.DroppedMoney = 50;
			BattleResultData result = Read<BattleResultData>(Send<BattleResult>(() => BattleResult.Request(request)));
			Assert.Equal("E0101", result.Units.Items[0].UnitID);
			Assert.Equal("M0001", result.Materials.Items[0].ItemID);
			Assert.Equal(50, result.Gold);
			Assert.Equal(Stored(user).UserData.Gold, result.UserData.Gold);

			battle = Read<BattleData>(Send<BattleRequest>(() => BattleRequest.RequestDemo(user.UserData, "demo0001_1")));
			Assert.Equal("demo0001_1", battle.DemoScriptName);
		}

		[Fact]
		public void Party_PowerUpEvolutionFavoriteAndSale()
		{
			UserLoginData user = NewUser();
			// instances 4-7: Gord Lv40, a training dummy, Alan, Marina; and Gord's evolution materials
			Gift(user, "(Unit:U0301:40)(Unit:U0901:1)(Unit:U0101:1)(Unit:U0201:1)(Material:M0001:2)(Material:M0002:1)");

			UserLoginData data = Read<UserLoginData>(Send<UnitPowerUp>(() => UnitPowerUp.Request(user.UserData, "1", new[] { "6" })));
			Assert.Null(Unit(data, "6"));
			Assert.Equal(Unit(Stored(user), "1").UnitExp, Unit(data, "1").UnitExp);

			data = Read<UserLoginData>(Send<UnitEvolution>(() => UnitEvolution.Request(user.UserData, "4", new[] { "5" })));
			Assert.Equal(Unit(Stored(user), "4").UnitID, Unit(data, "4").UnitID);
			Assert.Null(Unit(data, "5"));

			Send<UnitFavorite>(() => UnitFavorite.Request(user.UserData, "4", 1));
			data = Read<UserLoginData>(Send<UnitSell>(() => UnitSell.Request(user.UserData, new[] { "7" })));
			Assert.Null(Unit(data, "7"));
			Assert.Equal(1, Unit(data, "4").Favorite);
			Assert.Equal(Stored(user).UserData.Gold, data.UserData.Gold);
		}

		[Fact]
		public void Town_GachaEarnsAnAchievement_InnRest_Storage()
		{
			UserLoginData user = NewUser();
			UserLoginData data = Read<UserLoginData>(Send<GachaRequest>(() => GachaRequest.Request(user.UserData, "PremiumFree01", 27)));
			Assert.Equal(27, data.CastUnitData.Items.Count);
			Assert.Equal(Stored(user).UserParty.Items.Count, data.UserParty.Items.Count);

			data = Read<UserLoginData>(Send<Achieve>(() => Achieve.ReceiveRequest(user.UserData, Table.TableManager.GetAchieveTable("ACH003"))));
			Assert.Equal("Gold", data.PresentItem.Items[0].Type);
			data = Read<UserLoginData>(Send<InnRest>(() => InnRest.Request(user.UserData, 100)));
			Assert.Equal(Stored(user).UserData.Gold, data.UserData.Gold);

			// the unit box is full: presents go to the town storage
			Gift(user, "(Unit:U0101:1)(Unit:U0201:1)");
			TownStorage storage = Read<TownStorage>(Send<Town>(() => Town.TownStorageList(user.UserData)));
			Assert.Equal(new[] { "31", "32" }, storage.Items.Select(s => s.Unit.InstanceID).ToArray());
			TownSellData sold = Read<TownSellData>(Send<Town>(() => Town.TownStorageSell(user.UserData, new[] { "31" }, false)));
			Assert.Equal(new[] { "32" }, sold.TownUnitStorage.Items.Select(s => s.Unit.InstanceID).ToArray());
			Send<UnitSell>(() => UnitSell.Request(user.UserData, new[] { "4" }));
			data = Read<UserLoginData>(Send<Town>(() => Town.TownStorageTake(user.UserData, new[] { "32" }, false)));
			Assert.NotNull(Unit(data, "32"));
			Assert.Empty(data.TownUnitStorage.Items);
		}

		[Fact]
		public void Messages_ReceiveOneThenAll_ItemsUse()
		{
			UserLoginData user = NewUser();
			GameServer.Server.SendMessage(user.UserData.UserID, "Sorry", "For the maintenance", "(Item:I0001:2)");
			GameServer.Server.SendMessage(user.UserData.UserID, "Seed", string.Empty, "(Item:I0005:1)(Gold:10)");
			user = Login(() => LoginController.Login(user));
			Assert.Equal(new[] { "Sorry", "Seed" }, user.UserMessage.Items.Select(m => m.Title).ToArray());

			UserLoginData data = Read<UserLoginData>(Send<MessageReceive>(() => MessageReceive.Request(user.UserData, user.UserMessage.Items[0].MessageID)));
			Assert.Single(data.PresentItem.Items);
			data = Read<UserLoginData>(Send<MessageReceiveAll>(() => MessageReceiveAll.Request(user.UserData)));
			Assert.Equal(2, data.PresentItem.Items.Count);
			Assert.Equal(Stored(user).UserData.Gold, data.UserData.Gold);

			// a potion (ListItemIconController), a seed for Alan (ListUnitHpIcon)
			Menu.ListItemIconController.RequestData use = new Menu.ListItemIconController.RequestData();
			use.UserID = user.UserData.UserID;
			use.ItemID = "I0001";
			UserItem items = Read<UserItem>(Send<NetworkRequest>(() => NetworkRequest.Request(use.UserID, Define.ItemUseURL, LitJson.JsonMapper.ToJson(use))));
			Assert.Equal(Stored(user).UserItem.Items.Select(i => i.ItemID + ":" + i.Num), items.Items.Select(i => i.ItemID + ":" + i.Num));
			Menu.ListItemIconController.RequestDataExt seed = new Menu.ListItemIconController.RequestDataExt();
			seed.UserID = use.UserID;
			seed.UnitInsID = "1";
			seed.ItemID = "I0005";
			data = Read<UserLoginData>(Send<NetworkRequest>(() => NetworkRequest.Request(use.UserID, Define.ItemUseExtURL, LitJson.JsonMapper.ToJson(seed))));
			Assert.Equal(Unit(Stored(user), "1").HPExt, Unit(data, "1").HPExt);
		}

		[Fact]
		public void Friends_SearchFollowCastByeUnfollow()
		{
			UserLoginData friend = NewUser();
			UserLoginData user = NewUser();
			int friendId = friend.UserData.UserID;
			FriendData found = Read<FriendData>(Send<SearchAdventurer>(() => SearchAdventurer.Request(user.UserData)));
			Assert.Equal(friendId, found.Items[0].UserID);

			Assert.Equal(1, Read<UserLoginData>(Send<Follow>(() => Follow.Request(user.UserData, friendId))).UserData.FriendNum);
			Assert.Equal(1, Read<FriendData>(Send<Following>(() => Following.Request(user.UserData))).Items[0].IsFollowing);
			Assert.Equal(user.UserData.UserID, Read<FriendData>(Send<Follower>(() => Follower.Request(friend.UserData))).Items[0].UserID);

			Assert.Equal(friendId, Read<UserLoginData>(Send<CastFriend>(() => CastFriend.Request(user.UserData, friendId))).UserData.FriendID);
			Assert.Equal(0, Read<UserLoginData>(Send<ByeFriend>(() => ByeFriend.Request(user.UserData))).UserData.FriendID);
			Assert.Equal(0, Read<UserLoginData>(Send<Unfollow>(() => Unfollow.Request(user.UserData, friendId))).UserData.FriendNum);
			Assert.Empty(Read<FriendData>(Send<Following>(() => Following.Request(user.UserData))).Items);
		}

		[Fact]
		public void Shop_ListPrepareBuyRestore_AndSpecial()
		{
			UserLoginData user = NewUser();
			int id = user.UserData.UserID;
			ShopData shop = Read<ShopData>(Send<ShopListRequest>(() => ShopListRequest.Request(user.UserData)));
			Assert.Equal("cry001", shop.ProductList.Items[0].ProductID);

			// SoomlaCrystalShopImpl: prepare, the store's purchase, its receipt committed
			Assert.NotEmpty(Read<ShopPrepareData>(Send<ShopProductPrepare>(() => ShopProductPrepare.Request(user.UserData, "cry001", 10))).PaymentKey);
			string receipt = "{\"orderId\":\"GPA.1\",\"productId\":\"cry001\",\"developerPayload\":\"" + id + "\"}";
			UserLoginData data = Read<UserLoginData>(Send<ShopProductBuy>(() => ShopProductBuy.Request(user.UserData, "cry001", receipt)));
			Assert.Equal("Crystal x10", data.PresentItem.Items[0].ToString());
			Assert.Equal(Stored(user).UserData.CrystalTotal, data.UserData.CrystalTotal);

			// a payment whose receipt was lost: restored with the prepared key
			string key = Read<ShopPrepareData>(Send<ShopProductPrepare>(() => ShopProductPrepare.Request(user.UserData, "cry002", 20))).PaymentKey;
			data = Read<UserLoginData>(Send<ShopProductRestore>(() => ShopProductRestore.Request(user.UserData, "cry002", 20, key)));
			Assert.Equal(Stored(user).UserData.CrystalTotal, data.UserData.CrystalTotal);

			data = Read<UserLoginData>(Send<ShopSpecialBuy>(() => ShopSpecialBuy.Request(user.UserData, "STA001")));
			Assert.Equal(data.UserData.StaminaMax, data.UserData.Stamina);
		}
	}
}
