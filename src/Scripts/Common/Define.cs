/*
 * Holds build-wide constants and derives every server, store and local file path from two
 * hardcoded switches, Environment and Store. Environment picks the API host and the asset host,
 * and it also names the data folder under the app's persistent data path, so each environment's
 * saved user, local, battle and table files sit apart. The request URLs are static fields built
 * once from ServerURL when the class is first initialized. AssetServerURL and the file paths are
 * properties recomputed on every read, so a change to BuildNumber reaches the asset URLs but not
 * the request URL fields. Both switches are getters that return a constant, so choosing another
 * server or store means editing those getters.
 */
using System;



namespace Common
{
	/// <summary>
	/// 定数を定義するクラス.
	/// </summary>
	public class Define
	{
        /// <summary>
        /// サーバー環境.
        /// </summary>
		public enum EnvironmentType
		{
			/// <summary>
			/// Deveropment is pinned to 0 and the next three members follow as 1, 2 and 3. The
			/// member names matter as well, because LocalDetaFolder uses Environment.ToString() as
			/// a folder name, so renaming a member moves where that environment's data is stored.
			/// </summary>
			Deveropment = 0,
            Testing,
            Staging,
			Production,
		}

        /// <summary>
        /// Store returns GooglePlay, so of these members only GooglePlay is reached through
        /// StorePageURL as the code stands.
        /// </summary>
        public enum StoreType
        {
            AppStore,
            GooglePlay,
            Kindle,
            Rakuten,
        }

		/// <summary>
		/// This is a mutable static. AssetServerURL and CombineServerURL read it on every call, so
		/// with 40 the asset path segment is /40/.
		/// </summary>
		public static int BuildNumber = 40;
		public static int SupportedBuildNumber = 40;

        #region URL

        /// <summary>
        /// サーバurl
        /// </summary>
        /// <returns>The UR.</returns>
        public static string ServerURL{
            // The value is read once into a local so the branches compare one value. Since
            // Environment returns Production, this getter yields the production host.
            get{
                EnvironmentType env = Environment;
                if(env == EnvironmentType.Deveropment){
                    return "https://dev.soulknights.example";
                }else if(env == EnvironmentType.Testing){
                    return "https://test.soulknights.example";
                }else if(env == EnvironmentType.Staging){
                    return "https://staging.soulknights.example";
                }else if(env == EnvironmentType.Production){
                    return "https://production.soulknights.example";
                }
                // This line is reached only if Environment returns a value outside the four named
                // members, for example an integer cast to the enum.
                return "https://dev.soulknights.example";
            }
        }

		public static string StorePageURL{
			get{
				// Store is fixed to GooglePlay, so this chain ends at the market-scheme link.
				// Callers must cope with the empty string that Kindle and unknown values return.
				if(Store == StoreType.AppStore){
					return "https://itunes.apple.com/us/app/sourunaitsu-huan-ying-qi-shi/id1024916693?ls=1&mt=8";
				}else if(Store == StoreType.GooglePlay){
					return "market://details?id=com.garralixgames.soulknights";
				}else if(Store == StoreType.Kindle){
                    return string.Empty;
				}else if(Store == StoreType.Rakuten){
					return "https://apps.rakuten.co.jp/detail/?appId=1029";
				}
                return string.Empty;
			}
		}

        public static string GetPlatformName()
        {
            // The same name is returned whatever platform the app runs on, so every asset URL ends
            // in /Android.
            return "Android";
        }

        /// <summary>
        /// The URL is built on each read as host + "/" + BuildNumber + "/" + platform name. In
        /// Production with BuildNumber 40, the result ends in /40/Android.
        /// </summary>
        public static string AssetServerURL{
            get{
                EnvironmentType env = Environment;
                if(env == EnvironmentType.Deveropment){
                    return "https://dev-asset.soulknights.example/" + BuildNumber + "/" + GetPlatformName();
                }else if(env == EnvironmentType.Testing){
                    return "https://asset.test.soulknights.example/" + BuildNumber + "/" + GetPlatformName();
                }else if(env == EnvironmentType.Staging){
                    return "https://asset.staging.soulknights.example/" + BuildNumber + "/" + GetPlatformName();
                }else if(env == EnvironmentType.Production){
                    return "https://production-asset.soulknights.example/" + BuildNumber + "/" + GetPlatformName();
                }
                // This fallback, like the one in ServerURL, is reached only for values outside the
                // four named members.
                return "https://asset.dev.soulknights.example/" + BuildNumber + "/" + GetPlatformName();
            }
        }

