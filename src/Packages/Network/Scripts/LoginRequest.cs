/*
 * Runs login as a chain of callbacks. A request (login, area move, level set or boss exp) comes
 * first. Then any server tables that are newer than the local copies, or missing from disk, are
 * downloaded one at a time. An optional asset bundle download, resident asset loading and a
 * preload coroutine follow. Each phase reports to the static OnProgressAction. Without an asset
 * download the level switch is allowed right after the tables; otherwise AllowLoadLevel waits for
 * both the preload and, if requested, the prologue.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Data;
using Table;
using System.IO;
using System;

namespace Network
{
	/// <summary>
	/// Body for MoveArea; PositionX and PositionY are zero when no specific position is given.
	/// </summary>
	public class MoveAreaRequest
	{
		public int UserID;
		public string MoveTo;
		public double PositionX;
		public double PositionY;
		public double Stamina;
		public long StaminaUpdateTime;
		public string DeviceKey;
	}

	public partial class LoginController : NetworkController<LoginController>
	{
		public enum PhaseType
		{
			Login,
			UpdateTable,
			DownloadAsset,
			Preload,
		}
		public PhaseType								Phase { get; private set; }
		private Action														OnResultAction;
		static public Action												OnCompleteAction;
		/// <summary>
		/// Static listener that receives (phase, progress from 0 to 1, message); every call site
		/// null-checks it, so it may be left unset.
		/// </summary>
		static public Action<PhaseType, float, string>						OnProgressAction;

		/// <summary>
		/// Set per call: Login takes it from its argument, MoveArea and SetAreaBossExp force it to
		/// false, and SetUserLevel keeps the previous value.
		/// </summary>
		protected bool										downloadAsset = false;
		protected string									requestedTableName = string.Empty;
		/// <summary>
		/// Names of the tables still to fetch; the first entry is always the one in flight,
		/// mirrored in requestedTableName.
		/// </summary>
		protected List<string>								updateTableNemas = new List<string>();
		protected bool										isRunning = false;
		static public bool									IsRunning	{ get { return Instance.isRunning; } }
		public static UserLoginData								OldLoginData { get; private set; }
		public static UserLoginData								NewLoginData { get; private set; }
		protected int										userId = 0;
		/// <summary>
		/// Number of tables when the table phase starts; it is the denominator of that phase's
		/// progress.
		/// </summary>
		protected int										updateTableCount = 0;
		/// <summary>
		/// Together with completeProlouge this makes a two-way wait: whichever of loading or
		/// prologue finishes last calls AllowLoadLevel.
		/// </summary>
		protected static bool								completeWholeLoading = false;
		protected static bool								completeProlouge = false;

		static public void Login(UserLoginData data, bool downloadAsset = false, bool waitProlouge = false)
		{
			// Without waitProlouge the prologue counts as already finished, so the end of loading
			// alone releases the level.
			completeProlouge = !waitProlouge;
			completeWholeLoading = false;
			// OldLoginData is the baseline that OnResult compares table timestamps against and
			// copies DebugFixDate from.
			OldLoginData = data;

			// Tags the user data with a short store code for the server; any other store type
			// leaves StoreDomain unchanged.
			if (Common.Define.Store == Common.Define.StoreType.AppStore)
			{
				data.UserData.StoreDomain = "apl";
			}
			else if (Common.Define.Store == Common.Define.StoreType.GooglePlay)
			{
				data.UserData.StoreDomain = "ggl";
			}
			else if (Common.Define.Store == Common.Define.StoreType.Kindle)
			{
				data.UserData.StoreDomain = "kdl";
			}
			else if (Common.Define.Store == Common.Define.StoreType.Rakuten)
			{
				data.UserData.StoreDomain = "rkt";
			}

			Instance.downloadAsset = downloadAsset;
			Instance.LoginM(data.UserData);
		}
		protected void LoginM(UserData data)
		{
			Phase = PhaseType.Login;

			if (OnProgressAction != null)
			{
				OnProgressAction(PhaseType.Login, 0f, string.Empty);
			}

			data.CleanUp();
			var json = JsonMapper.ToJson(data);

			isRunning = true;
			BeginRequest(data.UserID, Common.Define.LoginURL, json);
		}

		static public void MoveArea(UserData data, string mapAreaId)
		{
			// Vector2.zero is sent as the position when the caller gives none.
			MoveArea(data, mapAreaId, Vector2.zero);
		}
		static public void MoveArea(UserData data, string mapAreaId, Vector2 specificPos)
		{
			Instance.downloadAsset = false;

			MoveAreaRequest req = new MoveAreaRequest();
			req.UserID = data.UserID;
			req.MoveTo = mapAreaId;
			req.PositionX = specificPos.x;
			req.PositionY = specificPos.y;
			req.Stamina = data.Stamina;
			req.StaminaUpdateTime = data.StaminaUpdateTime;
			req.DeviceKey = data.DeviceKey;

			Instance.MoveAreaM(req);
		}
		protected void MoveAreaM(MoveAreaRequest req)
		{
			Phase = PhaseType.Login;

			var json = JsonMapper.ToJson(req);

			isRunning = true;
			BeginRequest(req.UserID, Common.Define.MoveAreaURL, json);
		}
		static public void SetUserLevel(UserLoginData data)
		{
			OldLoginData = data;
			Instance.SetUserLevelM(data.UserData);
		}
		protected void SetUserLevelM(UserData data)
		{
			data.CleanUp();
			var json = JsonMapper.ToJson(data);

			isRunning = true;
			BeginRequest(data.UserID, Common.Define.SetUserLevelURL, json);
		}
		static public void SetAreaBossExp(UserLoginData data, BossExpRequest exp)
		{
			Instance.downloadAsset = false;
			OldLoginData = data;
			Instance.SetAreaBossExpM(exp);
		}
		protected void SetAreaBossExpM(BossExpRequest data)
		{
			var json = JsonMapper.ToJson(data);

			isRunning = true;
			BeginRequest(data.UserID, Common.Define.SetAreaBossExpURL, json);
		}
		protected override void OnResult(string result)
		{
			base.OnResult(result);

			if (OnProgressAction != null)
			{
				OnProgressAction(PhaseType.Login, 1f, string.Empty);
			}
			
			var data = new UserLoginData();
			Data.AwsJsonSerializer.Serialize(result, data);

			NewLoginData = data;
			userId = data.UserData.UserID;

			// The user ID from the reply is saved to PlayerPrefs and handed to the table manager
			// and tracking services; it is also the string passed to the encrypted table save
			// later on.
			PlayerPrefs.SetInt("SavedUserID", userId);
			PlayerPrefs.Save();

			TableManager.SetUserID(userId);
			AnalyticsTracker.SetUserID( userId );
			NoahController.SetUserID( userId );

			// The asset server URL changes only when the reply carries a non-empty asset entry.
			if ( data.EnvironmentData != null && data.EnvironmentData.Asset != string.Empty )
			{
                AssetLoader.SetServerURL( Common.Define.CombineServerURL( data.EnvironmentData.Asset ) );
			}

			// DebugFixDate comes from the local data, not from the server reply.
			NewLoginData.UserData.DebugFixDate = OldLoginData.UserData.DebugFixDate;

			if (NewLoginData.TableVersion != null && NewLoginData.TableVersion.Items.Count > 0)
			{
				var tableTypes = new List<string>(Enum.GetNames(typeof(TableManager.TableType)));
				var updateTable = new List<string>();

				foreach (var tableInfo in NewLoginData.TableVersion.items)
				{
					// Table IDs that are not names in TableManager.TableType are skipped, so the
					// Enum.Parse calls on them cannot fail.
					if (tableTypes.Contains(tableInfo.TableID) == false) continue;

					// A table is fetched unless the old data lists the same ID with an equal or
					// newer timestamp and its local file exists; for example new 200 against old
					// 150 is fetched, while new 150 against old 200 is kept if the file is on
					// disk.
					var needToDownload = true;
					if (OldLoginData.TableVersion != null)
					{
						foreach (var oldTableInfo in OldLoginData.TableVersion.items)
						{
							if (tableInfo.TableID == oldTableInfo.TableID && tableInfo.Timestamp <= oldTableInfo.Timestamp)
							{
								needToDownload = false;
								break;
							}
						}
					}
					
					if (needToDownload == false)
					{
						var type = (TableManager.TableType)Enum.Parse(typeof(TableManager.TableType), tableInfo.TableID);
						var path = Common.Define.GetLocalTablePath(type);

						if (File.Exists(path) == false)
						{
							needToDownload = true;
						}
					}

					// An ID that appears twice in the reply is requested only once.
					if (needToDownload && 
						updateTable.Contains(tableInfo.TableID) == false)
					{
						updateTable.Add(tableInfo.TableID);
					}
				}

				if (updateTable.Count == 0)
				{
					OnCompleteLogin();
				}
				else
				{
					Phase = PhaseType.UpdateTable;
					if (OnProgressAction != null)
					{
						OnProgressAction(PhaseType.UpdateTable, 0f, string.Empty);
					}

					updateTableCount = updateTable.Count;
					AnalyticsTracker.StartPerfCounter("TableUpdate");

					// Tables are fetched one at a time: the first request goes out here, and each
					// completion starts the next.
					requestedTableName = updateTable[0];
					updateTableNemas = updateTable;
					TableRequest.Request(new TableRequestData(data.UserData.UserID, requestedTableName));
					// The handler stays subscribed across the whole chain and is removed after the
					// last table.
					TableRequest.Instance.OnResultEvent += OnCompleteTableDownload;
				}
			}
			else
			{
				OnCompleteLogin();
			}
		}

		protected void OnCompleteTableDownload(NetworkController<TableRequest> sender)
		{
			var res = TableRequest.Result;
			var tableType = (TableManager.TableType)Enum.Parse(typeof(TableManager.TableType), requestedTableName);
			var path = Common.Define.GetLocalTablePath(tableType);
			// Each table is saved encrypted with the user ID string, then TableManager's entry for
			// that type is cleared.
			Util.Crypter.SaveWithEncrypt(path, userId.ToString(), res);
			TableManager.ClearTable(tableType);

			updateTableNemas.Remove(requestedTableName);

			if (OnProgressAction != null)
			{
				// Progress is the fraction done: with 4 tables and 1 left it is 1 - 1/4 = 0.75,
				// reported with the name of the table just saved.
				OnProgressAction(PhaseType.UpdateTable, 1f - (float)updateTableNemas.Count / (float)updateTableCount, requestedTableName);
			}
			
			if (updateTableNemas.Count > 0)
			{
				requestedTableName = updateTableNemas[0];
				TableRequest.Request(new TableRequestData(userId, requestedTableName));
			}
			else
			{
				TableRequest.Instance.OnResultEvent -= OnCompleteTableDownload;
				var downloadTime = AnalyticsTracker.EndPerfCounter("TableUpdate");
				AnalyticsTracker.Timing("Download", downloadTime, "TableUpdate", string.Empty);

				OnCompleteLogin();
			}
		}

		protected void OnCompleteLogin()
		{
			AssetLoader.ResetFileList();
			// isRunning covers only the request and table phases; it is cleared before any asset
			// download or preload.
			isRunning = false;

			// Without an asset download the level switch is allowed at once, and none of the
			// download or preload steps below run.
			if (downloadAsset)
			{
				if (OnProgressAction != null)
				{
					OnProgressAction(PhaseType.DownloadAsset, 0f, string.Empty);
				}
				
				AnalyticsTracker.StartPerfCounter("AssetDownload");
				
				LoadingController.SetLabel("Checking files...");
				DownloadController.BeginAssetDownload(OnCompleteDownload);
			}
			else
			{
				LoadingController.AllowSwitchLevel();
			}
		}

		protected void OnCompleteDownload()
		{
            var downloadTime = AnalyticsTracker.EndPerfCounter("AssetDownload");
			AnalyticsTracker.Timing("Download", downloadTime, "AssetBundle", string.Empty);

			LoadingController.HideDownloadUI();
			LoadingController.SetLabel("Loading...");

			var transfer = LoadingController.GetTransferData() as string;
			// Tips are skipped for a new-user login transfer at this point, but
			// OnCompleteCacheLoad shows them anyway.
			if (transfer != "NewUserLogin")
			{
				LoadingController.ShowTips();
			}

			// Preloading starts only after the resident assets have loaded, through the
			// PreloadCache callback.
			AssetLoader.LoadResidentAssets(PreloadCache);
		}

		protected string[] preloadTitles = new string[]
		{
			"Battle_StageStart","Battle_NextTurn","Battle_StageClear","Battle_Lose",
		};
		protected void PreloadCache()
        {
            AnalyticsTracker.StartPerfCounter("PreloadCache");
            StartCoroutine(PreloadCacheCo());
        }

		protected int PreloadParallelCount = 3;

		/// <summary>
		/// preloadAssetCount is the number of loads still pending; each CompletePreload overload
		/// lowers it by one.
		/// </summary>
		private int preloadAssetCount = 0;
		private int preloadAssetTotal = 0;

		protected void CompletePreload()
		{
			preloadAssetCount--;
			// Example: a total of 10 with 3 pending gives progress 0.7.
			var progress = (float)(preloadAssetTotal - preloadAssetCount) / (float)preloadAssetTotal;
			LoadingController.SetPreloadProgress(progress);

			if (OnProgressAction != null)
			{
				OnProgressAction(PhaseType.Preload, progress, string.Empty);
			}
			
			// Only the call that brings the count to exactly zero finishes the phase.
			if (preloadAssetCount == 0)
			{
				var preloadTime = AnalyticsTracker.EndPerfCounter("PreloadCache");
				AnalyticsTracker.Timing("Loading", preloadTime, "PreloadCache", string.Empty);

				OnCompleteCacheLoad();
			}
		}

		protected void CompletePreload(GameObject unit)
		{
			// A loaded unit prefab is instantiated; a null result still counts as done, so the
			// count keeps moving.
			if (unit != null)
			{
				GameObject.Instantiate(unit);
			}

			CompletePreload();
		}

		/// <summary>
		/// The icon is ignored; this overload only counts the load as done.
		/// </summary>
		protected void CompletePreload(Texture icon)
		{
			CompletePreload();
		}

		protected void OnCompleteCacheLoad()
		{
            AssetLoader.ResumeUnload();

            LoadingController.ShowTips();
			PlayerPrefs.Save();

			if (completeProlouge)
			{
                LoadingController.AllowLoadLevel();
			}
			else
			{
                completeWholeLoading = true;
			}

			if (OnCompleteAction != null)
			{
				OnCompleteAction();
				// OnCompleteAction fires once and is then cleared, so a caller must set it again
				// for the next login.
				OnCompleteAction = null;
			}
		}
		
		/// <summary>
		/// Called when the prologue ends: if loading has already finished the level is released
		/// now, otherwise OnCompleteCacheLoad will release it.
		/// </summary>
		static public void CompleteProlouge()
		{
			completeProlouge = true;

			if (completeWholeLoading)
			{
                LoadingController.AllowLoadLevel();
			}
		}
	}
}
