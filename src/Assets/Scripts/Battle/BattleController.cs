/*
 * Runs one battle scene as a per-frame phase machine. Start builds the UI, cutin camera and fade
 * texture, then Init either restores an interrupted battle from the encrypted battle file or
 * builds both parties from the transfer data and the server response. Update then advances
 * currentPhase each frame through intro, turn actions, post-turn statuses, formation change, round
 * changes and the win, lose and continue endings. Units live in playerUnitList and enemyUnitList,
 * kept in step with the FormationController, while ActionMediator runs queued actions and calls
 * back into SendDamage, SendHeal, AddStatus and SetComboCount. internalData is saved at turn and
 * round boundaries so a battle can be resumed, and a story demo script can hold the machine
 * through OnDemoCallFunc.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Data;
using Data.Local;
using Common;
using Util;
using Table;
using Debug = Common.Debug;
using Time = UnityEngine.Time;
using ActionData = Data.ActionData;
using Color = UnityEngine.Color;
using StatusData = Data.Local.StatusData;

namespace Battle
{
	/// <summary>
	/// Expects a FormationController and an EffectManager on the same GameObject, because Init
	/// fetches both with GetComponent and uses them at once without a null check.
	/// </summary>
	public class BattleController : MonoBehaviour
	{
		/// <summary>
		/// The values 1 and -1 are multiplied into unit facing vectors: a player unit faces (0, 0,
		/// -1 * mode), so Normal gives z = -1 and Reverse gives z = +1, and enemies get the
		/// opposite sign.
		/// </summary>
		public enum CameraMode
		{
			Normal = 1,
			Reverse = -1
		}

		/// <summary>
		/// Persisted as an int under "BattleUIMode"; SwitchCamera always leaves it at Normal, so
		/// Reverse can only come back from a stored preference.
		/// </summary>
		public enum UIMode
		{
			Normal = 1,
			Reverse = -1
		}

		/// <summary>
		/// Win, Lose, Draw, Quit and Exiting are the phases CheckGameOver treats as already
		/// decided, so it returns true for them without changing anything.
		/// </summary>
		public enum Phase
		{
			Unknown = -1,
			Loading = 0,
			Intro,
			BeginTurn,
			Action,
			PostStatus,
			NextTurn,
			EndTurn,
			FormationChange,
			NextRound,
			BeginRound,
			Win,
			Lose,
			Draw,
			Continue,
			Quit,
			Exiting
		}

		/// <summary>
		/// Wait_* states are set by a "wait" demo command and consumed where IsWaitingForDemo is
		/// asked for the same state: Wait_NextTurn in BeginTurn, Wait_TurnEnd in EndTurn,
		/// Wait_Damage in SendDamage; Wait_NextRound becomes Wait_TurnEnd when a new round starts.
		/// Playing makes Update return at once.
		/// </summary>
		protected enum DemoState
		{
			None = 0,
			Ready,
			Playing,
			Wait_NextTurn,
			Wait_TurnEnd,
			Wait_NextRound,
			Wait_Damage,
		}

		/// <summary>
		/// CalcDrops maps Coin, Crystal_R1 and TreasureBox_R1 to prefab paths; Unknown means no
		/// icon is spawned.
		/// </summary>
		protected enum DropIconType
		{
			Unknown = 0,
			Coin,
			TreasureBox_R1,
			TreasureBox_R2,
			Crystal_R1,
		}
		
		/// <summary>
		/// The camera root slides along z by CameraRootMoveScale per second of remaining time
		/// around CameraRootZ; see CalcNextRoundRootPos and CalcBeginRoundRootPos.
		/// </summary>
		protected const float CameraRootZ                   = 0.0f;
		protected const float CameraRootMoveScale           = 2.0f;
		/// <summary>
		/// These durations are in seconds of scaled time, because every phase timer counts down
		/// with Time.deltaTime; a battle speed of 2 halves their real length.
		/// </summary>
		protected const float IntroDurationTime             = 1.5f;
		protected const float EndDurationTime               = 2.5f;
		protected const float EndEffectDilay                 = 1.0f;
		protected const float NextTurnDurationTime          = 1.5f;
		protected const float NextRoundDurationTime         = 1.5f;
		protected const float NextRoundDelayTime            = 1.0f;
		protected const float beginRoundDurationTime        = 1.2f;
		/// <summary>
		/// An enemy auto-uses a skill only after holding this many points beyond the skill's cost,
		/// e.g. a cost of 100 needs 124.
		/// </summary>
		protected const int EnemySkillDelay                 = 24;
		/// <summary>
		/// Compared with CrystalTotal before the continue dialog is offered, and inserted into the
		/// dialog text.
		/// </summary>
		protected const int ContinueCost                    = 10;
		protected const int ContinueSPMaxCost               = 25;
		/// <summary>
		/// OnDemoEnd sets a user flag named with this prefix followed by the demo name.
		/// </summary>
		protected const string DemoFlagPrefix               = "DemoFlag_";

		protected static string CharaPath = "Character/";
		protected static string PrefabPath = "/Prefabs/";

		/// <summary>
		/// Result of a drop draw; typeName "Gold", "Item" or "Material" decides what CalcDrops adds
		/// to battleData.
		/// </summary>
		protected class DropItemInfo
		{
			public string typeName;
			public string itemID;
			public int itemNum;

			public DropItemInfo(string type, string id, int num)
			{
				typeName = type;
				itemID = id;
				itemNum = num;
			}
		}
		
		/// <summary>
		/// Single state object written by SaveInternalData and read back by InitWithContinueData;
		/// the properties below read through it on every access, so they follow replacements such
		/// as a new battleData or enemyData.
		/// </summary>
		protected Data.BattleInternalData internalData;
		protected Data.BattleData battleData { get { return internalData.battleData; } }
		protected Data.BattleFieldData fieldData { get { return internalData.fieldData; } }
		protected Data.Local.LocalData localData { get { return internalData.localData; } }
		protected Data.Local.LocalData enemyData { get { return internalData.enemyData; } }
		protected Data.VsEventData vsEventData { get { return internalData.fieldData.VsEventData; } }

		/// <summary>
		/// Null until the background scene is loaded; LoadBg and Update both look it up by the
		/// object name "BGController", and ResetField needs it, which is why the field reset waits
		/// in Update until it is found.
		/// </summary>
		protected BGController bgController = null;
		protected EffectManager effectManager;

		public CameraMode BattleCameraMode { get { return battleCameraMode; } }
		protected CameraMode battleCameraMode = CameraMode.Normal;
		public CameraController cameraController;

		public UIMode BattleUIMode { get { return battleUIMode; } }
		protected UIMode battleUIMode = UIMode.Normal;
		
		/// <summary>
		/// Hold only units currently on the field; RemoveUnit and PutToCemetery take units out, and
		/// CheckGameOver decides the outcome from the counts of these two lists.
		/// </summary>
		protected List<Chara.UnitController> playerUnitList = new List<Chara.UnitController>();
		protected List<Chara.UnitController> enemyUnitList = new List<Chara.UnitController>();
		
		public UIRoot nguiRoot;
		
		public GameObject uiControllerPrefab;
		public UIController uiController;
		
		public GameObject playerFieldRoot;
		public GameObject enemyFieldRoot;

		protected bool gridVisible = true;
		public GameObject playerFieldGrid;
		public GameObject enemyFieldGrid;
		
		public ActionMediator ActionMediator { get { return actionMediator; } }
		protected ActionMediator actionMediator;
		
		public FormationController FormationController { get { return formationController; } }
		protected FormationController formationController;
		
		/// <summary>
		/// Damage label prefabs: SetDamage picks the strong, weak or plain one by element relation
		/// and the poison one for poison ticks; TxEffectHeal is used by SendHeal and by Recover
		/// post statuses.
		/// </summary>
		public GameObject TxEffectDamage;
		public GameObject TxEffectDamageStrong;
		public GameObject TxEffectDamageWeak;
		public GameObject TxEffectDamagePoison;
		public GameObject TxEffectHeal;
		
		protected bool isAutoMode = false;
		public bool IsAutoMode { get { return isAutoMode; } }
		protected bool isAutoRotate = false;
		public bool IsAutoRotate { get { return isAutoRotate; } }
		protected bool isPaused = false;
		public bool IsPaused { get { return isPaused; } }
		/// <summary>
		/// Written to Time.timeScale by Init, ResumeGame and SwitchBattleSpeed; PauseGame sets the
		/// time scale to 0 without touching this value, so resuming restores it.
		/// </summary>
		protected float battleSpeed = SpeedController.BattleSpeed;
		
		public Phase CurrentPhase { get { return currentPhase; } }

		/// <summary>
		/// Countdown timers for the phases named alike; each is set from its constant when the
		/// phase starts and reduced by Time.deltaTime in Update.
		/// </summary>
		protected float introDuratoin;
		protected float endDuratoin;
		protected float nextTurnDuration;
		protected float nextRoundDuration;
		protected float nextRoundDelay;
		protected float beginRoundDuration;
		/// <summary>
		/// The camera only moves while beginRoundDuration is above this offset: with 1.2 s the
		/// camera starts at z = 0 + 2 * (1.2 - 1.0) = 0.4 and reaches 0 after 0.2 s, then stays
		/// there.
		/// </summary>
		protected float beginRoundMoveTimeOfs = 1.0f;

		/// <summary>
		/// A 1x1 texture drawn over the whole screen by OnGUI, tinted by fadeColor, whose alpha the
		/// fade coroutines move between 0 and 1 over fadeTime.
		/// </summary>
		protected Texture2D fadeTexture;
		protected Color fadeColor = new Color(0, 0, 0, 0);
		protected float fadeTime = 0.2f;
		protected float fadeCurrentTime;
		/// <summary>
		/// Holds the running fade coroutine so FadeIn and FadeOut can stop it first and never have
		/// two coroutines driving fadeColor at once.
		/// </summary>
		protected IEnumerator currentCoroutine = null;
		protected Phase currentPhase = Phase.Loading;

		protected List<GameObject> activeDropIcons = new List<GameObject>();

		/// <summary>
		/// Pause between two priority groups of post statuses; UpdatePostStatus sets it to
		/// PostStatusDuration after each group and counts it down first.
		/// </summary>
		protected float postStatusTime;
		protected float PostStatusDuration = 1.5f;

		/// <summary>
		/// Post-turn statuses grouped by priority, filled by CheckPostStatus and drained lowest key
		/// first by UpdatePostStatus.
		/// </summary>
		protected Dictionary<int, List<UnitStatusPair>> postStatusDict = new Dictionary<int, List<UnitStatusPair>>();
		
		/// <summary>
		/// A demo is active while demoName is non-empty; suspendDemo says the script is paused
		/// until the battle reaches the state held in currentDemoState.
		/// </summary>
		protected DemoState currentDemoState = DemoState.None;
		protected bool suspendDemo = false;
		protected string demoName = string.Empty;

		// combo parameters
		protected int skillChargeCount = 1;
		protected bool onceHpRateFlag = false;
		/// <summary>
		/// Set only for PvpEve battles and cleared at the end of the first UpdatePassiveStatus, so
		/// the event status bonuses are added once and then kept as permanent statuses.
		/// </summary>
		protected bool vsEventFlag     = false;
		protected readonly string cutinPath = "Effect/BattleTitle/CutinCameraRoot";
		protected CutinCamera cutinCamera = null;

		/// <summary>
		/// Tells Update to apply ResetField once bgController has been found, since the background
		/// may load after Init.
		/// </summary>
		protected bool resetField = false;
		
		/// <summary>
		/// Set by the "resetFormationForNextRound" demo command and cleared when the next round's
		/// formation has been reset.
		/// </summary>
		private bool willResetFormationForNextRound = false;

		/// <summary>
		/// Only counts ChargeSkillPoint calls for its log line.
		/// </summary>
		private int num;
		/// <summary>
		/// While true, SetDamage does not call CheckGameOver; EndSkillCameraAnim clears it and runs
		/// the check afterwards with the acting unit's side.
		/// </summary>
		protected bool isSkillCameraRunning;
		/// <summary>
		/// Units already taken off the field whose GameObjects wait here until their scheduler
		/// stops; CheckRemoveList destroys them.
		/// </summary>
		private List<Chara.UnitController> removeList = new List<Chara.UnitController>();
		/// <summary>
		/// Units that died with a Revive status; they are off the field but their GameObjects are
		/// kept so BackFromCemetery can put them back.
		/// </summary>
		protected List<CemeteryInfo> cemeteryList = new List<CemeteryInfo>();

		/// <summary>
		/// The UI is created before Init because Init reads uiController.uiEffectRoot and calls
		/// uiController.Init; a stored camera or UI mode of 1 means Normal, which is also the
		/// default.
		/// </summary>
		private void Start()
		{
			Application.targetFrameRate = 30;
			// -1:Reverse 1:Normal
			battleCameraMode = (CameraMode)PlayerPrefs.GetInt("BattleCameraMode", 1);
			battleUIMode = (UIMode)PlayerPrefs.GetInt("BattleUIMode", 1);

			GameObject go = NGUITools.AddChild(nguiRoot.gameObject, uiControllerPrefab);
			uiController = go.GetComponent<UIController>();
			uiController.battleController = this;
			uiController.timeBarCon.gameObject.SetActive(false);
			// The cutin camera is optional; ShowCutin and CutinEnd check it for null.
			GameObject prefabCutinCamera = CutinObjCacheController.GetObj(cutinPath);
			if(prefabCutinCamera != null)
			{
				prefabCutinCamera = (GameObject)Instantiate(prefabCutinCamera);
				cutinCamera = prefabCutinCamera.GetComponent<CutinCamera>();				
			}
				
			CreateFadeTexture();
			currentPhase = Phase.Loading;
				
			Init();
		}

		/// <summary>
		/// White so that GUI.color alone decides the overlay colour; fadeColor is black with
		/// changing alpha.
		/// </summary>
		private void CreateFadeTexture()
		{
			fadeTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			fadeTexture.SetPixel(0, 0, Color.white);
			fadeTexture.Apply();
		}
		
		protected void Init()
		{
			// The debug auto-battle switch forces both auto fight and auto rotate on, whatever the
			// stored preferences say.
			isAutoMode = DebugConfig.Instance.AutoBattleMode || PlayerPrefs.GetInt("AutoBattleMode", 0) == 1;
			isAutoRotate = DebugConfig.Instance.AutoBattleMode || PlayerPrefs.GetInt("AutoRotateMode", 0) == 1;
			battleSpeed = PlayerPrefs.GetFloat("BattleSpeed", SpeedController.BattleSpeed);
			SpeedController.SpeedMode = PlayerPrefs.GetInt("BattleSpeedMode", SpeedController.SpeedMode);
			
			// A stored speed of 0.5 is raised to 1.0, here and in SwitchBattleSpeed, so the slow
			// setting never reaches Time.timeScale.
			if(battleSpeed == 0.5f)
				battleSpeed = 1.0f;

			Time.timeScale = battleSpeed;
			skillChargeCount = 1;
			onceHpRateFlag = false;

			formationController = gameObject.GetComponent<FormationController>();
			formationController.SetBattleController(this);
			
			// Must exist before any unit is added, because AddUnit subscribes each unit to
			// actionMediator.OnUnitSchedulerMsg.
			actionMediator = new ActionMediator(this);

			effectManager = gameObject.GetComponent<EffectManager>();
			effectManager.uiEffectRoot = uiController.uiEffectRoot;

			// A fresh state object; on resume, InitWithContinueData overwrites its contents from
			// the file.
			internalData = new Data.BattleInternalData();
			internalData.skillChargeCount = skillChargeCount;

			Phase nextPhase = Phase.Loading;

			// An existing battle file means an earlier battle was not finished; lose, quit and the
			// demo "exit" command delete it. Here the transfer data is cast to int and used as the
			// user ID that decrypts the file, and the saved phase becomes the phase saved again
			// below.
			if (File.Exists(Define.BattleDataPathCrypto))
			{
				InitWithContinueData((int)LoadingController.GetTransferData());
				nextPhase = this.internalData.savedPhase;
                AnalyticsTracker.TrackEvent("Battle", "Restore", this.internalData.fieldData.loginData.UserData.MapAreaID, this.internalData.currentRound);
			}
			else
			{
				// For a new battle the transfer data is a BattleFieldData; the battle mode picks
				// which network request's result supplies the parties. With no transfer data
				// nothing is loaded, fieldData stays null and SaveInternalData returns early.
				object obj = LoadingController.GetTransferData();
				if (obj != null)
				{
					this.vsEventFlag = false;

					internalData.fieldData = (BattleFieldData)obj;
					LoadBg(fieldData.bgType);
					
					GridVisible = false;

					if (internalData.fieldData.battleMode == BattleModeType.Normal)
					{
						LoadLocalData();

						// Statuses kept in local party data from earlier play are cleared so they
						// do not carry into this battle.
						foreach (Data.Local.UnitData unit in localData.PartyData.items)
							unit.StatusList.Items.Clear();

						InitWithServerData(Network.NetworkController<Network.BattleRequest>.Result);
						AnalyticsTracker.TrackAppview("Battle");
					}
					else if (internalData.fieldData.battleMode == BattleModeType.Pvp)
					{
						// VS battles start from an empty local party, so GetLocalUnitData creates
						// every unit at full HP with zero skill points.
						InitLocalData();
						InitWithServerData(Network.NetworkController<Network.VsBattleRequest>.Result);
						AnalyticsTracker.TrackAppview("VS");
					}
					else if (internalData.fieldData.battleMode == BattleModeType.PvpEve)
					{
						// Makes the first UpdatePassiveStatus apply the event's status bonuses.
						this.vsEventFlag = true;

						InitLocalData();
						InitWithServerData(Network.NetworkController<Network.VsBattleRequest>.Result);
						AnalyticsTracker.TrackAppview("VS");
					}
				}
			}

			uiController.Init();
			uiController.RebuildUI = true;

			// The field layout is applied in Update once the background controller exists.
			resetField = true;

			// Resets the combo chain so the first hit of the battle starts a new count in
			// SetComboCount.
			internalData.comboParam.Count = 0;
			internalData.comboParam.prevUnitID = string.Empty;
			internalData.comboParam.prevFrame = -1;

			// The normal battle music starts first and is replaced by the boss music when the
			// background is a boss one.
			Sound.SoundManager.PlayBGM("NormalBattle");
			
			if (fieldData != null)
			{
				if (fieldData.bgType == BattleBGType.Boss || fieldData.bgType == BattleBGType.BossLit)
				{
					Sound.SoundManager.PlayBGM("BossBattle");
				}
			}
			
			// Saves right away, with Loading for a new battle or the restored phase on resume, so
			// a battle file exists from the start.
			SaveInternalData(nextPhase);
			FadeIn();

			LoadingController.AllowFadeIn(0.1f);

			long time = AnalyticsTracker.EndPerfCounter("LoadBattle");
			AnalyticsTracker.Timing("Loading", time, "Battle", string.Empty);
		}

		/// <summary>
		/// Stores the phase to resume at and both formations as strings from the
		/// FormationController; the file is written asynchronously, encrypted with the user ID as
		/// key, the same key InitWithContinueData uses.
		/// </summary>
		protected void SaveInternalData(Phase phase)
		{
			if (internalData.fieldData == null)
				return;
			
			internalData.savedPhase = phase;
			internalData.fieldData.loginData.SkipBeginToken = false;
			internalData.playerFormation = formationController.GetUnitFormationStr(AreaType.Player);
			internalData.enemyFormation = formationController.GetUnitFormationStr(AreaType.Enemy);

			AsyncDataWriter.Instance.SaveAsync(internalData, Define.BattleDataPathCrypto, internalData.fieldData.loginData.UserData.UserID.ToString());
		}

		/// <summary>
		/// After decrypting, units of both sides are rebuilt from the saved formations. A save
		/// taken at NextTurn resumes at EndTurn, the formation choice; one taken at BeginRound
		/// replays the round intro and fade; any other phase keeps the current phase and shows the
		/// stage start title.
		/// </summary>
		protected void InitWithContinueData(int userID)
		{
			internalData.LoadWithDecrypt(Define.BattleDataPathCrypto, userID.ToString());

			RestoreUnits(AreaType.Player);
			RestoreUnits(AreaType.Enemy);

			LoadBg(fieldData.bgType);

			GridVisible = false;

			if (internalData.savedPhase == Phase.NextTurn)
			{
				currentPhase = Phase.EndTurn;
				TitleEffectManager.AddEffect("Battle_NextTurn");
			}
			else if (internalData.savedPhase == Phase.BeginRound)
			{
				currentPhase = Phase.BeginRound;
				beginRoundDuration = beginRoundDurationTime;
				SetBeginRoundAnim();
			}
			else
			{
				TitleEffectManager.AddEffect("Battle_StageStart");
			}

			uiController.SetCountDrops(battleData);
		}
		
		/// <summary>
		/// Waits with WaitForSeconds, which runs on scaled time, so battle speed shortens the
		/// delay; Update uses it after the intro of a one-round battle and at the start of the
		/// final round.
		/// </summary>
		protected IEnumerator CaptureScreenShot(float delay)
		{
			yield return new WaitForSeconds(delay);
			
			if(!Directory.Exists(Application.persistentDataPath))
			{
				Directory.CreateDirectory(Application.persistentDataPath);
			}
			
			Application.CaptureScreenshot(Define.BattleWinCaptureFileName);
		}

		/// <summary>
		/// Each entry of the saved formation string is an instance ID looked up in both the server
		/// unit details and the local unit data; if either is missing the unit is skipped but posID
		/// still advances, so "a,b,c" with b missing puts a at slot 0 and c at slot 2. The player
		/// and enemy branches differ only in the lists and formation string they read.
		/// </summary>
		protected void RestoreUnits(AreaType area)
		{
			int posID = 0;
			List<Data.UnitDetail> udList = null;
			List<Data.Local.UnitData> udLocalList = null;

			if (area == AreaType.Player)
			{
				udList = internalData.battleData.PlayerParty.UnitDetail.items;
				udLocalList = internalData.localData.PartyData.items;

				string[] unitIDs = internalData.playerFormation.Split(",".ToCharArray(),System.StringSplitOptions.RemoveEmptyEntries);
				foreach(string unitID in unitIDs)
				{
					string insID = unitID;
					Data.UnitDetail ud = null;
					Data.Local.UnitData unitData = null;
					
					foreach(Data.UnitDetail unit in udList)
					{
						if(unit.InstanceID== insID)
						{
							ud = unit;
							break;
						}
					}
					
					foreach(Data.Local.UnitData unit in udLocalList)
					{
						if(unit.InstanceID == insID)
						{
							unitData = unit;
							break;
						}
					}
					if(ud!= null && unitData!=null)
					{
						string prefab = Chara.Util.GetPrefabPath(ud.GraphicPath);
						GameObject unit = Chara.UnitCache.GetUnit(prefab);
						
						GameObject go = AddUnit(area, posID, unit);
						if (go != null)
						{
							Chara.UnitController ch = go.GetComponent<Chara.UnitController>();
							ch.SetData(ud, unitData, (int)fieldData.loginData.UserData.Stamina);
							
							if (area == AreaType.Player)
								ch.SetActionData(battleData.PlayerParty.ActionData);
							else
								ch.SetActionData(battleData.EnemyParty.ActionData);
						}
					}
					
					posID++;
				}
			
			} else {
				udList = internalData.battleData.EnemyParty.UnitDetail.items;
				udLocalList = internalData.enemyData.PartyData.items;
				string[] unitIDs = internalData.enemyFormation.Split(",".ToCharArray(),System.StringSplitOptions.RemoveEmptyEntries);
				foreach(string unitID in unitIDs)
				{

					string insID = unitID;
					Data.UnitDetail ud = null;
					Data.Local.UnitData unitData = null;
					foreach(Data.UnitDetail unit in udList)
					{
						if(unit.InstanceID== insID)
						{
							ud = unit;
							break;
						}
					}
					
					foreach(Data.Local.UnitData unit in udLocalList)
					{
						if(unit.InstanceID == insID)
						{
							unitData = unit;
							break;
						}
					}
					
					if(ud!= null && unitData!=null)
					{
						string prefab = Chara.Util.GetPrefabPath(ud.GraphicPath);
						GameObject unit = Chara.UnitCache.GetUnit(prefab);
						
						GameObject go = AddUnit(area, posID, unit);
						if (go != null)
						{
							Chara.UnitController ch = go.GetComponent<Chara.UnitController>();
							ch.SetData(ud, unitData, (int)fieldData.loginData.UserData.Stamina);
							
							if (area == AreaType.Player)
								ch.SetActionData(battleData.PlayerParty.ActionData);
							else
								ch.SetActionData(battleData.EnemyParty.ActionData);
						}
					}
					
					
					posID++;
				}
			}
		}

		/// <summary>
		/// Prefers the encrypted local data file, then the plain one, and starts with an empty
		/// party when neither exists.
		/// </summary>
		protected void LoadLocalData()
		{
			internalData.localData = new Data.Local.LocalData();

			if (File.Exists(Define.LocalDataPathCrypto))
			{
				localData.LoadWithDecrypt(Define.LocalDataPathCrypto, fieldData.loginData.UserData.UserID.ToString());
			}
			else if (File.Exists(Define.LocalDataPath))
			{
				localData.Load(Define.LocalDataPath);
			}
			else
			{
				localData.PartyData = new Data.Local.PartyData();
			}
		}
		
		/// <summary>
		/// Used for VS battles: no saved party state is loaded.
		/// </summary>
		protected void InitLocalData()
		{
			internalData.localData = new Data.Local.LocalData();
			localData.PartyData = new Data.Local.PartyData();
		}
		
		/// <summary>
		/// Returns the local entry whose InstanceID matches, making sure CurrentSp2 is sized to the
		/// unit's SkillPoint2 array. When none matches, or the InstanceID is null, a new entry with
		/// full HP and zero skill points is appended to the party, so a second call for the same ID
		/// finds that entry.
		/// </summary>
		protected Data.Local.UnitData GetLocalUnitData(Data.UnitDetail unit)
		{
			if (unit.InstanceID != null)
			{
				foreach (Data.Local.UnitData udLocal in localData.PartyData.Items)
				{
					if (udLocal.InstanceID == unit.InstanceID)
					{
						if (udLocal.CurrentSp2 == null)
							udLocal.CurrentSp2 = new int[unit.SkillPoint2.Length];
						
						return udLocal;
					}
				}
			}
			
			Data.Local.UnitData udLocalNew = new Data.Local.UnitData();
			udLocalNew.InstanceID = unit.InstanceID;
			udLocalNew.CurrentHP = unit.UnitHP;
			udLocalNew.CurrentSp2 = new int[unit.SkillPoint2.Length];
			localData.PartyData.Items.Add(udLocalNew);
			return udLocalNew;
		}
		
		/// <summary>
		/// An empty response leaves battleData unset and only releases the request. Otherwise the
		/// JSON is read into a new BattleData, player units are placed, the first round of enemies
		/// is set up and the demo script, if any, is started before play begins.
		/// </summary>
		protected void InitWithServerData(string ret)
		{
			if (ret != string.Empty)
			{
				internalData.battleData = new Data.BattleData();
				AwsJsonSerializer.Serialize(ret, battleData);

				foreach (Data.UnitDetail unit in battleData.PlayerParty.UnitDetail.Items)
				{
					Data.Local.UnitData udLocal = GetLocalUnitData(unit);
					AddUnitWithData(AreaType.Player, unit, udLocal);
				}
				
				// Recorded after all player units are placed, so it is the formation the battle
				// began with.
				internalData.playerInitFormation = formationController.GetUnitFormationStr(AreaType.Player);
			
				// SetupEnemies places the round 1 enemies and returns the highest round number
				// found, which becomes totalRound.
				internalData.totalRound = SetupEnemies(1);
				demoName = battleData.DemoScriptName;
				// With a demo the state becomes Playing, so Update returns early until the script
				// suspends itself or ends.
				if (demoName != null && demoName != string.Empty)
				{
					Demo.StoryPlayer.PlayWithScript(demoName, "Default");
					Demo.StoryPlayer.DemoEndAction(OnDemoEnd);
					Demo.StoryPlayer.DemoCallAction(OnDemoCallFunc);	
					
					suspendDemo = false;
					currentDemoState = DemoState.Playing;
				}
				
				// VS
				if(internalData.fieldData.battleMode == BattleModeType.Pvp)
				{
					// SpRange holds two percentages separated by "-", e.g. "30-60" gives spMin 0.3
					// and spMax 0.6; a skill costing 100 then starts at Random.Range(30, 60), i.e.
					// 30 to 59 because the int overload excludes the maximum. Fewer than two parts
					// leaves skill points as they are.
					string spRange = this.battleData.SpRange;
					
					string[] spRangeList = spRange.Split("-".ToCharArray(),System.StringSplitOptions.RemoveEmptyEntries);
					if(2 <=spRangeList.Length)
					{
						float spMin = float.Parse(spRangeList[0]) / 100;
						float spMax = float.Parse(spRangeList[1]) / 100;
						
						foreach(Chara.UnitController ctrler in this.playerUnitList)
						{
							for(short i = 0; i < ctrler.LocalData.CurrentSp2.Length; ++i)
							{
								int rangeMin = (int)(ctrler.Data.SkillPoint2[i] * spMin);
								int rangeMax = (int)(ctrler.Data.SkillPoint2[i] * spMax);
								
								int newSp = UnityEngine.Random.Range(rangeMin, rangeMax);	
								
								ctrler.SetSkillPoint(i, newSp);
							}
						}

						foreach(Chara.UnitController ctrler in this.enemyUnitList)
						{
							for(short i = 0; i < ctrler.LocalData.CurrentSp2.Length; ++i)
							{
								int rangeMin = (int)(ctrler.Data.SkillPoint2[i] * spMin);
								int rangeMax = (int)(ctrler.Data.SkillPoint2[i] * spMax);
								
								int newSp = UnityEngine.Random.Range(rangeMin, rangeMax);	
								
								ctrler.SetSkillPoint(i, newSp);
							}
						}
					}
				}
			}
			
			// Runs whether or not the response was empty.
			Network.BattleRequest.DestoryInstance();
		}
		
		/// <summary>
		/// Picks the enemies whose Round equals the requested round; Round 0 enemies join only
		/// round 1. The returned maximum is at least 1. A new enemyData replaces the previous
		/// round's local enemy data.
		/// </summary>
		protected int SetupEnemies(int round)
		{
			int maxRound = 1;
			List<Data.UnitDetail> enemies = new List<Data.UnitDetail>();
			foreach (Data.UnitDetail enemy in battleData.EnemyParty.UnitDetail.Items)
			{
				if (enemy.Round == round || (enemy.Round == 0 && round == 1))
					enemies.Add(enemy);

				if (maxRound < enemy.Round)
					maxRound = enemy.Round;
			}
			
			internalData.enemyData = new Data.Local.LocalData();

			int i = 0;
			
			foreach (Data.UnitDetail enemy in enemies)
			{
				// Instance IDs are the current Unix time in milliseconds plus "_" and an index,
				// e.g. "<ms>_0", "<ms>_1", so enemies created in the same millisecond still differ
				// within one call.
				string insID = Util.Time.GetUnixTimeMilliseconds(System.DateTime.Now).ToString() + "_" + (i++);
				enemy.InstanceID = insID;
				
				Data.Local.UnitData ud = new Data.Local.UnitData();
				ud.InstanceID = insID;
				ud.CurrentHP = enemy.UnitHP;
				// Skill points sent by the server are kept; otherwise every skill starts at zero.
				if (enemy.CurrentSp2 != null)
					ud.CurrentSp2 = enemy.CurrentSp2;
				else
					ud.CurrentSp2 = new int[enemy.SkillPoint2.Length];
				
				AddUnitWithData(AreaType.Enemy, enemy, ud);
				enemyData.PartyData.Items.Add(ud);
			}
			
			return maxRound;
		}

		/// <summary>
		/// Places the unit at its server-given PosID, unlike RestoreUnits which uses the saved
		/// order; the stamina value is passed to SetData with the data.
		/// </summary>
		protected void AddUnitWithData(AreaType area, Data.UnitDetail unit, Data.Local.UnitData localUnit)
		{
			string prefab = Chara.Util.GetPrefabPath(unit.GraphicPath);
			GameObject um = Chara.UnitCache.GetUnit(prefab);
			GameObject go = AddUnit(area, unit.PosID, um);
			
			if (go != null)
			{
				Chara.UnitController ch = go.GetComponent<Chara.UnitController>();
				ch.SetData(unit, localUnit, (int)fieldData.loginData.UserData.Stamina);
				
				if (area == AreaType.Player)
					ch.SetActionData(battleData.PlayerParty.ActionData);
				else
					ch.SetActionData(battleData.EnemyParty.ActionData);
			}
		}

		/// <summary>
		/// Returns the live list, so callers see later additions and removals.
		/// </summary>
		public IList<Chara.UnitController> GetUnits(AreaType area)
		{
			if (area == AreaType.Player)
				return playerUnitList;
			else
				return enemyUnitList;
		}
		
		/// <summary>
		/// The branches form a cycle of camera modes: Normal camera goes to Reverse, Reverse with
		/// Normal UI goes back to Normal, and every branch leaves the UI mode at Normal. The new
		/// modes are stored and then field, unit facing, UI rotation and sorting order are all
		/// reapplied.
		/// </summary>
		public void SwitchCamera()
		{
			if (battleCameraMode == CameraMode.Normal && battleUIMode == UIMode.Normal)
			{
				battleCameraMode = CameraMode.Reverse;
				battleUIMode = UIMode.Normal;
			}
			else if (battleCameraMode == CameraMode.Reverse && battleUIMode == UIMode.Reverse)
			{
				battleCameraMode = CameraMode.Reverse;
				battleUIMode = UIMode.Normal;
			}
			else if (battleCameraMode == CameraMode.Reverse && battleUIMode == UIMode.Normal)
			{
				battleCameraMode = CameraMode.Normal;
				battleUIMode = UIMode.Normal;
			}
			else
			{
				battleCameraMode = CameraMode.Reverse;
				battleUIMode = UIMode.Normal;
			}

			PlayerPrefs.SetInt("BattleCameraMode", (int)battleCameraMode);
			PlayerPrefs.SetInt("BattleUIMode", (int)battleUIMode);
			PlayerPrefs.Save();

			ResetField();
			ResetUnitForward();
			uiController.RebuildUI = true;
			uiController.ChangeOverLayRotation();
			formationController.ResetSortingOrder();
		}

		/// <summary>
		/// The two field roots sit at z = +1.8 and z = -1.8; in Normal mode the player field is at
		/// +1.8 unrotated and the enemy field at -1.8 turned 180 degrees, Reverse swaps them and
		/// turns the background too. bgController must already be set.
		/// </summary>
		protected void ResetField()
		{
			Vector3 topPos = new Vector3(0.0f, 0.0f, 1.8f);
			Quaternion topRot = Quaternion.Euler(0.0f, 0.0f, 0.0f);
			Vector3 bottomPos = new Vector3(0.0f, 0.0f, -1.8f);
			Quaternion bottomRot = Quaternion.Euler(0.0f, 180.0f, 0.0f);

			if (battleCameraMode == CameraMode.Normal)
			{
				playerFieldRoot.transform.localPosition = topPos;
				playerFieldRoot.transform.localRotation = topRot;
				enemyFieldRoot.transform.localPosition = bottomPos;
				enemyFieldRoot.transform.localRotation = bottomRot;
				bgController.transform.localRotation = topRot;
			}
			else
			{
				playerFieldRoot.transform.localPosition = bottomPos;
				playerFieldRoot.transform.localRotation = bottomRot;
				enemyFieldRoot.transform.localPosition = topPos;
				enemyFieldRoot.transform.localRotation = topRot;
				bgController.transform.localRotation = bottomRot;
			}
		}

		/// <summary>
		/// Uses the same facing rule as AddUnit so units added later match units already on the
		/// field.
		/// </summary>
		protected void ResetUnitForward()
		{
			foreach(Chara.UnitController ch in playerUnitList)
				ch.SetForward(new Vector3(0.0f, 0.0f, -1 * (int)battleCameraMode));
			
			foreach(Chara.UnitController ch in enemyUnitList)
				ch.SetForward(new Vector3(0.0f, 0.0f, 1 * (int)battleCameraMode));
		}

		/// <summary>
		/// While paused or while a demo is playing nothing below runs, including the deferred
		/// destruction in CheckRemoveList.
		/// </summary>
		private void Update()
		{
			if (isPaused)
				return;

			if(currentDemoState == DemoState.Playing)
				return;
			
			if (this.bgController == null)
			{
				GameObject goBgController = GameObject.Find("BGController");
				if (goBgController != null)
					this.bgController = goBgController.GetComponent<Battle.BGController>();
			}
			
			if (resetField && this.bgController != null)
			{
				ResetField();
				resetField = false;
			}

			switch (currentPhase)
			{
				// Waits for the loading screen to finish, then starts the intro, lays out both
				// formations and applies passive statuses. The drop counter is refreshed every
				// frame while loading.
				case Phase.Loading:
					if (LoadingController.IsDone)
					{
						currentPhase = Phase.Intro;
						TitleEffectManager.AddEffect("Battle_StageStart");
						introDuratoin = IntroDurationTime;
						formationController.UpdateFormation(AreaType.Player, 0, 0.2f);
						formationController.UpdateFormation(AreaType.Enemy, 0, 0.2f);
						UpdatePassiveStatus();
					}
					
					uiController.SetCountDrops(battleData);
					break;
				// After the intro countdown a one-round battle also takes the win screenshot 0.6 s
				// later.
				case Phase.Intro:
					if (introDuratoin > 0)
						introDuratoin -= Time.deltaTime;
					else
					{
						currentPhase = Phase.BeginTurn;

						if (internalData.totalRound == 1)
							StartCoroutine(CaptureScreenShot(0.6f));
					}

					break;
				// Refreshes statuses, then checks for an outcome first; a battle already decided
				// stays in the phase CheckGameOver set. An empty enemy list after round 1 is
				// logged with the party sizes and area.
				case Phase.BeginTurn:
					UpdateStatus();
					UpdatePassiveStatus();
					
					if (Define.EnableActionLog)
						File.Delete(Define.ActionLogPath);

					if (CheckGameOver(0))
					{
						if (internalData.currentRound != 1 && enemyUnitList.Count == 0)
							Common.Debug.LogErrorFormat("Invalid party data. PU:{0} EU:{1} Area:{2} BExp:{3}",
								playerUnitList.Count, enemyUnitList.Count, fieldData.loginData.UserData.MapAreaID, fieldData.loginData.UserField.BossExp);
					}
					else if (IsWaitingForDemo(DemoState.Wait_NextTurn))
					{
						// The demo waiting for the next turn is resumed instead of starting
						// actions; this phase is entered again once the demo suspends or ends.
						Demo.StoryPlayer.DemoResume();
						currentDemoState = DemoState.Playing;
						suspendDemo = false;
					}
					else
					{
						// Otherwise the action queue is built for this turn and the Action phase
						// starts.
						uiController.RebuildUI = true;
						CalcUnitOrder();
						BeginAction();
					}

					break;
				// Actions run until the mediator reports it is idle; EndAction then collects post
				// statuses and moves to PostStatus.
				case Phase.Action:
					actionMediator.Update();

					if (!actionMediator.IsRunning)
						EndAction();

					break;
				// UpdatePostStatus returns true while timers, effects or status groups remain.
				case Phase.PostStatus:
					if (!UpdatePostStatus())
					{
						currentPhase = Phase.NextTurn;
						RemoveDropIcons();
					}
					break;
				// The first frame arms the 1.5 s timer, shows the next-turn title and saves; later
				// frames count down. Because the timer ends below zero, the next visit to this
				// phase arms it again.
				case Phase.NextTurn:
					if (nextTurnDuration <= 0)
					{
						nextTurnDuration = NextTurnDurationTime;
						TitleEffectManager.AddEffect("Battle_NextTurn");	
						SaveInternalData(Phase.NextTurn);
					}
					else
					{
						nextTurnDuration -= Time.deltaTime;
						
						if (nextTurnDuration < 0)
							currentPhase = Phase.EndTurn;
					}

					break;
				// Without auto mode the turn-end UI waits for the player to call StayUnits or
				// RotateUnits; a demo waiting for TurnEnd is resumed before auto mode gets to
				// choose.
				case Phase.EndTurn:
					if (!isAutoMode)
						uiController.ShowTurnEndUI(true);
					else
						uiController.SetOverLayActive(false);
					
					if (IsWaitingForDemo(DemoState.Wait_TurnEnd))
					{
						Demo.StoryPlayer.DemoResume();
						currentDemoState = DemoState.Playing;
						suspendDemo = false;
					}
					else if (isAutoMode)
					{
						if (!isAutoRotate)
							StayUnits();
						else
							RotateUnits();
					}
					break;
				// Waits for the formation animation, then starts the next turn.
				case Phase.FormationChange:
					if (!formationController.IsUpdating)
					{
						formationController.ResetSortingOrder();
						currentPhase = Phase.BeginTurn;
					}

					break;
				// Two timers run together: after nextRoundDelay (1.0 s) the screen fades out and
				// drop icons fade, once, since the delay is then set to float.MaxValue; when
				// nextRoundDuration (1.5 s) runs out the next round's enemies are spawned and
				// BeginRound starts.
				case Phase.NextRound:
					if (nextRoundDelay > 0)
					{
						nextRoundDelay -= Time.deltaTime;
					}
					else
					{
						SetNextRoundAnim();
						RemoveDropIcons();
						nextRoundDelay = float.MaxValue;
					}
					
					if (nextRoundDuration > 0)
					{
						nextRoundDuration -= Time.deltaTime;
					}
					else
					{
						internalData.currentRound++;
						SetupEnemies(internalData.currentRound);
						uiController.SetupEnemyEventHandler();
						
						uiController.RebuildUI = true;
						
						// BeginRound
						currentPhase = Phase.BeginRound;
						beginRoundDuration = beginRoundDurationTime;
						SetBeginRoundAnim();
						SaveInternalData(Phase.BeginRound);
						
						Debug.Log("BeginRound");

						// A demo waiting for the next round now waits for the turn end instead,
						// which the BeginRound phase leads to.
						if (currentDemoState == DemoState.Wait_NextRound)
							currentDemoState = DemoState.Wait_TurnEnd;

						// Requested by a demo command: scans the player rows for units with one of
						// the UNIT_BLADE_* IDs and passes the row found as the formation offset
						// with zero duration; with no such unit the offset is 0.
						if (willResetFormationForNextRound)
						{
							int firstRowWithBlade = 0;
							for(int row = 0; row < FormationController.RowCount; row++)
							{
								Chara.UnitController[] units = formationController.GetUnitsAtLine(AreaType.Player, row);
								foreach(var unit in units)
								{
									if(unit.Data.UnitID == UNIT_BLADE_MAN || unit.Data.UnitID == UNIT_BLADE_WOMAN || unit.Data.UnitID == UNIT_BLADE_OTHER)
									{
										firstRowWithBlade = row;
										break;
									}
								}
							}

							formationController.UpdateFormation(AreaType.Player, firstRowWithBlade, 0.0f);
							willResetFormationForNextRound = false;
						}
					}
					// Runs every frame of this phase; it only moves the camera in the last 0.5 s
					// of nextRoundDuration.
					CalcNextRoundRootPos();
					break;
				// After the round intro the battle goes to EndTurn, the formation choice, rather
				// than straight to BeginTurn; the final round also takes the screenshot.
				case Phase.BeginRound:
					if (beginRoundDuration > 0)
					{
						beginRoundDuration -= Time.deltaTime;
					}
					else
					{
						uiController.SetRound(false);
						currentPhase = Phase.EndTurn;
						Debug.Log("EndTurn");
						
						if(internalData.totalRound == internalData.currentRound)
							StartCoroutine(CaptureScreenShot(0.35f));
					}
					CalcBeginRoundRootPos();
					break;
				// Waits for the end title, then leaves the battle with a win result.
				case Phase.Win:
					if (endDuratoin > 0)
						endDuratoin -= Time.deltaTime;
					else
					{
						currentPhase = Phase.Exiting;
						RequestResult(BattleResultRequest.ResultType.Win);
						RemoveDropIcons();
					}

					break;
				// After the end title, a Normal battle with enough crystals offers a continue;
				// otherwise the battle ends as a loss.
				case Phase.Lose:
					if (endDuratoin > 0)
						endDuratoin -= Time.deltaTime;
					else if (fieldData.loginData.UserData.CrystalTotal >= Battle.BattleController.ContinueCost
					         && fieldData.battleMode == BattleModeType.Normal)
					{
						ShowContinue();
						currentPhase = Phase.Continue;
					}
					else
					{
						currentPhase = Phase.Exiting;
						RequestResult(BattleResultRequest.ResultType.Lose);
					}

					break;
				// Idle until the continue dialog or its network callbacks set the next phase.
				case Phase.Continue:
					break;
				case Phase.Quit:
					currentPhase = Phase.Exiting;
					RequestResult(BattleResultRequest.ResultType.Quit);
					break;
				// Repeats each frame while the next scene loads, keeping titles cleared and time
				// at normal speed.
				case Phase.Exiting:
					TitleEffectManager.Reset();
					Time.timeScale = 1.0f;
					break;
				case Phase.Unknown:
				default:
					Debug.LogError("Invalid phase");
					break;
			}
			
			// Runs after the phase step so units removed this frame can be destroyed once their
			// schedulers stop.
			CheckRemoveList();
		}

		/// <summary>
		/// Draws the overlay only while some alpha remains.
		/// </summary>
		private void OnGUI()
		{
			if (fadeColor.a > 0.0f)
			{
				GUI.color = fadeColor;
				GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), fadeTexture);
			}
		}

		/// <summary>
		/// Yes buys the continue through ShopSpecialBuy behind a UI guard and waits for the result
		/// callbacks; No ends the battle as a loss.
		/// </summary>
		protected void ShowContinue()
		{
			uiController.ShowYesNoDialog("Continue?", string.Format(LocalizeManager.GetLocalizeString("SysMsg_BattleCont_Continue"), ContinueCost),
				LocalizeManager.GetLocalizeString("SysMsg_Common_No"), LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), delegate(YesNoDialogController sender)
				{
					if (sender.Result == YesNoDialogController.ResultType.Yes)
					{
						uiController.ShowUIGuard(true);
						Network.ShopSpecialBuy.Request(internalData.fieldData.loginData.UserData, "CTN001", string.Empty);
						Network.ShopSpecialBuy.Instance.AttachResultEvent(OnContinueResult);
						Network.ShopSpecialBuy.Instance.AttachErrorEvent(OnContinueError);
					}
					else
					{
						currentPhase = Phase.Exiting;
						RequestResult(BattleResultRequest.ResultType.Lose);
					}
				});
		}

		/// <summary>
		/// Every player unit is recreated at full HP and play resumes at NextTurn, which saves and
		/// then leads to the formation choice.
		/// </summary>
		protected void OnContinueResult(Network.NetworkController<Network.ShopSpecialBuy> sender)
		{
			ReviveAllUnits();

			uiController.RebuildUI = true;
			uiController.SetupPlayerEventHandler();
			currentPhase = Phase.NextTurn;
			uiController.ShowUIGuard(false);
		}
		
		/// <summary>
		/// A retriable error offers Retry and attaches the same handlers again for the new attempt;
		/// any other error ends the battle as a loss once the dialog is closed.
		/// </summary>
		protected void OnContinueError(Network.NetworkController<Network.ShopSpecialBuy> sender)
		{
			if (sender.IsRetriable)
			{
				uiController.ShowOKDialog("Server Error", sender.error, "Retry", delegate (OKDialogController dialog)
				{
					Network.ShopSpecialBuy.Retry(0.0f);
					Network.ShopSpecialBuy.Instance.AttachResultEvent(OnContinueResult);
					Network.ShopSpecialBuy.Instance.AttachErrorEvent(OnContinueError);
				});
			}
			else
			{
				uiController.ShowOKDialog("Faild.", LocalizeManager.GetLocalizeString("SysMsg_BattleCont_ContinueFailed"), "OK", delegate (OKDialogController dialog)
				{
					currentPhase = Phase.Exiting;
					RequestResult(BattleResultRequest.ResultType.Lose);
					uiController.ShowUIGuard(false);
				});
			}
		}

		/// <summary>
		/// True only while a demo is loaded, suspended, and waiting for exactly this state.
		/// </summary>
		protected bool IsWaitingForDemo(DemoState state)
		{
			if ((demoName != null && demoName != string.Empty) && suspendDemo && currentDemoState == state)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Starts each icon's FadeOut animation; the list then simply forgets them.
		/// </summary>
		protected void RemoveDropIcons()
		{
			foreach (GameObject go in activeDropIcons)
				go.GetComponent<Util.AnimationDriver>().Play("FadeOut");

			activeDropIcons.Clear();
		}

		/// <summary>
		/// In the last 0.5 s the camera root moves back: z = 0 - 2 * (0.5 - remaining), so 0.25 s
		/// left gives -0.5 and 0 s left gives -1.0.
		/// </summary>
		protected void CalcNextRoundRootPos()
		{
			if(nextRoundDuration < 0.5f)
			{
				Vector3 pos = cameraController.transform.localPosition;
				pos.z = CameraRootZ - CameraRootMoveScale * (0.5f - nextRoundDuration);
				cameraController.transform.localPosition = pos;
			}
		}
		
		/// <summary>
		/// Mirrors CalcNextRoundRootPos: the camera starts ahead by 2 * (remaining - 1.0) and rests
		/// at CameraRootZ for the last second.
		/// </summary>
		protected void CalcBeginRoundRootPos()
		{
			Vector3 pos = cameraController.transform.localPosition;
			if(beginRoundDuration > beginRoundMoveTimeOfs)
			{
				pos.z = CameraRootZ + CameraRootMoveScale * (beginRoundDuration - beginRoundMoveTimeOfs);
			}
			else
			{
				pos.z = CameraRootZ;
			}
			cameraController.transform.localPosition = pos;
		}

		/// <summary>
		/// Starts fully opaque and clears over fadeTime; any running fade is stopped first.
		/// </summary>
		protected void FadeIn()
		{
			fadeCurrentTime = 0.0f;
			fadeColor.a = 1.0f;

			if (currentCoroutine != null)
				StopCoroutine(currentCoroutine);

			currentCoroutine = this.FadeInUpdate();
			StartCoroutine(currentCoroutine);
		}

		/// <summary>
		/// Alpha falls linearly: with fadeTime 0.2, after 0.05 s alpha is 1 - 0.05 / 0.2 = 0.75; a
		/// fadeTime of 0 or less skips the loop and clears at once.
		/// </summary>
		protected IEnumerator FadeInUpdate()
		{
			while (fadeTime > 0 && fadeCurrentTime < fadeTime)
			{
				fadeCurrentTime += Time.deltaTime;
				fadeColor.a = 1.0f - (fadeCurrentTime / fadeTime);

				yield return null;
			}

			fadeColor.a = 0.0f;
		}

		/// <summary>
		/// Starts clear and turns fully opaque over fadeTime; used when a round ends.
		/// </summary>
		protected void FadeOut()
		{
			fadeCurrentTime = 0.0f;
			fadeColor.a = 0.0f;

			if (currentCoroutine != null)
				StopCoroutine(currentCoroutine);

			currentCoroutine = FadeOutUpdate();
			StartCoroutine(currentCoroutine);
		}

		/// <summary>
		/// Alpha rises linearly with elapsed time and is set to exactly 1 at the end.
		/// </summary>
		protected IEnumerator FadeOutUpdate()
		{
			while (fadeTime > 0 && fadeCurrentTime < fadeTime)
			{
				fadeCurrentTime += Time.deltaTime;
				fadeColor.a = fadeCurrentTime / fadeTime;

				yield return null;
			}

			fadeColor.a = 1.0f;
		}
		
		/// <summary>
		/// A time scale of 0 stops every deltaTime-based timer; Update also returns early while
		/// paused.
		/// </summary>
		public void PauseGame()
		{
			isPaused = true;
			Time.timeScale = 0.0f;
		}

		public void ResumeGame()
		{
			isPaused = false;
			Time.timeScale = battleSpeed;
		}

		/// <summary>
		/// EndAction stops the running actions and collects post statuses, then the phase is
		/// overridden to Quit so the next Update sends the quit result.
		/// </summary>
		public void QuitBattle()
		{
			uiController.ToggleMenu();
			EndAction();
			currentPhase = Phase.Quit;
		}

		/// <summary>
		/// User experience is BossExp times the area's rate, truncated: 200 * 1.5 gives 300.
		/// DefeatBoss is true when ExpStop is not -1. The request carries every drop collected in
		/// battleData during the fight.
		/// </summary>
		protected void WinRequestBegin()
		{
			Table.AreaData area = TableManager.GetAreaData(this.fieldData.loginData.UserData.MapAreaID);
			float expRate =  area.GetExpRate();
			int exp = (int)(this.fieldData.enemyData.BossExp  * expRate);
			Debug.Log("BattleData:Exp " + exp.ToString());

			BattleResultRequest request = new BattleResultRequest();
			request.UserID = this.fieldData.loginData.UserData.UserID;
			request.MapAreaID = this.fieldData.loginData.UserData.MapAreaID;
			request.EnemyPartyInsID = this.fieldData.enemyData.InstanceID;
			request.EnemyPatternID = this.fieldData.enemyData.PatternID;
			request.BossExp = this.fieldData.enemyData.BossExp;
			request.DefeatBoss = this.fieldData.enemyData.ExpStop != -1;
			
			request.UserExp = exp;
			request.DroppedUnits = battleData.DroppedUnits.items.ToArray();
			request.DroppedItems = battleData.DroppedItems.items.ToArray();
			request.DroppedMaterials = battleData.DroppedMaterials.items.ToArray();
			request.DroppedMoney = battleData.DroppedMoney;

			Network.BattleResult.Request(request);

			if (this.fieldData.loginData.UserField.BossExp >= 10000 
			    && this.fieldData.loginData.UserData.MapAreaID == "1-2"
			    && this.fieldData.loginData.UserFlag.GetFlagValue("FieldClearMap1") <= 1)
			{
				AnalyticsTracker.Area2Clear();
			}

			if (this.fieldData.enemyData.ExpStop != -1)
			{
				AnalyticsTracker.TrackEvent("DefeatBoss", this.fieldData.loginData.UserData.MapAreaID,
				                            this.fieldData.loginData.UserField.BossExp.ToString(),
				                            this.fieldData.loginData.UserData.UserLevel);
			}
		}

		/// <summary>
		/// Normal battles report through the normal result flow; every other mode uses the VS
		/// result.
		/// </summary>
		protected void RequestResult(BattleResultRequest.ResultType type)
		{
			if (internalData.fieldData.battleMode == BattleModeType.Normal)
				RequestResultNormal(type);
			else
				RequestResultVs(type);
		}

		/// <summary>
		/// A win loads the result scene with the login data. Lose and Quit delete the battle file
		/// and go back to the menu at the current area; a loss also sends a game-over message and
		/// an analytics event. In every case local data is then saved, and a failed save is only
		/// logged.
		/// </summary>
		protected void RequestResultNormal(BattleResultRequest.ResultType type)
		{
			if (type == BattleResultRequest.ResultType.Win)
			{
				WinRequestBegin();
				LoadingController.SetTransferData(this.fieldData.loginData);
				LoadingController.LoadLevel("BattleResult", LoadingController.LoadingOption.Default);
			}
			else
			{
				if (type == BattleResultRequest.ResultType.Lose)
				{
					GameOverMessage message = new GameOverMessage();
					message.UserID = this.fieldData.loginData.UserData.UserID;
					message.EnemyPartyInsID = this.fieldData.enemyData.InstanceID;
					StartCoroutine(SendGameOver(message));

					AnalyticsTracker.TrackEvent("Lose", this.fieldData.loginData.UserData.MapAreaID,
							                    this.fieldData.loginData.UserField.BossExp.ToString(), 
							                    this.fieldData.loginData.UserData.UserLevel);
				}

				File.Delete(Define.BattleDataPathCrypto);
				Network.LoginController.MoveArea(this.fieldData.loginData.UserData, this.fieldData.loginData.UserData.MapAreaID, Vector2.zero);
				LoadingController.LoadLevel("Menu", LoadingController.LoadingOption.Default);
			}
			
			uiController.DisableMenu();
			
			try
			{
				localData.SaveWithEncrypt(Define.LocalDataPathCrypto, fieldData.loginData.UserData.UserID.ToString());
			}
			catch (System.Exception e)
			{
				Debug.LogError("LoalData wasn't saved into strage. Exception:" + e.Message);
			}
		}

		/// <summary>
		/// The event schedule ID is sent only for PvpEve battles that have event data; otherwise it
		/// stays empty.
		/// </summary>
		protected void RequestResultVs(BattleResultRequest.ResultType type)
		{
			string eventScheduleID = string.Empty;
			if (this.fieldData.battleMode == BattleModeType.PvpEve && this.fieldData.VsEventData != null)
			{
				eventScheduleID = this.fieldData.VsEventData.EventScheduleID;
			}

			Network.VsBattleResult.Request(this.fieldData.loginData, this.fieldData.VsEnemyID, type == BattleResultRequest.ResultType.Win, eventScheduleID, fieldData.DebugFixDate);
			LoadingController.SetTransferData(this.fieldData.loginData);
			LoadingController.LoadLevel("VsResult", LoadingController.LoadingOption.Default);
		}

		/// <summary>
		/// Posts the message as JSON in the form field "Data" and yields until the request
		/// completes; the response is not read.
		/// </summary>
		public IEnumerator SendGameOver(GameOverMessage message)
		{
			string json = LitJson.JsonMapper.ToJson(message);

			WWWForm form = new WWWForm();
			form.AddField("Data", json);

			WWW www = new WWW(Common.Define.BattleGameOverURL, form);
			yield return www;
		}

		/// <summary>
		/// The background scene has the same name as the enum value and is loaded additively once;
		/// if the controller is not found right away, Update keeps searching each frame.
		/// </summary>
		public void LoadBg(BattleBGType type)
		{
			if (type != BattleBGType.None)
			{
				// 배경화면 처리
				if (bgController == null)
				{
				    Application.LoadLevelAdditive(type.ToString());
					GameObject goBgController = GameObject.Find("BGController");
					if (goBgController != null)
						this.bgController = goBgController.GetComponent<Battle.BGController>();
				}
			}
		}
		
		/// <summary>
		/// Keeps both field grids in the same visibility as the flag.
		/// </summary>
		public bool GridVisible
		{
			get {return gridVisible;}
			set
			{
				gridVisible = value;
				
				playerFieldGrid.SetActive(this.gridVisible);
				enemyFieldGrid.SetActive(this.gridVisible);
			}
		}

		/// <summary>
		/// Only acts during EndTurn: the player formation gets offset 0 and the enemy side picks
		/// its own move; calls in other phases only log.
		/// </summary>
		public void StayUnits()
		{
			if (currentPhase == Phase.EndTurn)
			{
				currentPhase = Phase.FormationChange;
				formationController.UpdateFormation(AreaType.Player, 0, 0.2f);
				SetEnemyRotation();
			}
			
			Debug.Log("Stay");
		}

		/// <summary>
		/// Same as StayUnits but with offset 1 for the player, plus a UI rebuild and the rotation
		/// sound.
		/// </summary>
		public void RotateUnits()
		{
			if (currentPhase == Phase.EndTurn)
			{
				currentPhase = Phase.FormationChange;
				formationController.UpdateFormation(AreaType.Player, 1, 0.2f);
				SetEnemyRotation();
				uiController.RebuildUI = true;
				
				Sound.SoundManager.PlaySE("SE_Battle_Rotation");
			}
			
			Debug.Log("Rotate");
		}

		public void SetEnemyRotation()
		{
			// Random.Range(0, 100) returns 0 to 99, so values below 50 give an even chance between
			// offset 1 and 0.
			bool isRotate = UnityEngine.Random.Range(0, 100) < 50;
			formationController.UpdateFormation(AreaType.Enemy, (isRotate) ? 1 : 0, 0.2f);
		}

		public void SetAutoMode(bool enable)
		{
			this.isAutoMode = enable;
			PlayerPrefs.SetInt("AutoBattleMode", (this.isAutoMode == false) ? 0 : 1);
			PlayerPrefs.Save();
		}

		public void SetAutoRotate(bool enable)
		{
			this.isAutoRotate = enable;
			PlayerPrefs.SetInt("AutoRotateMode", (this.isAutoRotate == false) ? 0 : 1);
			PlayerPrefs.Save();
		}

		public float GetBattleSpeed()
		{
			return this.battleSpeed;
		}

		/// <summary>
		/// SpeedController picks the next speed; 0.5 is raised to 1.0, then the speed and mode are
		/// stored for the next battle.
		/// </summary>
		public void SwitchBattleSpeed()
		{
			this.battleSpeed = SpeedController.Switch();
			
			if(battleSpeed == 0.5f)
				battleSpeed = 1.0f;
			
			Time.timeScale = this.battleSpeed;
			
			PlayerPrefs.SetFloat("BattleSpeed", battleSpeed);
			PlayerPrefs.SetInt("BattleSpeedMode", SpeedController.SpeedMode);
			PlayerPrefs.Save();
		}
		
		/// <summary>
		/// Passive statuses on all units are reset first, so they are rebuilt from the current
		/// rows, leaders and survivors. Dead units give none; leaders are matched by instance ID
		/// against the party's LeaderIDs. It runs at the start of play, every turn and after each
		/// death, then refreshes all status displays.
		/// </summary>
		protected void UpdatePassiveStatus()
		{
			foreach (Chara.UnitController unit in playerUnitList)
				unit.ResetPassiveStatus();

			foreach (Chara.UnitController unit in enemyUnitList)
				unit.ResetPassiveStatus();

			foreach (Chara.UnitController unit in playerUnitList)
			{
				if (unit.CurrentHP <= 0)
					continue;
				
				if (vsEventFlag)
					CalcStatusBonus(unit);
				
				CalcPassiveStatus(unit);
				
				foreach (string id in battleData.PlayerParty.LeaderIDs)
				{
					if (unit.Data.InstanceID == id)
						CalcLeaderSkillStatus(unit);
				}
			}
			
			foreach (Chara.UnitController unit in enemyUnitList)
			{
				if (unit.CurrentHP <= 0)
					continue;
				
				if (vsEventFlag)
					CalcStatusBonus(unit);
				
				CalcPassiveStatus(unit);
			}

			vsEventFlag = false;

			foreach (Chara.UnitController unit in playerUnitList)
				uiController.UpdateUnitStatus(unit);

			foreach (Chara.UnitController unit in enemyUnitList)
				uiController.UpdateUnitStatus(unit);
		}

		/// <summary>
		/// Clears per-turn temporary values before each unit updates its statuses, then refreshes
		/// its display.
		/// </summary>
		protected void UpdateStatus()
		{
			foreach (Chara.UnitController unit in playerUnitList)
			{
				unit.ResetTempStatusParam();
				unit.UpdateStatus();
				uiController.UpdateUnitStatus(unit);
			}
			
			foreach (Chara.UnitController unit in enemyUnitList)
			{
				unit.ResetTempStatusParam();
				unit.UpdateStatus();
				uiController.UpdateUnitStatus(unit);
			}
		}

		/// <summary>
		/// The unit's row is the y of its grid position; only a passive whose effect type is Status
		/// is applied, and each target gets its own StatusData marked passive so ResetPassiveStatus
		/// can remove it later.
		/// </summary>
		protected void CalcPassiveStatus(Chara.UnitController unit)
		{
			Vector2 grid = formationController.GetUnitGridPos(unit);
			ActionData passive = GetPassiveActionAtLine(unit, (int)grid.y);
			
			if (passive != null && passive.EffectType == ActionData.EffectIDType.Status)
			{
				Chara.UnitController[] targets = GetTargets(unit, passive);
				
				foreach (Chara.UnitController target in targets)
				{
					StatusData status = StatusFactory.Create(passive, unit);
					status.IsPassive = true;
					
					target.AddStatus(status);
				}
			}
		}

		/// <summary>
		/// Applies each of the leader's skills to every player unit that passes all of the skill's
		/// filters; an empty filter list means no restriction. Row names map Front to 0, Middle to
		/// 1 and Back to 2; "Single" matches single and self actions, "Range" any other area. E.g.
		/// a skill with rows ["Back"] and no other filters boosts only units in row 2.
		/// </summary>
		protected void CalcLeaderSkillStatus(Chara.UnitController unit)
		{
			foreach (string leaderSkillId in unit.Data.LeaderSkill)
			{
				// Empty IDs and "0" mean an unused leader skill slot.
				if (leaderSkillId.Length == 0 || leaderSkillId == "0" || leaderSkillId == string.Empty)
					continue;
					
				LeaderSkill ls = TableManager.GetLeaderSkill(leaderSkillId);
				
				// If there no data with leader id, ignore.
				if (null == ls)
				{
					return;
				}
				
				List<string> elements = new List<string>(ls.GetElements());
				List<string> actions = new List<string>(ls.GetActions());
				List<string> rows = new List<string>(ls.GetRows());
				List<string> tags = new List<string>(ls.GetTags());
				
				foreach (Chara.UnitController target in playerUnitList)
				{
					// Check element
					if (elements.Count > 0 && !elements.Contains(target.Data.Element.ToString()))
						continue;
					
					int row = (int)formationController.GetUnitGridPos(target).y;
					
					// Check action
					if (actions.Count > 0)
					{
						ActionData action = GetActiveActionAtLine(target, row);
						
						if (action == null)
							continue;
							
						bool actionExist = false;
							
						foreach (string act in actions)
						{
							if (act == "Single" && (action.Area == ActionData.ActionArea.Single || action.Area == ActionData.ActionArea.Self))
								actionExist = true;
								
							if (act == "Range" && (action.Area != ActionData.ActionArea.Single && action.Area != ActionData.ActionArea.Self))
								actionExist = true;
						}
						
						if (!actionExist)
							continue;
					}
					
					// Check row
					if (rows.Count > 0)
					{
						bool rowExist = false;
						
						foreach (string clm in rows)
						{
							if (clm == "Front" && row == 0)
								rowExist = true;
							
							if (clm == "Middle" && row == 1)
								rowExist = true;
							
							if (clm == "Back" && row == 2)
								rowExist = true;
						}
							
						if (!rowExist)
							continue;
					}
					
					// Check tag
					if (tags.Count > 0)
					{
						Table.UnitData unitData = TableManager.GetUnitData(target.Data.UnitID);
						string[] unitTags = unitData.GetTags();
						bool tagExist = false;
						
						foreach (string tag in tags)
						{
							if (System.Array.IndexOf(unitTags, tag) >= 0)
								tagExist = true;
						}
						
						if (!tagExist)
							continue;
					}
					
					StatusData status = StatusFactory.Create(ls, unit);
					status.IsPassive = true;
					
					target.AddStatus(status);
				}
			}
		}
		
		/// <summary>
		/// Reads the VS event's StatusBonus string: entries are split on commas and spaces, then
		/// each entry on colons and spaces. "SpCharge" followed by "x2" sets the skill charge per
		/// tick to 2 for the whole battle. Any token naming a StatusTypes value creates a status
		/// from the whole token list when the unit's tags and elements pass the Tag and Element
		/// parts, with Turn set to -1.
		/// </summary>
		protected void CalcStatusBonus(Chara.UnitController unit)
		{
			string statusBonusStr = string.Empty;
			
			if (this.vsEventData != null && this.vsEventData.StatusBonus != null)
				statusBonusStr = this.vsEventData.StatusBonus;
			
			if(statusBonusStr == null || statusBonusStr == string.Empty)
			{
				statusBonusStr = string.Empty;
				Common.Debug.LogError("Status bonus there is no.");
				return;
			}
			
			string[] parseComma = ParseStringComma(statusBonusStr);
			
			if(parseComma.Length <=0)
				return;
			
			for(int i = 0; i < parseComma.Length; i++)
			{
				string[] parseColon = ParseStringColon(parseComma[i]);
				
				string[] state	    = SortingState(parseColon,"Tag","Element");
				string[] state01	= SortingState(parseColon,"Element","Tag");
				
				for(int j = 0; j < parseColon.Length; j++)
				{
					Table.UnitData uData		= TableManager.GetUnitData(unit.Data.UnitID);
					string[] compTag	= ParseStringComma(uData.Tags);					
					string[] compStr01	= ParseStringComma(uData.Element);
					
					bool isMatched		= CheckBonusState(state,compTag,"Tag");
					bool isMatched01 	= CheckBonusState(state01,compStr01,"Element");
					
					if(parseColon[j] == "SpCharge")
					{
						if(parseColon[j + 1].IndexOf('x') == 0)
						{
							parseColon[j + 1] = parseColon[j + 1].Replace("x", "");
							skillChargeCount	=	int.Parse(parseColon[j + 1]);
							internalData.skillChargeCount = skillChargeCount;
						}
					}
					
					string[] statusTypes	= System.Enum.GetNames(typeof(StatusData.StatusTypes));
					
					if(System.Array.IndexOf(statusTypes, parseColon[j]) >= 0)
					{
						if(isMatched == true)
						{
							if(isMatched01 == true)
							{
								StatusData status	= StatusFactory.Create(parseColon);
								if(status != null)
								{
									status.Turn			= -1;
									unit.AddStatus(status);
								}
								
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Collects tokens from a getString marker up to a rejectString marker, the get marker
		/// included. For ["Tag","A","Element","Fire","Attack","10"]: get "Tag", reject "Element"
		/// gives ["Tag","A"]; get "Element", reject "Tag" gives ["Element","Fire","Attack","10"].
		/// </summary>
		protected string[] SortingState(string[] inStrArr,string getString, string rejectString)
		{
			bool isTarget				= false;
			List<string> targetList	= new List<string>();
			for(int i = 0; i < inStrArr.Length; i++)
			{
				if(inStrArr[i] == getString)
					isTarget = true;
				if(inStrArr[i] == rejectString)
					isTarget = false;
				
				if(isTarget)
					targetList.Add(inStrArr[i]);
			}
			return targetList.ToArray();
		}
		
		/// <summary>
		/// For a list from SortingState, which starts with the marker, the result is true when any
		/// listed token appears in the unit's values: ["Tag","A"] against tags ["A","B"] is true,
		/// against ["C"] is false. An empty list means no filter and returns true.
		/// </summary>
		protected bool CheckBonusState(string[] inStateArr, string[] inString, string checkState)
		{
			bool isMatched		= true;
			bool isExistState = false;
			
			foreach(string each in inStateArr)
			{
				if(each == checkState)
				{
					isExistState = false;
					break;
				}
				else
					isExistState = true;
			}
			
			if(!isExistState)
			{
				foreach(string each in inStateArr)
				{
					foreach(string str in inString)
					{
						if(str == each)
						{
							isMatched = true;
							isExistState = true;
							break;
						}
						else
							isMatched = false;
					}
					
					if(isExistState)
						break;
				}
			}
			
			return isMatched;
		}
		
		/// <summary>
		/// Splits on each comma and each space character and drops empty parts, so "a, b" gives
		/// ["a","b"].
		/// </summary>
		protected string[] ParseStringComma(string inStr)
		{
			string[] parseStr = inStr.Split(", ".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
			return parseStr;
		}
		
		/// <summary>
		/// Splits on each colon and space character, so "Attack: 10" gives ["Attack","10"].
		/// </summary>
		protected string[] ParseStringColon(string inStr)
		{
			string[] parseStr = inStr.Split(": ".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
			return parseStr;
		}

		/// <summary>
		/// Rebuilds the priority groups for this turn's end: living units give every post status
		/// except Revive, while units in the cemetery give only their Revive status.
		/// </summary>
		protected void CheckPostStatus()
		{
			postStatusDict.Clear();
			
			foreach (Chara.UnitController unit in playerUnitList)
			{
				StatusData[] statuses = unit.GetPostStatus();
				
				if (statuses == null)
					continue;
				
				foreach (StatusData status in statuses)
				{
					if (status.StatusType != StatusData.StatusTypes.Revive)
					{
						if (!postStatusDict.ContainsKey(status.Priority))
							postStatusDict[status.Priority] = new List<UnitStatusPair>();
						
						postStatusDict[status.Priority].Add(new UnitStatusPair(unit, status));
					}
				}
			}
			
			foreach (Chara.UnitController unit in enemyUnitList)
			{
				StatusData[] statuses = unit.GetPostStatus();
				
				foreach (StatusData status in statuses)
				{
					if (status.StatusType != StatusData.StatusTypes.Revive)
					{
						if (!postStatusDict.ContainsKey(status.Priority))
							postStatusDict[status.Priority] = new List<UnitStatusPair>();
						
						postStatusDict[status.Priority].Add(new UnitStatusPair(unit, status));
					}
				}
			}

			foreach (CemeteryInfo info in cemeteryList)
			{
				StatusData[] statuses = info.unit.GetPostStatus();
				
				foreach (StatusData status in statuses)
				{
					if (status.StatusType == StatusData.StatusTypes.Revive)
					{
						if (!postStatusDict.ContainsKey(status.Priority))
							postStatusDict[status.Priority] = new List<UnitStatusPair>();
						
						postStatusDict[status.Priority].Add(new UnitStatusPair(info.unit, status));
					}
				}
			}
		}

		/// <summary>
		/// Holds a new StatusData built from the unit's one, so merging values in UpdatePostStatus
		/// changes this object rather than the status the unit returned.
		/// </summary>
		protected struct UnitStatusPair
		{
			public Chara.UnitController unit;
			public StatusData status;
			
			public UnitStatusPair(Chara.UnitController u, StatusData s)
			{
				unit = u;
				status = new StatusData(s);
			}
		}

		/// <summary>
		/// Returns true while something is still pending: the pause between groups, a running
		/// post-status effect, or a remaining group. Each call takes the lowest priority group,
		/// merges entries for the same unit and status type into the first one, runs them, deletes
		/// the group and arms the pause; it returns false only when nothing is left.
		/// </summary>
		protected bool UpdatePostStatus()
		{
			if (postStatusTime > 0)
			{
				postStatusTime -= Time.deltaTime;
				return true;
			}

			if (actionMediator.IsPostStatusRunning())
				return true;
			
			if (postStatusDict.Count > 0)
			{
				// Get lowest priority number
				int lowestPriority = int.MaxValue;
				
				foreach (int priority in postStatusDict.Keys)
				{
					if (priority < lowestPriority)
						lowestPriority = priority;
				}

				// A local list of merged entries to drop, separate from the field of the same name
				// used for unit destruction.
				List<UnitStatusPair> removeList = new List<UnitStatusPair>();
				
				// Setup combined value
				for (int i = 0; i < postStatusDict[lowestPriority].Count - 1; i++)
				{
					for (int j = i + 1; j < postStatusDict[lowestPriority].Count; j++)
					{
						if (i != j)
						{
							UnitStatusPair s1 = postStatusDict[lowestPriority][i];
							UnitStatusPair s2 = postStatusDict[lowestPriority][j];

							// s1 is a copy of the struct but its status is a reference, so setting
							// Value here changes the entry kept in the group. E.g. Poison 10 and
							// Poison 5 on one unit become a single Poison 15.
							if (s1.unit == s2.unit && s1.status.StatusType == s2.status.StatusType)
							{
								s1.status.Value = AddPostStatusValue(s1.status, s2.status);
								removeList.Add(s2);
							}
							else if (s1.unit == s2.unit)
							{
								Common.Debug.LogErrorFormat("Different status in same priority aren't allowed. S1:{0} S2:{1} P:{2}",
									s1.status.StatusType.ToString(),
									s2.status.StatusType.ToString(),
									lowestPriority);
							}
						}
					}
				}

				foreach (var u in removeList)
					postStatusDict[lowestPriority].Remove(u);
				
				// Exec post effect & heal
				foreach (var s in postStatusDict[lowestPriority])
					ExecutePostStatus(s.unit, s.status);
				
				postStatusDict.Remove(lowestPriority);
				postStatusTime = PostStatusDuration;
				
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Revive keeps the smaller value (3 and 5 give 3); every other type adds them up.
		/// </summary>
		protected float AddPostStatusValue(StatusData status1, StatusData status2)
		{
			if (status1.StatusType == StatusData.StatusTypes.Revive)
			{
				return (status1.Value >= status2.Value) ? status2.Value : status1.Value;
			}
			else
			{
				return status1.Value + status2.Value;
			}
		}
		
		/// <summary>
		/// A status with an effect name is played by the mediator, which UpdatePostStatus waits
		/// for; one without is applied at once.
		/// </summary>
		protected void ExecutePostStatus(Chara.UnitController unit, StatusData status)
		{
			if (status.Effect != string.Empty)
				actionMediator.BeginPostStatus(unit, status);
			else
				OnPostStatusEffect(unit, status);
		}

		/// <summary>
		/// Recover heals by the calculated amount capped at MaxHP and shows the amount; Escape
		/// treats Value as a fraction, so 0.25 is a 25 percent chance; Revive returns the unit from
		/// the cemetery; Poison damages the unit as its own attacker with the poison label.
		/// </summary>
		public void OnPostStatusEffect(Chara.UnitController unit, StatusData status)
		{
			if (status.StatusType == StatusData.StatusTypes.Recover)
			{
				int recoverValue = StatusCalculator.CalcPostRecover(unit, status, (int)fieldData.loginData.UserData.Stamina);

				int hp = unit.CurrentHP + recoverValue;

				if (hp > unit.MaxHP)
					hp = unit.MaxHP;
				
				unit.SetHp(hp);
				
				Vector3 p = GetWorldToNGUIPoint(unit.transform.position);
				GameObject go = effectManager.AddUIEffect(TxEffectHeal, p);
				UILabel label = go.GetComponentInChildren<UILabel>();
				
				if (label != null)
					label.text = recoverValue.ToString();
			}
			else if (status.StatusType == StatusData.StatusTypes.Escape)
			{
				EscapeUnit(unit, (int)(status.Value * 100));
			}
			else if (status.StatusType == StatusData.StatusTypes.Revive)
			{
				BackFromCemetery(unit);
			}
			else if (status.StatusType == StatusData.StatusTypes.Poison)
			{
				SetDamage(unit, unit,(int)status.Value, true);				
			}
			else
			{
				Debug.LogError("Not implemented yet.");
			}
		}
		
		public void SendUnitEscape(Chara.UnitController sender, Chara.UnitController target)
		{
			EscapeUnit(target, StatusCalculator.CalcEscapeRate(sender));
		}

		/// <summary>
		/// Random.Range(0, 100) returns 0 to 99, so a percentage of 25 succeeds on 25 of the 100
		/// values, 100 or more always and 0 never. The escaped unit is made transparent, taken off
		/// the field and the outcome checked.
		/// </summary>
		protected void EscapeUnit(Chara.UnitController unit, int percentage)
		{
			if (UnityEngine.Random.Range(0, 100) < percentage)
			{
				RemoveUnit(unit);
				unit.SetColor(new Color(1.0f, 1.0f, 1.0f, 0.0f));
				uiController.RebuildUI = true;
				CheckGameOver(0);
			}
		}

		/// <summary>
		/// Enemy skills that are charged and not yet reserved are queued first. Then each of the
		/// three rows is queued in falling randomized speed, both sides mixed; in combo mode the
		/// rows are queued twice, enemies first, then players.
		/// </summary>
		protected void CalcUnitOrder()
		{
			// Enemy skill
				
			foreach (var enemy in this.enemyUnitList)
			{
				if (null == enemy
				    || enemy.Data == null)
				    continue;

                for (int i = 0; i < enemy.Data.SkillPoint2.Length; i++)
                {
                    if (enemy.LocalData.CurrentSp2.Length > i && enemy.LocalData.CurrentSp2[i] >= enemy.Data.SkillPoint2[i] + EnemySkillDelay
                        && !IsSkillReserved(enemy, i))
                    actionMediator.InsertSkillAction(enemy, i);
				}
			}
			
			int playableCount = 1;
				
			if (uiController.IsComboMode)
				playableCount = 2;
					
			for (int x = 0; x < playableCount; x++)
			{
				// Normalize order for each line
				for (int i = 0; i < 3; i++)
				{
					List<Chara.UnitController> playerUnits = new List<Chara.UnitController>();
					
					if (!uiController.IsComboMode)
					{
						playerUnits.AddRange(formationController.GetUnitsAtLine(AreaType.Player, i));
						playerUnits.AddRange(formationController.GetUnitsAtLine(AreaType.Enemy, i));
					}
					else if ((x % 2) == 0)
						playerUnits.AddRange(formationController.GetUnitsAtLine(AreaType.Enemy, i));
					else
						playerUnits.AddRange(formationController.GetUnitsAtLine(AreaType.Player, i));
					
					SortedDictionary<int, List<Chara.UnitController>> map = new SortedDictionary<int, List<Chara.UnitController>>();
					
					foreach (var unit in playerUnits)
					{
						// Speed is varied by the calculator with a 0.05 spread each turn, so equal
						// speeds do not always keep the same order.
						int speed = StatusCalculator.GetRandomValue(unit.Speed, 0.05f);

						if (!map.ContainsKey(speed))
							map[speed] = new List<Chara.UnitController>();

						map[speed].Insert(UnityEngine.Random.Range(0, map[speed].Count - 1), unit);
					}

					int count = 0;

					// Build action queue
					List<int> units = new List<int>();
					
					foreach (int key in map.Keys)
						units.Add(key);

					// SortedDictionary keys ascend, so reversing puts the fastest speed first.
					units.Reverse();
						
					foreach (int key in units)
					{
						foreach (var unit in map[key])
						{
							ActionData action = GetActiveActionAtLine(unit, i);
							
							if (action != null)
							{
								actionMediator.AddAction(unit, action);
								count++;
							}
						}
					}
					
					// Each row takes the same number of queue slots, ColCount * 2; e.g. when that
					// product is 8, a row with 3 actions gets 5 empty actions.
					if (count < FormationController.ColCount * 2)
					{
						for (int j = count; j < FormationController.ColCount * 2; j++)
							actionMediator.AddEmptyAction();
					}
				}
			}
		}

		protected ActionData GetActiveActionAtLine(Chara.UnitController unit, int line)
		{
			return GetActionAtLine(unit, line, ActionData.ActionPhaseType.Active);
		}
		
		protected ActionData GetPassiveActionAtLine(Chara.UnitController unit, int line)
		{
			return GetActionAtLine(unit, line, ActionData.ActionPhaseType.Passive);
		}

		/// <summary>
		/// Row 0 uses the front actions, 1 the middle and 2 the back; any other row gives an empty
		/// list and so a null result.
		/// </summary>
		protected ActionData GetActionAtLine(Chara.UnitController unit, int line, ActionData.ActionPhaseType phase)
		{
			string[] ids = new string[0];

			if (line == 0)
				ids = unit.Data.FrontAction;

			if (line == 1)
				ids = unit.Data.MiddleAction;

			if (line == 2)
				ids = unit.Data.BackAction;
			
			return FindActionData(ids, (AreaType)unit.areaId, phase);
		}
		
		/// <summary>
		/// Returns the first action in the party's list order whose ID is among ids and whose phase
		/// matches, so the party list order, not the order of ids, decides between matches.
		/// </summary>
		protected ActionData FindActionData(string[] ids, AreaType area, ActionData.ActionPhaseType phase)
		{
			ActionDataList list;
		
			if (area == AreaType.Player)
				list = battleData.PlayerParty.ActionData;
			else
				list = battleData.EnemyParty.ActionData;
			
			foreach (Data.ActionData data in list.Items)
			{
				foreach (string actID in ids)
				{
					if (data.ActionID == actID && data.ActionPhase == phase)
						return data;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Unlike RemoveUnit, destroys the GameObjects at once without waiting for their
		/// schedulers.
		/// </summary>
		public void RemoveAllUnits(AreaType area)
		{
			formationController.ClearAllUnits(area);
			
			if (area == AreaType.Player)
			{
				foreach (Chara.UnitController unit in playerUnitList)
					GameObject.Destroy(unit.gameObject);

				playerUnitList.Clear();
			}
			else
			{
				foreach (Chara.UnitController unit in enemyUnitList)
					GameObject.Destroy(unit.gameObject);

				enemyUnitList.Clear();
			}
		}

		/// <summary>
		/// Takes the unit off the board, out of its list and out of the action queue at once, but
		/// leaves its GameObject alive until CheckRemoveList sees its scheduler stop. areaId 1
		/// means the player list; any other value the enemy list.
		/// </summary>
		public void RemoveUnit(Chara.UnitController unit)
		{
			formationController.RemoveUnit(unit);

			if (unit.areaId == 1)
				playerUnitList.Remove(unit);
			else
				enemyUnitList.Remove(unit);

			actionMediator.RemoveUnitAction(unit);
			AddToRemoveList(unit);
			
			unit.WillDestroy = true;
		}
		
		protected void AddToRemoveList(Chara.UnitController unit)
		{
			if (!removeList.Contains(unit))
				removeList.Add(unit);
		}
		
		/// <summary>
		/// Finished units are destroyed and set to null first, then removed together, so indexes do
		/// not shift during the loop. When the list empties the outcome is checked again, except
		/// during NextRound where the enemy list stays empty until the next round's enemies are set
		/// up.
		/// </summary>
		protected void CheckRemoveList()
		{
			if (removeList.Count > 0)
			{
				for (int i = 0; i < removeList.Count; i++)
				{
					if (!removeList[i].IsSchedulerRunning())
					{
						GameObject.Destroy(removeList[i].gameObject);
						removeList[i] = null;
					}
				}
				
				removeList.RemoveAll(unit => unit == null);
				
				if (removeList.Count == 0 && currentPhase != Phase.NextRound)
					CheckGameOver(0);
			}
		}
		
		/// <summary>
		/// The FormationController places the unit; instantiate false reuses the given object, as
		/// BackFromCemetery does. The mediator handler is attached only when the unit has none, so
		/// a unit added again is not subscribed twice. A null result means the formation did not
		/// accept the unit and no list is changed.
		/// </summary>
		public GameObject AddUnit(AreaType area, int pos, GameObject unit, bool instantiate = true)
		{
			GameObject field = null;
			Vector3 forward;
			
			if (area == AreaType.Player)
			{
				field = playerFieldRoot;
				forward = new Vector3(0.0f, 0.0f, -1 * (int)battleCameraMode);
			}
			else
			{
				field = enemyFieldRoot;
				forward = new Vector3(0.0f, 0.0f, 1 * (int)battleCameraMode);
			}
			
			GameObject go = formationController.AddUnit(field, area, pos, unit, instantiate);

			if (go != null)
			{
				Chara.UnitController unitCtrl = go.GetComponent<Chara.UnitController>();
				unitCtrl.SetForward(forward);
				unitCtrl.SetAnimationLoop(true);
				unitCtrl.SetAnimation("Idle");

                if (unitCtrl.IsUnitSchedulerMsgEventNull())
					unitCtrl.UnitSchedulerMsgEvent += actionMediator.OnUnitSchedulerMsg;

				if (area == AreaType.Player)
					playerUnitList.Add(unitCtrl);
				else
					enemyUnitList.Add(unitCtrl);
			}

			return go;
		}
		
		public void BeginAction()
		{
			currentPhase = Phase.Action;
			actionMediator.BeginActions();
		}
		
		/// <summary>
		/// Post statuses are collected before the mediator ends its actions.
		/// </summary>
		public void EndAction()
		{
			currentPhase = Phase.PostStatus;
			CheckPostStatus();
			actionMediator.EndActions();
			uiController.ResetSkill();
		}

		public Chara.UnitController[] GetTargets(Chara.UnitController unit, ActionData action)
		{
			return formationController.GetTargets(unit, action);
		}
		
		/// <summary>
		/// Plays a cutin only for units whose table entry has a cutin path, and only when the cutin
		/// camera exists.
		/// </summary>
		public void ShowCutin(Chara.UnitController unit)
		{			
			if (unit == null || unit.Data == null)
				return;
			
			Table.UnitData unitData	= Table.TableManager.GetUnitData(unit.Data.UnitID);
			if(unitData == null)
				return;
			
			if(unitData.CutinPath == null || unitData.CutinPath == string.Empty)
				return;
				
			if(cutinCamera == null)
				return;
            
			cutinCamera.Init(unitData.CutinPath);
		}
		
		public void CutinEnd()
		{
			if(cutinCamera != null)
				if(cutinCamera.CutinObj != null)
			    	this.cutinCamera.CutinDestroy();
		}

		/// <summary>
		/// Returns the reservation state after the toggle: true when the skill was just queued,
		/// false when it was removed or the slot has no skill action.
		/// </summary>
		public bool ToggleSkill(Chara.UnitController unit, int index)
		{
			if (unit.GetSkillAction(index) == null)
				return false;
			
			if (this.actionMediator.IsSkillActionReserved(unit, unit.GetSkillAction(index)))
			{
				this.actionMediator.RemoveSkillAction(unit, unit.GetSkillAction(index));
				return false;
			}
			else
			{
				this.actionMediator.InsertSkillAction(unit, index);
				return true;
			}
		}

		public bool IsSkillReserved(Chara.UnitController unit, int index)
		{
			return this.actionMediator.IsSkillActionReserved(unit, unit.GetSkillAction(index));
		}

		/// <summary>
		/// Only Damage and DamageFix actions can be taken by a protector.
		/// </summary>
		public bool IsProtectableAction(Chara.UnitController unit, ActionData action)
		{
			if (action.EffectType == ActionData.EffectIDType.Damage || action.EffectType == ActionData.EffectIDType.DamageFix)
				return true;
			else
				return false;
		}
		
		protected ActionData GetActionData(Chara.UnitController unit, ActionData.ActionPhaseType phase)
		{
			Vector2 grid = formationController.GetUnitGridPos(unit);
			return unit.GetActionData((int)grid.y, phase);
		}

		public Chara.UnitController[] GetProtectors(int areaId, Chara.UnitController[] targets)
		{
			return this.formationController.GetProtectors(areaId, targets);
		}
		
		// combo functions
		public void ChargeSkillPoint()
		{
			string method = "ChargeSkillPoint ";
			Debug.Log(method +(++num));
			
			foreach (var ally in this.playerUnitList)
			{
				ally.AddSkillPoint(this.internalData.skillChargeCount);
			}
				
			foreach (var enemy in this.enemyUnitList)
			{
				enemy.AddSkillPoint(this.internalData.skillChargeCount);
				
				// Enemy skill
				if (enemy.Data != null)
				{
				    for (int i = 0; i < enemy.Data.SkillPoint2.Length; i++)
				    {
					    if (IsEnemySkillReady(enemy, i))
							this.actionMediator.InsertSkillAction(enemy, i);
				    }
				}
			}
		}
		
		/// <summary>
		/// Needs both arrays long enough for the index, points at least the cost plus
		/// EnemySkillDelay, a cost above zero, a living unit and no existing reservation: a cost of
		/// 100 becomes ready at 124.
		/// </summary>
		protected bool IsEnemySkillReady(Chara.UnitController unit, int index)
		{
			if (unit.LocalData.CurrentSp2.Length > index
				    && unit.Data.SkillPoint2.Length > index
				    && unit.LocalData.CurrentSp2[index] >= unit.Data.SkillPoint2[index] + EnemySkillDelay
				    && unit.Data.SkillPoint2[index] > 0 && unit.CurrentHP > 0 && !IsSkillReserved(unit, index))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Moves the screen point so the screen centre is the origin, then scales by the NGUI root
		/// width over the screen width: on a 1280x720 screen with a root width of 640, the screen
		/// point (960, 360) becomes (320, 0) * 0.5 = (160, 0).
		/// </summary>
		protected Vector3 GetWorldToNGUIPoint(Vector3 pos)
		{
			Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
			Vector2 rootSize = new Vector2(nguiRoot.manualWidth, nguiRoot.manualHeight);
			Vector3 newPos = new Vector3(screenPos.x - Screen.width / 2, screenPos.y - Screen.height / 2, 0);
			float scale = rootSize.x / Screen.width;
			newPos *= scale;
			
			return newPos;
		}
		
		/// <summary>
		/// A demo waiting for damage is resumed first. A target already in its Dead scheduler is
		/// only logged and still takes damage. Damage is the calculated value times the combo scale
		/// times protectRate, truncated: 200 * 1.2 * 0.5 gives 120.
		/// </summary>
		public void SendDamage(Chara.UnitController unit, Chara.UnitController target, int frameCount, float protectRate)
		{            
			if (IsWaitingForDemo(DemoState.Wait_Damage))
			{
				Demo.StoryPlayer.DemoResume();
				currentDemoState = DemoState.Playing;
				suspendDemo = false;
			}
			
			Debug.Log(target.GetActiveSchedulerType().ToString());

			if (target.GetActiveSchedulerType() == Chara.Scheduler.SchedulerType.Dead)
			{
				Common.Debug.LogError(string.Format("Target unit [{0}] is going to die. This unit [{1}] did attack not collect unit...", 
					target.ToString(), unit.ToString()));
			}
			
			int damageValue = StatusCalculator.CalcDamage(unit, target);
			float comboScale = GetComboScale();
			damageValue = (int)(damageValue * comboScale * protectRate);
			
			// 최대 체력의 0.1%보다 낮은건 0으로
			if(damageValue <= target.MaxHP * 0.001f)
				damageValue = 0;

			SetDamage(unit, target, damageValue, false);
		}
		
		/// <summary>
		/// HP is lowered by the full damage and the label shows that damage. On death, an
		/// invincible side is kept at 1 HP and nothing else happens; otherwise the Dead scheduler
		/// starts, and a unit with Revive goes to the cemetery while others, with drops rolled for
		/// enemies, are removed.
		/// </summary>
		protected void SetDamage(Chara.UnitController unit, Chara.UnitController target, int damage, bool poisonFlg = false)
		{
			int hp = target.CurrentHP - damage;

			target.SetHp(hp);
			
			Vector3 p = GetWorldToNGUIPoint(target.transform.position);
			GameObject go = null;

            if (!poisonFlg)
            {
                if (StatusCalculator.IsStrongElement(unit, target))
                {
                    go = effectManager.AddDamageUIEffect(TxEffectDamageStrong, p, target.GetInstanceID());
                }
                else if (StatusCalculator.IsWeakElement(unit, target))
                {
                    go = effectManager.AddDamageUIEffect(TxEffectDamageWeak, p, target.GetInstanceID());
                }
                else
                {
                    go = effectManager.AddDamageUIEffect(TxEffectDamage, p, target.GetInstanceID());
                }
            }
            else
            {
                go = effectManager.AddDamageUIEffect(TxEffectDamagePoison, p, target.GetInstanceID());
            }

			UILabel label = go.GetComponentInChildren<UILabel>();
			
			if (label != null)
				label.text = damage.ToString();
			
			// Remove if dead
			if (target.CurrentHP <= 0)
			{
				if ((target.areaId == 1 && IsPlayerInvincible) || (target.areaId == -1 && IsEnemyInvincible))
				{
					target.CurrentHP = 1;
					return;
				}

				if (target.HasScheduler(Chara.Scheduler.SchedulerType.Dead))
				{
					target.BeginScheduler(Chara.Scheduler.SchedulerType.Dead, true);
				}
				else
				{
					Common.Debug.LogError(string.Format("{0} desn't have Dead scheduler!", target.ToString()));
					RemoveUnit(target);
				}

				if (StatusCalculator.HasRevice(target))
				{
					PutToCemetery(target);
				}
				else
				{
					if (target.areaId == -1)
					    CalcDrops(unit, target);
				
					RemoveUnit(target);
				}
				
				// Passive statuses are rebuilt because a death can change rows and leader bonuses.
				UpdatePassiveStatus();
				uiController.RebuildUI = true;
				
				// The acting unit's side is the lean, so when both sides are emptied the
				// attacker's side wins; during a skill camera the check waits for
				// EndSkillCameraAnim.
				if (!isSkillCameraRunning)
					CheckGameOver(unit.areaId);
			}
		}

		/// <summary>
		/// Stores the grid position and takes the unit off the board, its list and the action queue
		/// without adding it to the destruction list, so the GameObject is kept. Of its Revive
		/// statuses, the one with the smallest Value is kept as its only status, which
		/// CheckPostStatus later finds.
		/// </summary>
		protected void PutToCemetery(Chara.UnitController unit)
		{
			CemeteryInfo info = new CemeteryInfo();
			info.unit = unit;
			info.pos = formationController.GetUnitGridPos(unit);
			cemeteryList.Add(info);
			
			formationController.RemoveUnit(unit);

			if (unit.areaId == 1)
				playerUnitList.Remove(unit);
			else
				enemyUnitList.Remove(unit);
			
			actionMediator.RemoveUnitAction(unit);
			unit.WillDestroy = true;

			StatusData highestStatus = null;
			StatusData[] statuses = unit.GetPostStatus();

			foreach (StatusData status in statuses)
			{
				if (status.StatusType == StatusData.StatusTypes.Revive)
				{
					if (highestStatus == null || highestStatus.Value > status.Value)
						highestStatus = status;
				}
			}

			unit.ClearStatus();
			unit.AddStatus(highestStatus);
		}

		/// <summary>
		/// Rebuilds the slot index as row * 4 + column, so column 2 of row 1 gives slot 6, re-adds
		/// the existing GameObject with statuses cleared and HP set to 1.
		/// </summary>
		protected void BackFromCemetery(Chara.UnitController unit)
		{
			CemeteryInfo targetInfo = null;
			
			foreach (CemeteryInfo info in cemeteryList)
			{
				if (info.unit == unit)
				{
					targetInfo = info;
					cemeteryList.Remove(info);
					break;
				}
			}

			if (targetInfo != null)
			{
				unit.WillDestroy = false;
				AddUnit((AreaType)unit.areaId, (int)(targetInfo.pos.y * 4 + targetInfo.pos.x),
				        unit.gameObject, false);
				unit.ClearStatus();
				unit.LocalData.CurrentHP = 1;
			}

			uiController.RebuildUI = true;
		}

		protected class CemeteryInfo
		{
			public Chara.UnitController unit;
			public Vector2 pos; // x: col, y:row
		}

		/// <summary>
		/// Builds one lottery with a "Unit" entry weighted by the target's DropRate and one entry
		/// per drop group, all weights scaled by the attacker's drop rate. "(Gold:100:20),(G01:30)"
		/// adds "Gold:100" with weight 20 and group "G01" with weight 30. A null draw drops
		/// nothing.
		/// </summary>
		protected void CalcDrops(Chara.UnitController unit, Chara.UnitController target)
		{
			if (target.Data.DropItemGroupID == null || target.Data.DropItemGroupID == string.Empty)
				return;

			float rate = StatusCalculator.CalcDropUpRate(unit);
			
			Lottery<string> lottery = new Lottery<string>(100);
			
			lottery.AddItem("Unit", (int)(target.Data.DropRate * rate));
			
			string[] groupIDs = target.Data.DropItemGroupID.Split("(),".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

			foreach(string groupID in groupIDs)
			{
				string[] idRate = groupID.Split(" :".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

				// Three or more parts with a Gold, Item or Material type name make a direct item
				// entry; otherwise the first part is a drop group ID and the second its weight.
				if (idRate.Length >= 3)
				{
					if (idRate[0] == "Gold" || idRate[0] == "Item" || idRate[0] == "Material")
					{
						int rateValue = int.Parse(idRate[2]);			
						lottery.AddItem(idRate[0] + ":" + idRate[1], (int)(rateValue * rate));
						continue;
					}
				}

				if (idRate.Length >= 2)
				{
					int rateValue = int.Parse(idRate[1]);
					lottery.AddItem(idRate[0], (int)(rateValue * rate));
				}
			}
			
			string d = lottery.Draw();
			DropIconType icon = DropIconType.Unknown;
			
			if (d != null)
			{
				if (d == "Unit")
				{
					// The dropped unit's level is capped at LevelMax, halved and kept at least 1:
					// level 30 with a cap of 40 gives 15, level 1 gives 1.
					int unitLv = target.Data.UnitLv;
					
					if (unitLv > target.Data.LevelMax)
						unitLv = target.Data.LevelMax;

					unitLv = Mathf.Max(1, unitLv / 2);
					battleData.DroppedUnits.items.Add(new DropItemSet(target.Data.UnitID, unitLv, target.Data.GraphicPath));
					icon = DropIconType.Crystal_R1;
				}
				else
				{
					DropItemInfo info = null;
						
					if (d.StartsWith("Gold:") || d.StartsWith("Item:") || d.StartsWith("Material:"))
					{
						string[] parsed = d.Split(":".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
						info = new DropItemInfo(parsed[0], parsed[1], 1);
					}
					else
					{
						// A group name draws again from the table's entries for that group; an
						// unknown group is logged and ends the drop roll.
						Lottery<DropItemInfo> l = new Lottery<DropItemInfo>(0);
						DropItemGroups[] itemGroups = TableManager.GetDropItemGroups(d);
						
						if (itemGroups == null)
						{
							Common.Debug.LogErrorFormat("[{0}] did not find in DropItemInfo", d);
							return;
						}

						foreach (var itemGroup in itemGroups)
						{
							int dropItemRate = itemGroup.GetDropRate();
							l.AddItem(new DropItemInfo(itemGroup.GetDropType(), itemGroup.GetItemID(), itemGroup.GetItemNum()), (int)(dropItemRate * rate));
						}

						info = l.Draw();
					}
					
					if (info.typeName == "Gold")
					{
						battleData.DroppedMoney += info.itemNum;
						icon = DropIconType.Coin;
					}
					else if (info.typeName == "Item")
					{
						// Do nothing yet
					}
					else if (info.typeName == "Material")
					{
						battleData.DroppedMaterials.items.Add(new DropItemSet(info.itemID, info.itemNum));
						icon = DropIconType.TreasureBox_R1;
					}
				}

				Debug.Log(d + " dropped!");

				// The icon spawns at the target's position under the same parent, on an Effect
				// sorting layer numbered by the target's split layer, and stays listed until
				// RemoveDropIcons.
				if (icon != DropIconType.Unknown)
				{
					string path = string.Empty;

					if (icon == DropIconType.Coin)
						path = "Battle/DropItems/GameCoin.prefab";
					else if (icon == DropIconType.Crystal_R1)
						path = "Battle/DropItems/GameCrystal_R1.prefab";
					else if (icon == DropIconType.TreasureBox_R1)
						path = "Battle/DropItems/TreasureBox_R1.prefab";
					else
						Common.Debug.LogError("DropIcon is not supported. :" + icon.ToString());

					GameObject prefab = AssetLoader.Load<GameObject>(path);

					if (prefab != null)
					{
						GameObject obj = (GameObject)MonoBehaviour.Instantiate(prefab);
						obj.transform.parent = target.transform.parent;
						obj.transform.position = target.transform.position;
						
						SpriteRenderer r = obj.GetComponentInChildren<SpriteRenderer>();
						r.sortingLayerName = "Effect"+this.FormationController.GetSplitSortingLayerID(target).ToString();
						
						activeDropIcons.Add(obj);
					}
				}
			}
            
			uiController.SetCountDrops(battleData);
		}

		/// <summary>
		/// Heal is scaled by the combo and HP is capped at MaxHP, but the label shows the scaled
		/// heal, not the HP actually gained: 900 of 1000 HP healed by 300 ends at 1000 and shows
		/// 300.
		/// </summary>
		public void SendHeal(Chara.UnitController unit, Chara.UnitController target, int frameCount)
		{
			int healValue = StatusCalculator.CalcHeal(unit, target, (int)fieldData.loginData.UserData.Stamina);
			float comboScale = GetComboScale();
			healValue = (int)(healValue * comboScale);
			
			int hp = target.CurrentHP + healValue;
			
			if (hp > target.MaxHP)
				hp = target.MaxHP;
			
			target.SetHp(hp);
			
			Vector3 p = GetWorldToNGUIPoint(target.transform.position);
			GameObject go = effectManager.AddUIEffect(TxEffectHeal, p);
			UILabel label = go.GetComponentInChildren<UILabel>();
			
			if (label != null)
				label.text = healValue.ToString();
		}

		/// <summary>
		/// The status comes from the acting unit's current action; when the factory gives null
		/// nothing is added.
		/// </summary>
		public void AddStatus(Chara.UnitController unit, Chara.UnitController target, int frameCount)
		{
			ActionData action = unit.GetCurrentAction();
			
			StatusData status = StatusFactory.Create(action, unit);
			
			if (status != null)
			{
				target.AddStatus(status);
				uiController.UpdateUnitStatus(target);
			}
		}

		/// <summary>
		/// lean is the side of the unit that acted, 1 for the player and -1 for the enemy. When
		/// both lists are empty, lean 1 gives a win and -1 a loss; lean 0 gives a win while rounds
		/// remain and a loss on the last round. Returns true whenever the battle or the round is
		/// decided, and at once if an end phase is already set.
		/// </summary>
		public bool CheckGameOver(int lean)
		{
			if (currentPhase == Phase.Win || currentPhase == Phase.Lose || 
				currentPhase == Phase.Draw || currentPhase == Phase.Quit || currentPhase == Phase.Exiting)
				return true;

			int condition = 0;

			if (playerUnitList.Count == 0 && enemyUnitList.Count == 0)
			{
				if (lean == 1)
					condition = 3;
				else if (lean == -1)
					condition = 1;
				else if (internalData.currentRound < internalData.totalRound)
					condition = 3;
				else
					condition = 1;
			}
			else if (playerUnitList.Count == 0)
			{
				condition = 1;
			}
			else if (enemyUnitList.Count == 0)
			{
				condition = 3;
			}
			
			if (condition == 1)		// Lose
			{
				actionMediator.EndActions();
				currentPhase = Phase.Lose;
				TitleEffectManager.AddEffect("Battle_Lose", 1.0f);
				endDuratoin = EndDurationTime;
				return true;
			}
			else if (condition == 2)	// Draw
			{
				Debug.LogError("Not implemtened yet...");
			}
			else if (condition == 3)		// Win
			{
				actionMediator.EndActions();
				
				// A win before the last round only moves to NextRound and arms its timers; the
				// round counter is advanced there.
				if (internalData.currentRound < internalData.totalRound)
				{
					currentPhase = Phase.NextRound;
					nextRoundDuration = NextRoundDurationTime;
					nextRoundDelay = NextRoundDelayTime;
					Debug.Log("NextRound");
				}
				else
				{
					currentPhase = Phase.Win;
					
					if (internalData.fieldData.battleMode == BattleModeType.Normal)
					{
					    TitleEffectManager.AddEffect("Battle_StageClear", 1.0f);
					}
					else
					{
                        TitleEffectManager.AddEffect("Battle_Win", 1.0f);
					}
					
					Sound.SoundManager.PlayBGM("BattleWin");
					endDuratoin = EndDurationTime;
				}
				
				return true;
			}

			return false;
		}

		protected void SetNextRoundAnim()
		{
			FadeOut();
		}

		protected void SetBeginRoundAnim()
		{
			FadeIn();
			uiController.SetRound(true, internalData.currentRound, internalData.totalRound);
		}

		/// <summary>
		/// The count restarts at 1 on the first hit or when the other side hits. Further hits by
		/// the same side add 1 when the unit or the frame differs, so one unit hitting several
		/// targets in one frame counts once, and two units in a row make 2.
		/// </summary>
		public void SetComboCount(Chara.UnitController unit, int frameCount)
		{
			if (null == unit || null == unit.LocalData)
				return;

			string unitID = unit.LocalData.InstanceID;		
			
			if (internalData.comboParam.prevUnitID == string.Empty 
				|| internalData.comboParam.prevArea != unit.areaId)
			{
				internalData.comboParam.Count = 1;
			}
			else if (internalData.comboParam.prevArea == unit.areaId)
			{	
				if(internalData.comboParam.prevUnitID != unitID 
					|| internalData.comboParam.prevFrame != frameCount)
				{
					internalData.comboParam.Count++;
				}
			}

			internalData.comboParam.prevFrame = frameCount;
			internalData.comboParam.prevArea = unit.areaId;
			internalData.comboParam.prevUnitID = unitID;
			
			float comboScale = GetComboScale();
			uiController.SetCombo(true, internalData.comboParam.Count, comboScale, unit.areaId == (int)AreaType.Player);
		}
		
		/// <summary>
		/// Each combo step adds 10 percent: a count of 1 gives 1.0 and a count of 5 gives 1.4.
		/// </summary>
		protected float GetComboScale()
		{
			float comboScale = 1.0f + 0.1f * (internalData.comboParam.Count - 1);
			
			return comboScale;
		}

		/// <summary>
		/// At battle speed 3 or more no effects are spawned. The root picks the positions: Center
		/// uses the origin, Self the sender, Target each non-null target, and the field roots the
		/// sender's or the opposing field. Only Self and Target also pass sorting layer IDs; the
		/// others use the EffectManager's default.
		/// </summary>
		public void AddEffect(Chara.UnitController sender, string effectName, Chara.Scheduler.EffectRootType root, Vector3 ofs, Quaternion rot, Vector3 scale)
		{
			if (battleSpeed >= 3.0f)
				return;
			
			Vector3[] posArr = new Vector3[0];
			int[] sortingLayerIDs = new int[0];
			
			switch (root)
			{
				case Chara.Scheduler.EffectRootType.Center:
					posArr = new Vector3[1];
					posArr[0] = Vector3.zero;
					break;
				case Chara.Scheduler.EffectRootType.Self:
					posArr = new Vector3[1];
					sortingLayerIDs = new int[1];
					posArr[0] = sender.gameObject.transform.position;
					sortingLayerIDs[0] = FormationController.GetSplitSortingLayerID(sender);
					break;
				case Chara.Scheduler.EffectRootType.Target:
					List<Vector3> posList = new List<Vector3>();
					List<int> sortingLayerIDsList = new List<int>();
					
					foreach(var target in sender.Targets)
					{
						if (target != null)
						{
							posList.Add(target.gameObject.transform.position);
							sortingLayerIDsList.Add(FormationController.GetSplitSortingLayerID(target));
						}
					}
					
					posArr = posList.ToArray();
					sortingLayerIDs = sortingLayerIDsList.ToArray();
					break;
				case Chara.Scheduler.EffectRootType.SelfField:
					posArr = new Vector3[1];
					
					if (sender.areaId == (int)AreaType.Player)
						posArr[0] = playerFieldRoot.transform.position;
					else
						posArr[0] = enemyFieldRoot.transform.position;
					
					break;
				case Chara.Scheduler.EffectRootType.TargetField:
					posArr = new Vector3[1];
					
					if (sender.areaId == (int)AreaType.Player)
						posArr[0] = enemyFieldRoot.transform.position;
					else
						posArr[0] = playerFieldRoot.transform.position;
					
					break;
			}

			int i = 0;

			foreach (Vector3 pos in posArr)
			{
				if (sortingLayerIDs.Length > i)
				{
					this.effectManager.AddEffect(effectName, pos + ofs, rot, scale, sortingLayerIDs[i]);
				}
				else
				{
					this.effectManager.AddEffect(effectName, pos + ofs, rot, scale);
				}
				
				i++;
			}
		}
		
		/// <summary>
		/// Hides every unit that is not the sender, one of its targets or a target's protector, and
		/// removes sorting order for the skill camera.
		/// </summary>
		public void BeginSkillCameraAnim(Chara.UnitController unit)
		{
			isSkillCameraRunning = true;
			HideUnrelatedUnits(unit);
			formationController.RemoveSortingOrder();
			
			if (cameraController != null)
				cameraController.BeginSkillEffect(unit, 0.1f, (int)battleCameraMode);
		}

		/// <summary>
		/// Undoes BeginSkillCameraAnim and then runs the outcome check that SetDamage skipped while
		/// the camera was running.
		/// </summary>
		public void EndSkillCameraAnim(Chara.UnitController unit)
		{
			CutinEnd();

			if (cameraController != null)
				cameraController.EndSkillEffect(0.1f);

			formationController.ResetSortingOrder();
			ShowAllUnits();
			isSkillCameraRunning = false;
			CheckGameOver(unit.areaId);
		}
		
		/// <summary>
		/// Restores camera, sorting and visibility without ending the cutin or checking the
		/// outcome; does nothing if no skill camera is running.
		/// </summary>
		public void ResetSkillCameraAnim()
		{
			if (isSkillCameraRunning)
			{
				if (cameraController != null)
					cameraController.EndSkillEffect(0.1f);
				
				formationController.ResetSortingOrder();
				ShowAllUnits();
				isSkillCameraRunning = false;
			}
		}

		public bool IsSkillCaemraRunning()
		{
			return isSkillCameraRunning;
		}
		
		/// <summary>
		/// For "Skill", the index selects the skill name from the comma-separated SkillName list
		/// and the action ID from SkillAction, whose description is shown; missing entries leave
		/// empty strings. "Escape" shows the unit's name; any other type shows nothing.
		/// </summary>
		public void ShowSkillName(Chara.UnitController unit, string type, float duration, int index)
		{
			if (unit == null || unit.Data == null || index < 0 || duration < 0.0f)
				return;
			
			string message = string.Empty;

			if (type == "Skill")
			{
				var unitData = TableManager.GetUnitData(unit.Data.UnitID);
				string skillName = string.Empty;
				string skillDesc = string.Empty;
				string actID = string.Empty;

				if (unitData != null)
				{
					string skillNames = unitData.SkillName;
					string actionIds = unitData.SkillAction;
					
					if (!string.IsNullOrEmpty(skillNames) && !string.IsNullOrEmpty(actionIds))
					{
						var actions = Util.DataParser.ToArray(actionIds);
						var names = skillNames.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
						
						if (names.Length > index)
							skillName = names[index];
						
						if (actions.Length > index)
							actID = actions[index];
					}
					
					if (actID != string.Empty)
					{
						var act = TableManager.GetActionData(actID);
						skillDesc = act.GetDesc();
					}
				}
				
				message = string.Format(LocalizeManager.GetLocalizeString("SysMsg_BattleCont_Skill"), skillName, skillDesc);
			}
			else if (type == "Escape")
			{
				var unitData = TableManager.GetUnitData(unit.Data.UnitID);
				message = string.Format(LocalizeManager.GetLocalizeString("SysMsg_BattleCont_Escape"), unitData.UnitName);
			}
			else
			{
				return;
			}
			
			GameObject go = NGUITools.AddChild(nguiRoot.gameObject, skillNamePanel);
			SkillNamePanel panel = go.GetComponent<SkillNamePanel>();
			panel.Text = message;
			panel.Duration = duration;
		}

		/// <summary>
		/// Set by the "invincible" demo command; SetDamage keeps the protected side at 1 HP.
		/// </summary>
		public bool IsPlayerInvincible { get; set; }
		public bool IsEnemyInvincible { get; set; }

		public GameObject skillNamePanel;

		protected void HideUnrelatedUnits(Chara.UnitController sender)
		{
			foreach (var u in playerUnitList)
			{
				if (u != null && u != sender && !Contains(sender.Targets, u))
					u.gameObject.SetActive(false);
			}
			
			foreach (var u in enemyUnitList)
			{
				if (u != null && u != sender && !Contains(sender.Targets, u))
					u.gameObject.SetActive(false);
			}
		}

		protected void ShowAllUnits()
		{
			foreach (var u in playerUnitList)
			{
				if (u != null)
					u.gameObject.SetActive(true);
			}
			
			foreach (var u in enemyUnitList)
			{
				if (u != null)
					u.gameObject.SetActive(true);
			}
		}
		
		/// <summary>
		/// A unit counts as related when it is a target or the protector of a target.
		/// </summary>
		protected bool Contains(Chara.UnitController[] units, Chara.UnitController target)
		{
			foreach (var u in units)
			{
				if (u == target)
					return true;

				if (u.Protector.unit == target)
					return true;
			}
			
			return false;
		}

		/// <summary>
		/// Creates every player unit again from the server data at full HP, reusing each unit's
		/// local data entry.
		/// </summary>
		public void ReviveAllUnits()
		{
			foreach (Data.UnitDetail unit in battleData.PlayerParty.UnitDetail.Items)
			{
				Data.Local.UnitData udLocal = GetLocalUnitData(unit);
				udLocal.CurrentHP = unit.UnitHP;
				AddUnitWithData(AreaType.Player, unit, udLocal);
			}
		}

		/// <summary>
		/// Unit IDs that the round-change formation reset searches for in the player rows.
		/// </summary>
		protected const string UNIT_BLADE_MAN = "00010004";
		protected const string UNIT_BLADE_WOMAN = "00010005";
		protected const string UNIT_BLADE_OTHER = "00010006";
		
		
		/// <summary>
		/// Marks the demo as seen with a strict user flag and clears demoName, so IsWaitingForDemo
		/// returns false and Update runs normally again.
		/// </summary>
		protected void OnDemoEnd()
		{
			string flagName = DemoFlagPrefix + demoName;
			fieldData.loginData.UserFlag.SetFlag(flagName, 1, UserFlag.FlagType.Strict);
			demoName = string.Empty;
			currentDemoState = DemoState.None;
		}
		
		/// <summary>
		/// Commands are split on "|" and ",", e.g. "wait|NextTurn" or "invincible|Player|true". A
		/// local suspendDemo shadows the field and is copied to it at the end; unless a wait
		/// command set it, the demo is resumed at once.
		/// </summary>
		protected void OnDemoCallFunc(string param)
		{
			Debug.Log ("Demo call:" + param);
			
			string[] decoded = param.Split("|,".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
			
			bool suspendDemo = false;
			
			// "show" needs a third token, which bool.Parse must accept.
			if (decoded.Length > 2 && decoded[0] == "show")
			{
				if (decoded[1] == "AutoButton")
					uiController.autoModeButton.gameObject.SetActive(bool.Parse(decoded[2]));
				else if (decoded[1] == "SpeedButton")
					uiController.speedButton.gameObject.SetActive(bool.Parse(decoded[2]));
				else
					Common.Debug.LogErrorFormat("Battle Demo call error: {0} not supported.", param);
			}
			else if (decoded.Length > 1 && decoded[0] == "disable")
			{
				if (decoded[1] == "MenuButton")
					uiController.DisableMenu();
			}
			else if (decoded.Length > 1 && decoded[0] == "wait")
			{
				// An unknown wait target is logged and does not suspend the demo.
				suspendDemo = true;
				
				if (decoded[1] == "NextTurn")
					currentDemoState = DemoState.Wait_NextTurn;
				else if (decoded[1] == "TurnEnd")
					currentDemoState = DemoState.Wait_TurnEnd;
				else if (decoded[1] == "NextRound")
					currentDemoState = DemoState.Wait_NextRound;
				else if (decoded[1] == "Damage")
					currentDemoState = DemoState.Wait_Damage;
				else
				{
					Common.Debug.LogErrorFormat("Battle Demo call error: {0} not supported.", param);
					suspendDemo = false;
				}
			}
			else if (decoded.Length > 2 && decoded[0] == "invincible")
			{
				bool bFlag = false;
				bool.TryParse(decoded[2], out bFlag);
				
				if (decoded[1] == "Player")
					IsPlayerInvincible = bFlag;
				else if (decoded[1] == "Enemy")
					IsEnemyInvincible = bFlag;
			}
			else if (decoded.Length > 1 && decoded[0] == "autoMode")
			{
				bool bFlag = false;
				bool.TryParse(decoded[1], out bFlag);
				this.SetAutoMode(bFlag);
			}
			else if (decoded.Length > 1 && decoded[0] == "autoRotate")
			{
				bool bFlag = false;
				bool.TryParse(decoded[1], out bFlag);
				this.SetAutoRotate(bFlag);
			}
			else if (decoded.Length > 1 && decoded[0] == "battleSpeed")
			{
				float num = 1.0f;
				float.TryParse(decoded[1], out num);
				// Only the stored speed changes; Time.timeScale keeps its value until something
				// applies battleSpeed again, such as ResumeGame.
				this.battleSpeed = num;
			}
			else if (decoded.Length > 1 && decoded[0] == "timeScale")
			{
				float num = 1.0f;
				float.TryParse(decoded[1], out num);
				Time.timeScale = num;
			}
			else if (decoded.Length > 0 && decoded[0] == "pause")
			{
				this.PauseGame();
			}
			else if (decoded.Length > 0 && decoded[0] == "skillMax")
			{
				foreach (var u in this.playerUnitList)
				{
					u.AddSkillPoint(9999);
				}
			}
			else if (decoded.Length > 0 && decoded[0] == "exit")
			{
				// Stops actions, logs in again, loads the menu with optional white fade or skipped
				// fade-out, deletes the battle file and sets the demo state to Playing so Update
				// runs no more phases.
				EndAction();
				this.currentPhase = Phase.Exiting;
				Network.LoginController.Login(this.fieldData.loginData, false, false);
				LoadingController.LoadingOption option = new LoadingController.LoadingOption();
				
				if (decoded.Length > 1 && decoded[1] == "white")
					option.FadeColorOnEnter = Color.white;
				
				if (decoded.Length > 2 && decoded[2] == "skip")
					option.SkipFadeOutOnEnter = true;
				
				LoadingController.SetTransferData("ExitBattleByDemo:" + this.demoName);
				LoadingController.LoadLevel("Menu", option);
				File.Delete(Define.BattleDataPathCrypto);
				this.currentDemoState = DemoState.Playing;
			}
			else if (decoded.Length > 0 && decoded[0] == "resetFormationForNextRound")
			{
				this.willResetFormationForNextRound = true;
			}
			
			this.suspendDemo = suspendDemo;
			
			if (! suspendDemo)
				Demo.StoryPlayer.DemoResume();
		}
	}
}