        /// <summary>
        /// アセットサーバurlを作る.
        /// </summary>
        /// <returns>The UR.</returns>
        /// <param name="host">アセットサーバーのURL</param>
        public static string CombineServerURL(string host){
            // No separator is inserted before the number, so host must end with a slash. A host
            // ending in "/" gives host + "40/Android" when BuildNumber is 40.
            return host + BuildNumber + "/" + GetPlatformName();
        }

        /// <summary>
        /// Each of these fields is evaluated once in the static initializer by appending a path to
        /// ServerURL. They are public and mutable, so an assignment anywhere replaces the value for
        /// every later reader.
        /// </summary>
        public static string UserNameSetURL  = ServerURL + "/user/name/set";      ///< ユーザ名設定URL
        public static string UserFlagSetURL  = ServerURL + "/user/flag/set";      ///< ユーザフラグ設定URL
        public static string UserRestoreURL  = ServerURL + "/user/restore";       ///< ユーザ復元URL
        public static string SerialCodeRestoreURL  = ServerURL + "/user/redeem";       ///< シリアルコード復元URL
        public static string InviteCodeRestoreURL = ServerURL + "/user/invitation";  ///< 招待コード復元URL
        public static string UserBackupURL  = ServerURL + "/user/backup";         ///< ユーザバックアップURL
        public static string UserFindURL  = ServerURL + "/user/find";             ///< ユーザー検索URL
        public static string UserStaminaSetURL = ServerURL + "/user/stamina/set";      ///< ユーザースタミナ設定

        public static string ShopProductBuyURL = ServerURL + "/shop/product/buy";        ///< ヒョータ交換購入URL
        public static string ShopSpecialBuyURL = ServerURL + "/shop/special/buy";        ///< ヒョータスペシャルパックプレゼントURL
        public static string ShopListURL = ServerURL + "/shop/list";                    ///< ショップ一覧取得リクェストURL
        public static string ShopProductRestoreURL = ServerURL + "/shop/product/restore";           ///< 復元URL
        public static string ShopProductPrepareURL = ServerURL + "/shop/product/prepare";           ///< レシート送信URL

        public static string oldLoginURL = ServerURL + "/login";   ///< ログインURLここは消さないでね
        public static string NewUserURL = ServerURL + "/user/create";   ///< 新規ユーザー作成URL
        public static string LoginURL = ServerURL + "/user/update";   ///< ログインURLここは消さないでね

        public static string CheckNewUserCreatedURL  = ServerURL + "/CheckNewUserCreated";      ///< 新規ユーザー作成チェック

        public static string MoveAreaURL  = ServerURL + "/field/move";
        /// <summary>
        /// This field holds the same path as UserNameSetURL.
        /// </summary>
        public static string SetUserNameURL  = ServerURL + "/user/name/set";
        public static string SetUserLevelURL  = ServerURL + "/user/level/set";
        public static string SetAreaBossExpURL  = ServerURL + "/field/bossexp/set";
        public static string UserTransferURL  = ServerURL + "/user/transfer";
        public static string InnRestURL = ServerURL + "/town/rest";
        public static string SearchAdventurerURL = ServerURL + "/friend/search";
        public static string FollowingURL  = ServerURL + "/friend/following";
        public static string FollowerURL = ServerURL + "/friend/follower";
        public static string FollowURL  = ServerURL + "/friend/follow";          ///< フレンド申し込みURL
        public static string UnfollowURL  = ServerURL + "/friend/unfollow";      ///< フレンド解除URL

        public static string CastFriendURL  = ServerURL + "/friend/cast";        ///< フレンド応援URL
        public static string ByeFriendURL  = ServerURL + "/friend/bye";        ///< フレンド応援解除URL

        public static string BattleTutorialURL  = ServerURL + "/battle/createTutorial"; ///< チュートリアルプレイURL
        public static string BattleRequestURL  = ServerURL + "/battle/create";   ///< バトル開始リクェストURL
        public static string BattleDemoRequestURL  = ServerURL + "/battle/createDemo";   ///< デモバトル開始リクェストURL
        public static string BattleResultURL = ServerURL + "/battle/result";     ///< バトル結果リクェストURL
        public static string BattleGameOverURL  = ServerURL + "/battle/gameover"; ///< バトル終了リクエストURL

        /// <summary>
        /// The other VS endpoints below extend this /vs base path.
        /// </summary>
        public static string VsDataRequestURL = ServerURL + "/vs";                      ///< VSデータ取得リクエストURL
        public static string VsBattleRequestURL  = ServerURL + "/vs/create";            ///< VS開始リクエストURL
        public static string VsMatchingURL  = ServerURL + "/vs/matching";               ///< VSマッチングリクエストURL
        public static string VsEventMatchingURL  = ServerURL + "/vs/matching/event";    ///< VSイベントマッチングリクエストURL
        public static string VsResultRequestURL = ServerURL + "/vs/result";             ///< VS結果リクエストURL
        public static string VsShopBuyRequestURL = ServerURL + "/vs/shop/buy";     ///< VSショップ購入URL
        public static string VsStaminaRecoverURL = ServerURL + "/vs/stamina/recover";     ///< VSスタミナ回復URL
        /// <summary>
        /// This is VsStaminaRecoverURL with /free appended.
        /// </summary>
        public static string VsStaminaRecoverFreeURL = ServerURL + "/vs/stamina/recover/free";     ///< VSスタミナ回復URL
        public static string VsRewardRequestURL = ServerURL + "/vs/reward/event";       ///< VS報酬リクエストURL

        public static string FormationUpdateURL  = ServerURL + "/formation/update";     ///< Formation更新URL
        public static string FormationVsUpdateURL  = ServerURL + "/vs/formation/update"; ///< VS用フォーメーション更新URL
        public static string UnitPowerUpURL  = ServerURL + "/party/synthe";     ///< 強化URL
        public static string UnitEvolutionURL  = ServerURL + "/party/evolution"; ///< 進化URL
        public static string PartyRequestURL  = ServerURL + "/party";            ///< PartyリクェストURL
        public static string UnitSellURL  = ServerURL + "/party/sell";           ///< ユニット売却URL
        public static string GachaRequestURL  = ServerURL + "/cast/draw";        ///< ガシャリクェストURL
        public static string UnitFavoriteURL  = ServerURL + "/party/favorite";    ///< お気に入り更新リクェストURL

        public static string ItemUseURL = ServerURL + "/item/use";         ///< アイテム使用リクェストURL
        public static string ItemUseExtURL = ServerURL + "/item/useExt";         ///< アイテム使用リクェストURL

        public static string MessageReceiveURL = ServerURL + "/message/receive";         ///< メッセージ受領リクェストURL
        public static string MessageReceiveAllURL = ServerURL + "/message/receive/all";         ///< メッセージ全受領リクェストURL
        public static string AchiveReceiveURL = ServerURL + "/achieve/receive";         ///< アチーブ受取リクエストURL
        public static string AchiveCheckURL = ServerURL + "/achieve/check";         ///< アチーブチェックリクエストURL

        public static string TownStorageListURL = ServerURL + "/town/storage/list"; ///< 倉庫一覧リクェストURL
        public static string TownStorageSellURL = ServerURL + "/town/storage/sell"; ///<　倉庫中身売却リクェストURL
        public static string TownStorageTakeURL = ServerURL + "/town/storage/take"; ///<　倉庫中身取得リクェストURL

        public static string BookURL = ServerURL + "/book"; ///<　ずかんリクエストURL
        public static string NewsURL = ServerURL + "/news"; ///<　ニュースリクエストURL
        public static string NewsMarkURL = ServerURL + "/user/news/read"; ///<　マーク等リクエストURL

        public static string TableRequestURL = ServerURL + "/sync/get";  ///< マスタデータ更新リクェストURL
        public static string SendExceptionURL  = ServerURL + "/SendException"; ///< 例外情報送信用URL
        public static string SetUnitLevelURL  = ServerURL + "/SetUnitLevel"; ///< テスト用URL

        /// <summary>
        /// Unlike the fields above, this is a fixed absolute address and does not follow
        /// Environment.
        /// </summary>
        public static string SupportFormURL  = "https://redeem.soulknights.example/sk/support.php";  ///< サポートフォーム

        #endregion

        /// <summary>ユーザデータ暗号化パスワード</summary>
		public static string UserDataCryptKey = "100";

        /// <summary>画面キャプチャーファイル名 </summary>
		public static string BattleWinCaptureFileName = "BattleWinCapture.png";

        /// <summary>スペシャルガシャ最後のキャラキャプチャーファイル名 </summary>
		public static string RareGachaCaptureFileName = "RareGachaCapture.png";


        /// <summary>
        /// These are public mutable settings. ActionLogFileName is joined onto the persistent data
        /// path by ActionLogPath.
        /// </summary>
        public static bool EnableActionLog = true;   // アクション記録ログの有効無効
        public static string ActionLogFileName = "__action.log";  // 本番用ファイル名

        public static float EnableActionTimeout = 30;    // アクション記録のシリアライズタイムアウト

        /// <summary>
        /// ローカルデータバースキャッシュフォルダ
        /// </summary>
        /// <returns>The dater bas path.</returns>
        public static string LocalDetaFolder{
            // Every local data path below starts here. With Environment fixed to Production, the
            // value is persistentDataPath + "/Production".
            get{return UnityEngine.Application.persistentDataPath + "/" + Environment.ToString(); }
        }

        /// <summary>
        /// UserUserDataのファイルパス
        /// </summary>
        /// <returns>The dater path.</returns>
		public static string UserDataPath {
			// With Production this gives persistentDataPath + "/Production/userData.json". The
			// Crypto variant below uses the same folder with a .dat extension.
			get{ return LocalDetaFolder + "/userData.json"; }
        }
        /// <summary>
        /// UserUserDataの暗号化パス
        /// </summary>
        /// <returns>The dater path.</returns>
        public static string UserDataPathCrypto {
            // This is the same base name as UserDataPath, with a .dat extension instead of .json.
            get{ return LocalDetaFolder + "/userData.dat"; }
        }

        /// <summary>
        /// Localデータのファイルパス
        /// </summary>
        /// <returns>The dater path.</returns>
        public static string LocalDataPath {
            // LocalData follows the same .json and .dat pairing as the user data paths.
            get{ return LocalDetaFolder + "/localData.json"; }
        }

        /// <summary>
        /// Localデータの暗号化パス
        /// </summary>
        /// <returns>The dater path.</returns>
        public static string LocalDataPathCrypto {
            get{ return LocalDetaFolder + "/localData.dat"; }
        }

        /// <summary>
        /// バトルデータの暗号化パス
        /// </summary>
        /// <returns>The dater path.</returns>
        public static string BattleDataPathCrypto {
            // Battle data has only the .dat form among the paths defined here.
            get{ return LocalDetaFolder + "/battleInternalData.dat"; }
        }

        /// <summary>
        /// マスタテーブルの暗合化パス
        /// </summary>
        /// <returns>The dater path.</returns>
        /// <param name="type">テーブルタイプ</param>
        public static string GetLocalTablePath(Table.TableManager.TableType type){
            // The enum member name becomes the file name, so a table type named X maps to
            // LocalDetaFolder + "/X.dat". Renaming a TableType member therefore changes the path
            // returned for it.
            return LocalDetaFolder + string.Format("/{0}.dat", type.ToString());
        }

        /// <summary>
        /// アクション記録解析用ファイルのファイルパス
        /// </summary>
        /// <returns></returns>
        public static string ActionLogPath
        {
            // Unlike the data files, the action log sits directly in persistentDataPath and is
            // shared by all environments.
            get { return UnityEngine.Application.persistentDataPath + "/" + ActionLogFileName; }
        }


		/// <summary>
		/// ビルド環境(コンパイル済みのDefine.Environmentを参照、ビルド時にDefine.Environmentを変更してください)
		/// </summary>
		/// <value>The environment.</value>
		public static EnvironmentType Environment
        {
			// Because this returns a constant, every environment-dependent value above resolves to
			// its Production branch. Change the returned member to target another server.
			get{ return EnvironmentType.Production; }
		}

		public static StoreType Store
        {
            // This getter returns a constant, and StorePageURL branches on it.
            get{ return StoreType.GooglePlay; }
		}

        /// <summary>
        /// UI関連パネルDepth
        /// </summary>
        private enum UIPanelDepth {
            /// <summary>
            /// The values rise in steps of 1000 in the order Normal, Demo, Loading, Dialog.
            /// </summary>
            Normal = 0,
            Demo = 1000,
            Loading = 2000,
            Dialog = 3000,
        }
    }

}
