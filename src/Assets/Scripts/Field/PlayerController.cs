/*
 * Drives the field player: it turns touch drags, taps and a debug auto-battle mode into movement
 * over the field map, picks directional walk sprites, and keeps the perspective camera trailing
 * the player. Update calls Walk, which either steers from the live drag offset or follows a path
 * stack built from a tap, then clamps height to the terrain and finishes a pending town entry.
 * LateUpdate then places the camera. Collider triggers switch locationType, which gates
 * encounters, warps and town entry, and pause fieldManager while dialogs or scene loads run.
 * menuController is set only by Init, and the town step and trigger handlers use it without a null
 * check.
 */
using UnityEngine;
using System.Collections.Generic;
using Common;
using Field;
using Debug = Common.Debug;

namespace Field {
public class PlayerController : MonoBehaviour
{
	/// <summary>
	/// DPadの半径.
	/// </summary>
	public float DPadRadius = 30.0f;

	/// <summary>
	/// 停止判定用の中立位置の半径.
	/// </summary>
	public float holdingRadius = 2.0f;

	/// <summary>
	/// 止まった後、入力を開始するまで数える待ち時間.
	/// </summary>
	public float holdingBeginSpan = 1.0f;

	/// <summary>
	/// 停止していた時間.
	/// </summary>
	protected float holdingTime;

	/// <summary>
	/// カメラのルート.
	/// </summary>
	public GameObject cameraRoot;

	/// <summary>
	/// メインのカメラ.
	/// </summary>
	public Camera mainCamera;

	/// <summary>
	/// カメラの画角.
	/// </summary>
	public float cameraFov = 45f;

	/// <summary>
	/// フィールド情報.
	/// </summary>
	public FieldManager fieldManager;

	/// <summary>
	/// 敵情報管理.
	/// </summary>
	public EnemyManager enemyManager;

	/// <summary>
	/// ユーザーデータコントローラ.
	/// </summary>
	public Menu.UserDataController userDataController;

	/// <summary>
	/// カメラの高さデフォルト値.
	/// </summary>
	public float cameraHeightMin = 10f;

	/// <summary>
	/// カメラの高さ最大値.
	/// </summary>
	public float cameraHeightMax = 15f;

	/// <summary>
	/// カメラの高さ現在値.
	/// </summary>
	protected float cameraHeight = 7f;

	/// <summary>
	/// カメラの中心位置.
	/// </summary>
	public float cameraOffset = -1f;

	/// <summary>
	/// メニュー管理.
	/// </summary>
	protected Menu.MenuController menuController;

	/// <summary>
	/// 歩行スプライト
	/// </summary>
	public SpriteRenderer walkSpriteRenderer;
	/// <summary>
	/// Column 0 of each sprite row is the standing frame; columns from WalkBeginID onward loop
	/// while walking.
	/// </summary>
	protected static int WalkStopID  = 0;	// 停止時スプライトのコマ番号
	protected static int WalkBeginID = 1;	// 歩き始めのコマ番号（この後からアニメ開始）

	/// <summary>
	/// Rows of the walk sheet in this order; direction indices 5 to 7 reuse rows 3 to 1 mirrored
	/// (see SetWalkSprites).
	/// </summary>
	protected enum WalkDirction
	{
		F, FL, L, BL, B,
	};
	protected static int WalkAnimNum	 = 6;	// 左右歩行のコマ数
	/// <summary>
	/// 1 + 6 = 7 columns per row; with 5 rows, walkSprites holds 35 entries indexed row * 7 +
	/// column.
	/// </summary>
	protected static int WalkSpriteColNum = WalkBeginID + WalkAnimNum;  // 左右アニメのコマ数 + 停止時用のコマ数
	protected static int WalkSpriteRowNum = System.Enum.GetNames(typeof(WalkDirction)).Length;	// 上下左右斜めでは相当変わるので行数も保持
	protected static int WalkSpriteNum    = WalkSpriteRowNum * WalkSpriteColNum;

	protected Sprite[] walkSprites = new Sprite[WalkSpriteNum];

	protected GameObject targetEnemy;

	/// <summary>
	/// Position at the end of the previous drag step; each new drag step is computed from it rather
	/// than from transform.
	/// </summary>
	protected Vector3 playerPrevPos;

	/// <summary>
	/// Waypoints from fieldManager.PathFinding; Peek is the next point to reach, and points are
	/// popped as they are passed.
	/// </summary>
	protected Stack<Vector3> playerPathStack_ = new Stack<Vector3>();

	/// <summary>
	/// Set after the first frame of a press, which separates the first frame of a drag from later
	/// ones; on release it marks that a press happened.
	/// </summary>
	private bool isPressed = false;

	public Vector3 touchBeginPos = Vector3.zero;

	/// <summary>
	/// Set once a drag moved the player, so releasing that press does not also start pathfinding.
	/// </summary>
	protected bool isPlayerWalked = false;

	public float walkingAnimSpan = 0.133f;
	protected float walkingAnimTime = 0;
	protected int walkingAnimNo = 0;
	protected int currentDir = 0;
	/// <summary>
	/// Seconds auto-battle mode waits before steering toward targetEnemy, counted down in Walk.
	/// </summary>
	protected float autoModeDelay;

	private readonly string tutorialStaminaText = "tutorial0004";

	protected enum LocationType
	{
		Field,
		EnteringTown,
		Town,
		Warp,
		EnteringBattle,
	};
	/// <summary>
	/// Encounters fire only in Field or Town, warps and town entry only in Field; OnTriggerExit
	/// returns Town and Warp to Field.
	/// </summary>
	protected LocationType locationType = LocationType.Field;

	/// <summary>
	/// When true, LateUpdate frames cameraFocusPoint instead of the player; SetCameraFocusPos sets
	/// it and ResetCamera clears it.
	/// </summary>
	protected bool	focusSpecificPoint = false;
	protected Vector3	cameraFocusPoint;

	public float walkingSpeed = 1;

	/// <summary>
	/// ゲームスタート時、初期化時に行う.
	/// </summary>
	void Start()
	{
		SetupWalkSprites();
		walkingAnimNo = 0;
		currentDir = 0;
		SetWalkSprites();

		targetEnemy = null;

		autoModeDelay = 1.0f;

		var size = fieldManager.FieldUnitsSize;
		transform.localScale = new Vector3(size, size, size);

		// UICamera sends presses that no widget takes to this object, which is how OnPress and
		// OnDoubleClick reach it.
		UICamera.fallThrough = gameObject;

		// The saved zoom is 0 or 1, which CameraHeightUpdate maps to cameraHeightMin or
		// cameraHeightMax.
		var zoom = UnityEngine.PlayerPrefs.GetInt("Field_CameraMode_Zoom", 0);
		CameraHeightUpdate(zoom);
	}

	protected void SetupWalkSprites()
	{
		var obj = AssetLoader.Load<GameObject>("Field/Common/walk_n02ss.prefab");
		var sprite = obj.GetComponent<Util.SpriteAsset>();
		var sprites = sprite.sprites;

		for (int yRow = 0; yRow < WalkSpriteRowNum; yRow++) {
			for (int xCol = 0; xCol < WalkSpriteColNum; xCol++) {
				// Builds a suffix such as "_FL3"; the first sprite whose name ends with it fills
				// that cell, and a cell stays null if none matches.
				var name = "_" + ((WalkDirction)yRow).ToString() + xCol.ToString();
				foreach (var data in sprites) {
					if (data.name.EndsWith (name)) {
						walkSprites[yRow * WalkSpriteColNum + xCol] = data;
						break;
					}
				}
			}
		}
		walkSpriteRenderer.gameObject.transform.localRotation = Quaternion.Euler (fieldManager.CameraAngle, 0, 0);
	}

	/// <summary>
	/// 画面が有効になった時に行う.
	/// </summary>
	public void OnEnable()
	{
		// Each enable resets the camera root and switches the camera to perspective with
		// cameraFov, whatever state it was left in.
		cameraRoot.transform.rotation = Quaternion.identity;
		cameraRoot.transform.position = Vector3.zero;
		mainCamera.orthographic = false;
		mainCamera.fieldOfView = cameraFov;
	}

	/// <summary>
	/// 操作対象を初期化.
	/// </summary>
	/// <param name="data">ユーザーデータ.</param>
	public void Init(Menu.MenuController menu, Data.UserData data)
	{
		menuController = menu;

		isPressed = false;

		Vector2 pos = Util.StringConv.GetVector2(data.FieldPos);
		Vector3 mapPos = fieldManager.GetMapPos (pos);

		// StoryEventで移動したときにプレイヤーをワールドマップ上に配置するため
		if (fieldManager.IsHitMapMask (mapPos)) {
			// Falls back to the start position of the first field entry of the user's map area, so
			// that table needs at least one entry.
			var fieldDatas = Table.TableManager.GetFieldData (data.MapAreaID);
			pos = fieldDatas [0].GetStartPos ();
		}

		SetPlayerPos(pos);
	}

	public void SetPlayerPos(Vector2 pos)
	{
		transform.position = fieldManager.GetMapPos(pos);
	}

	/// <summary>
	/// プレイヤー操作機能の更新処理.
	/// </summary>
	/// <remarks>
	/// スワイプされていたら、その方向に。動かなくなったら、UserDataに反映。
	/// </remarks>
	void Update()
	{
		// Targets the nearest enemy when none is set; it stays the target until a battle clears
		// it.
		if (DebugConfig.Instance.AutoBattleMode && targetEnemy == null) {
			float dist = float.MaxValue;
			foreach (var enemy in enemyManager.Enemies) {
				var d = transform.position - enemy.transform.position;
				if (dist>d.magnitude) {
					dist = d.magnitude;
					targetEnemy = enemy;
				}
			}
		}

		// While paused, the player does not walk, but the terrain clamp and the town step below
		// still run.
		if (!fieldManager.Paused) {
			Walk();
		}

		{
			// 地形を踏んでいるかどうかのレイキャストがうまく動かないのでその場凌ぎ的に
			float y=fieldManager.GetUnitDepth(transform.position.z);
			transform.position = new Vector3(transform.position.x,y,transform.position.z);
		}

		// Second half of town entry: once the fade-out from OnTriggerEnter has finished, the Town
		// panel is pushed with forced sub-panel loading and faded in, and the state moves to Town
		// so this runs once.
		if(	locationType == LocationType.EnteringTown &&
			!menuController.IsTransitioning)
		{
			menuController.SetForceLoadSubPanel (true);
			menuController.PushPanel(Menu.MenuController.UIPanelType.Town, null, false);
			menuController.FadeIn(0.0f,0.3f);
			Debug.Log("Tonw:FadeIn");
			locationType = LocationType.Town;

			menuController.SetForceLoadSubPanel (false);
		}
	}

	private bool uiFallThrough = false;

	private void OnPress (bool isDown)
	{
		// Walk steers only while this is true, so presses captured by UI widgets do not move the
		// player.
		uiFallThrough = isDown;
	}

	private void OnDoubleClick()
	{
		// At minimum height, tweens 0 to 1 (zoom to max), otherwise 1 to 0, over 0.2 s, calling
		// CameraHeightUpdate each step; the new mode is saved for Start.
		if (cameraHeight == cameraHeightMin) {
			iTween.ValueTo (gameObject, iTween.Hash ("from", 0.0f, "to", 1.0f, "time", 0.2f, "onupdate", "CameraHeightUpdate"));
			UnityEngine.PlayerPrefs.SetInt ("Field_CameraMode_Zoom", 1);
			UnityEngine.PlayerPrefs.Save ();
		}
		else {
			iTween.ValueTo (gameObject, iTween.Hash ("from", 1.0f, "to", 0.0f, "time", 0.2f, "onupdate", "CameraHeightUpdate"));
			UnityEngine.PlayerPrefs.SetInt ("Field_CameraMode_Zoom", 0);
			UnityEngine.PlayerPrefs.Save ();
		}
		// Clears press and path so the double tap does not also act as a drag or a tap-to-walk.
		isPressed = false;
		uiFallThrough = false;
		playerPathStack_.Clear();
	}

	private void CameraHeightUpdate(float value)
	{
		float range = cameraHeightMax - cameraHeightMin;
		// Linear blend: with the defaults 10 and 15, value 0.5 gives 12.5.
		cameraHeight = cameraHeightMin + (range * value);

		fieldManager.cameraZoomRate = value;
	}

	void LateUpdate()
	{
		if (mainCamera != null) {
			Vector3 targetPos;
			if(!focusSpecificPoint){
				targetPos = gameObject.transform.position;
			}else {
				targetPos = cameraFocusPoint;
			}

			// Puts the camera on a circle of radius cameraHeight tilted by CameraAngle: angle 60
			// and height 10 add 5 to y and subtract about 8.66 from z, and an X rotation of 90
			// minus 60, which is 30, points it back at the target.
			targetPos.y += (Mathf.Cos (fieldManager.CameraAngle * Mathf.Deg2Rad) * cameraHeight);
			targetPos.z -= (Mathf.Sin (fieldManager.CameraAngle * Mathf.Deg2Rad) * cameraHeight);

			mainCamera.transform.localPosition = targetPos;
			mainCamera.transform.localRotation = Quaternion.Euler(90 - fieldManager.CameraAngle, 0, 0);

			// Shifts the whole rig by -cameraOffset on z; the default -1 gives z = 1.
			cameraRoot.transform.localPosition = new Vector3 (0, 0, -cameraOffset);
		}
	}


	public void SetCameraFocusPos(Vector3 pos){
		focusSpecificPoint = true;
		Vector3 yRemovedPos = pos;
		cameraFocusPoint = yRemovedPos;

		// Moves the camera at once; LateUpdate keeps aiming at this point until ResetCamera.
		mainCamera.transform.position = yRemovedPos;
	}

	public void ResetCamera(){
		focusSpecificPoint = false;
	}

	/// <summary>
	/// 主人公の移動操作.
	/// </summary>
	/// <remarks>
	/// 入力された方向に歩行し、反映機能を実行.
	/// </remarks>
	private void Walk ()
	{
		// The stamina tutorial plays only once: the StaminaZero flag is saved after the first
		// showing.
		if (menuController != null && menuController.UserData != null && menuController.UserData.Stamina <= 0) {
			int zero = UnityEngine.PlayerPrefs.GetInt ("StaminaZero", 0);
			if(zero==0) {
				Demo.StoryPlayer.PlayWithScript (tutorialStaminaText, "Default");
				zero = 1;
				UnityEngine.PlayerPrefs.SetInt ("StaminaZero", zero);
				UnityEngine.PlayerPrefs.Save ();
			}
		}

		// Drag steering needs uiFallThrough even in auto-battle mode.
		if (Util.Input.IsPressed () || DebugConfig.Instance.AutoBattleMode) {
			if (uiFallThrough) {
				// A drag cancels any tap path in progress.
				playerPathStack_.Clear ();

				Vector3 input = Util.Input.GetInputPos ();

				// 初回入力時に起点を保存
				if (!isPressed && !DebugConfig.Instance.AutoBattleMode) {
					touchBeginPos = input;
					playerPrevPos = transform.position;
					holdingTime = 0;
				} else {
					Vector3 d = Vector3.zero;
					if (!DebugConfig.Instance.AutoBattleMode) {
						// Screen y becomes world z, then the dead zone holdingRadius is
						// subtracted, so a 20-pixel drag gives 18; inside the dead zone the offset
						// is zero.
						d = input - touchBeginPos;
						d.z = d.y;
						d.y = 0;
						if (d.magnitude > holdingRadius) {
							// Leaving the dead zone pushes the hold timer far negative, so
							// hold-to-walk below cannot fire again during this press.
							holdingTime = -10000000000f;
							var hypo = d.magnitude - holdingRadius;
							d = d.normalized * hypo;
						} else {
							d = Vector3.zero;
						}

						// A 50-pixel drag gives 48 after the dead zone, which is over DPadRadius
						// 30, so it is cut to 30 - 2 = 28.
						if (d.magnitude > DPadRadius) {
							d.Normalize ();
							d *= (DPadRadius - holdingRadius);
						}

						holdingTime += Time.deltaTime;
						// Holding inside the dead zone past holdingBeginSpan calls WalkOnField(3f)
						// every frame; full units or no stamina turn it off for the rest of the
						// press.
						if (holdingTime > holdingBeginSpan) {
							if (userDataController.AreAllUnitsFull () || userDataController.GetStamina () <= 0) {
								holdingTime = -10000000000f;
							} else {
								userDataController.WalkOnField (3f);
							}
						}
					} else {
						// After the delay, heads at length DPadRadius toward targetEnemy; with no
						// target, d stays zero.
						if (autoModeDelay > 0f) {
							autoModeDelay -= Time.deltaTime;
						} else if (targetEnemy != null) {
							d = targetEnemy.transform.position - transform.position;
							d.Normalize ();
							d *= DPadRadius;
						}
					}
					d.y = 0;
					// Also called when d is zero, which drops the sprite back to the standing
					// frame.
					UpdateWalkingSprite (d);

					// 移動開始
					if (d.magnitude > 0) {
						isPlayerWalked = true;

						float speed = fieldManager.GetWalkingSpeed (playerPrevPos);

						// Displacement grows with drag length up to the cap, scaled by the terrain
						// speed sampled at the previous position.
						Vector3 nearPos = playerPrevPos + d * Time.deltaTime * walkingSpeed * speed;
						if (!fieldManager.IsHitMapMask (nearPos)) {
							transform.localPosition = nearPos;
						} else {
							// 衝突を検知した場合、Colliderの外でレイを計測するようにして押し出しをしているが、そのままは完璧ではないので、振り出しに戻って検査して元に戻る
							Vector3 safetyPos;
							safetyPos = new Vector3 ();
							// Backs off in steps: steps 3, 2 and 1 test points 2/3, 1/2 and 0 of
							// the way from the old position. At the first free point, the blocked
							// remainder is tried along x alone, then z alone, so the player slides
							// along walls; if nothing fits, the player stays put.
							Vector3 unsafeVector = nearPos - playerPrevPos;
							for (int step = 3; step > 0; step--) {
								safetyPos = nearPos - unsafeVector / step;
								if (!fieldManager.IsHitMapMask (safetyPos)) {
									Vector3 unsafeDirection = nearPos - safetyPos;
									if (!fieldManager.IsHitMapMask (safetyPos + new Vector3(unsafeDirection.x,0,0))) {
										transform.localPosition = safetyPos + new Vector3(unsafeDirection.x,0,0);
										break;
									} else if (!fieldManager.IsHitMapMask (safetyPos + new Vector3(0,0,unsafeDirection.z))) {
										transform.localPosition = safetyPos + new Vector3(0,0,unsafeDirection.z);
										break;
									}
								}
							}
						}
					}

					// Stamina is charged by the distance actually moved after collision handling,
					// and the position is saved.
					if (DebugConfig.Instance.ConsumeStamina) {
						var move = transform.position - playerPrevPos;
						userDataController.SetFieldPos (GetPlayerPosStr());
						userDataController.WalkOnField (move.magnitude);
					}
					playerPrevPos = transform.position;
				}
				isPressed = true;
				// Returning here skips path following and release handling while a drag is active.
				return;
			}
		}
		if (playerPathStack_.Count > 0) {
			// スティック以外からの移動処理 経路探索されたものをたどるように.
			Vector3 userOrign = gameObject.transform.localPosition;
			Vector3 nextTarget = playerPathStack_.Peek();
			userOrign.y = 0;
			float speed = fieldManager.GetWalkingSpeed (userOrign);
			// The distance budget for this frame is scaled by DPadRadius, the same length
			// auto-mode steering uses.
			float movableSpanForSkip = Time.deltaTime * walkingSpeed * speed * DPadRadius;

			Vector3 direction = nextTarget - userOrign;
			// Passes every waypoint nearer than the remaining budget: a budget of 1.0 with legs of
			// 0.4 and 0.5 pops both and leaves 0.1 for the next leg.
			while (direction.magnitude < movableSpanForSkip) {
				userOrign = nextTarget;
				movableSpanForSkip -= direction.magnitude;
				playerPathStack_.Pop ();
				if (playerPathStack_.Count <= 0) {
					break;
				}
				nextTarget = playerPathStack_.Peek ();
				direction = nextTarget - userOrign;
			}
			userOrign += direction.normalized * movableSpanForSkip;

			gameObject.transform.localPosition = userOrign;

			// Weights the old facing 5 to 1: old (1,0,0) and new (0,0,1) give about (0.98,0,0.2),
			// so the sprite turns gradually at corners.
			asterWalkDirAve = asterWalkDirAve * 5f + (direction.normalized);
			asterWalkDirAve.Normalize ();
			UpdateWalkingSprite (asterWalkDirAve);

			if (DebugConfig.Instance.ConsumeStamina) {
				userDataController.SetFieldPos (GetPlayerPosStr()); 
				userDataController.WalkOnField (movableSpanForSkip);
				// Running out of stamina drops the rest of the path.
				if (userDataController.UserData.Stamina <= 0) {
					playerPathStack_.Clear ();
				}
			}
		} else {
			// 何処かをタップして、足を着いている間はAstarで済むようにここで移動経路探索開始
			if(isPressed && !isPlayerWalked && userDataController.UserData.Stamina > 0){
				var playerPos = gameObject.transform.localPosition;

				var pos = mainCamera.ScreenPointToRay (touchBeginPos);
				float length;
				Vector3 goalPos;

				// Intersects the camera ray with the plane y = 0: origin y 10 and direction y -0.5
				// give length -20, so the goal lies 20 units along the ray.
				length = pos.origin.y/pos.direction.y;
				goalPos = new Vector3(pos.origin.x - pos.direction.x * length,0, pos.origin.z - pos.direction.z * length);
				Debug.Log("S:"+playerPos.ToString()+" G:"+goalPos.ToString());

				playerPathStack_ = fieldManager.PathFinding(playerPos,goalPos);
				asterWalkDirAve = Vector3.zero;
			}
				
			// Also runs every idle frame, which keeps the standing frame and clears press state.
			isPressed = false;

			Stop ();
			isPlayerWalked = false;
		}
	}

	private Vector3 asterWalkDirAve;

	/// <summary>
	/// 歩行を表現するスプライトを更新する.
	/// </summary>
	/// <remarks>
	/// 入力された方向により、どちらかに歩きスプライトを表示し、ループ。反映機能を実行.
	/// </remarks>
	protected void UpdateWalkingSprite (Vector3 dir)
	{
		if (dir.magnitude > 0) {
			Vector3 moveDir = dir;
			moveDir.Normalize ();

			// Maps the direction to one of eight 45-degree sectors offset by 247.5 degrees: +x
			// gives 292.5, sector 6; +z gives 202.5, sector 4; -z gives 22.5, sector 0.
			float val = -Mathf.Atan2(moveDir.z,moveDir.x) + Mathf.PI;
			val -= 247.5f * Mathf.Deg2Rad;

			if(val<0){
				val+=6.283185f;
			}

			currentDir = (int)(val/6.283185f*8);
			walkingAnimTime += Time.deltaTime;
			// Advances one frame per walkingAnimSpan and wraps from the last column back to
			// WalkBeginID, skipping standing frame 0.
			if (walkingAnimTime >= walkingAnimSpan) {
				walkingAnimTime -= walkingAnimSpan;
				walkingAnimNo ++;
				if (walkingAnimNo >= WalkSpriteColNum) {
					walkingAnimNo = WalkBeginID;	// ここでのNoはStopと一緒の動きでもOK
				}
			}
		} else {
			if (walkingAnimNo != WalkStopID) {
				Stop ();	// ここでのNoはStopと一緒の動きにしておく
			}
		}

		SetWalkSprites ();
	}

	/// <summary>
	/// 停止時処理.
	/// </summary>
	protected void Stop()
	{
		walkingAnimNo = WalkStopID;
		// Resetting the timer makes the next walk wait a full span before its first step frame.
		walkingAnimTime = 0;

		SetWalkSprites ();
	}

	/// <summary>
	/// 歩行アニメに従い、スプライトを表示する.
	/// </summary>
	protected void SetWalkSprites()
	{
		int dirNo = currentDir;
		bool flipX = false;
		// Directions 5 to 7 reuse rows 3 to 1 mirrored by a negative X scale: currentDir 6 with
		// frame 3 shows index 2 * 7 + 3 = 17, flipped.
		if (dirNo > 4) {
			dirNo = 4 - (dirNo - 4);
			flipX = true;
		}
		int idx = dirNo * WalkSpriteColNum + walkingAnimNo;
		walkSpriteRenderer.sprite = walkSprites [idx];

		walkSpriteRenderer.gameObject.transform.localScale = new Vector3 (flipX?-1:1, 1, 1);
	}

	/// <summary>
	/// 自オブジェクトがCollider触れたとき発生する判定処理.
	/// </summary>
	/// <param name="other">衝突相手.</param>
	/// <remarks>
	/// エンカウント、セーブ、宿の入口、移動先配置だったらそれぞれの処理をする。
	/// </remarks>
	void OnTriggerEnter(Collider other)
	{
		if (fieldManager.Paused) {
			// Pauseされていたら判定スルー.
			return;
		}

		TriggerData trigger = other.gameObject.GetComponent<TriggerData>();
		// Any contact ends the current tap path.
		playerPathStack_.Clear();
		Debug.Log (trigger.type + ", " + locationType + LoadingController.IsDone.ToString());

		if (trigger.type == TriggerData.TriggerType.Enemy && (locationType==LocationType.Field || locationType==LocationType.Town)) {
			if(!menuController.IsTransitioning){
				var ec = other.gameObject.GetComponentInParent<EnemyController>();

				System.Action enterBattle = ()=>{
					targetEnemy = null;
					// Leaving Field and Town blocks further encounters, and the field stays
					// paused.
					locationType = LocationType.EnteringBattle;

					AnalyticsTracker.TrackEvent ("Battle", "Encount", userDataController.UserData.MapAreaID, (int)userDataController.UserData.Stamina);
					AnalyticsTracker.StartPerfCounter ("LoadBattle");

					// If a battle request is already connecting, nothing is sent or loaded, but
					// the state stays EnteringBattle.
					if ( Network.NetworkController<Network.BattleRequest>.Status != Network.NetworkStatus.Connecting ) 
					{
						string demo = string.Empty;

						// 特定条件下で戦闘画面にイベントを差し込む。
						// ユニット、敵IDなどにより条件をかける
						Table.DemoConditions dc = menuController.CheckDemoCondition (menuController.LoginData,ec.EnemyData,"Encount");
						if(dc!=null) {
							if(dc.Option=="SendToBattle") {
								demo = dc.DemoName;
							} else {
								Debug.LogError ("Not implemented yet.");
							}
						}

						Network.BattleRequest.Request (userDataController.UserData, ec.EnemyData.InstanceID,demo);
						userDataController.SetFieldPos ( GetPlayerPosStr () );
						userDataController.Save(AutoloadSingleton<Network.BattleRequest>.Instance.OnCompleteSave);
						Debug.Log("Encounter:" + ec.EnemyData.InstanceID);
						Sound.SoundManager.PlaySE ("GS_Encounter");


						Data.BattleFieldData fieldData = new Data.BattleFieldData();
						fieldData.loginData = menuController.LoginData;
						fieldData.enemyData = ec.EnemyData;

						string[] bgTypes = fieldManager.GetBattleBGNames(transform.position);
						if( bgTypes != null && bgTypes.Length > 0) {
							// Picks a random name from the area's list; integer Random.Range
							// excludes its maximum. Without a list, one of 17 values from
							// StepLand00 is used.
							Data.BattleBGType bgType = (Data.BattleBGType)System.Enum.Parse(typeof(Data.BattleBGType), bgTypes[UnityEngine.Random.Range(0,bgTypes.Length)] );
							fieldData.bgType = bgType;
						}
						else {
							// 定義していない場所については「荒野」とする
							fieldData.bgType = Data.BattleBGType.StepLand00 + UnityEngine.Random.Range(0,17);
						}
						// ボスエリア
						if (ec.EnemyData.ExpStop>0) {
							// Exactly 10000 gives BossLit; any other positive ExpStop gives Boss.
							if(ec.EnemyData.ExpStop==10000) {
								// 前後に明かりがある敵
								fieldData.bgType = Data.BattleBGType.BossLit;
							}
							else {
								// 前後に壁だけの敵
								fieldData.bgType = Data.BattleBGType.Boss;
							}
						}
						Debug.Log("BGType:" + fieldData.bgType);

						LoadingController.SetTransferData (fieldData);
						LoadingController.LoadLevel ("Battle", LoadingController.LoadingOption.Default);

						Sound.SoundManager.StopBGM (1f);
						Sound.SoundManager.StopAllEnvironment (1f);
					}
					return;
				};

				// Pauses before any dialog, so the player cannot walk or trigger anything
				// meanwhile.
				fieldManager.Paused = true;
				Common.Debug.Log ("FM:Paused by PlayerController on torriger");
				// A positive Consume asks first and shows the name and description of the field
				// entry with the enemy's PatternID (empty if none). Yes with enough stamina enters
				// battle; No, or too little stamina, unpauses.
				if (ec.EnemyData.Consume>0) {
					var fieldDatas = Table.TableManager.GetFieldData (menuController.UserData.MapAreaID);
					Table.FieldData fd = null;
					foreach (Table.FieldData d in fieldDatas) {
						if (d.PatternID==ec.EnemyData.PatternID) {
							fd = d;
							break;
						}
					}

					string name = string.Empty;
					string desc = string.Empty;
					if(fd!=null) {
						name = fd.Name;
						desc = fd.Desc;
					}
					string msg = string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_PlayerCont_DunEnt"), name, desc, ec.EnemyData.Consume);

					menuController.ShowYesNoDialog("Information", msg, "YES", "NO", (YesNoDialogController obj) => {
						if(obj.Result == YesNoDialogController.ResultType.Yes) {
							if(menuController.UserData.Stamina<ec.EnemyData.Consume) {
								menuController.ShowOKDialog ("Infomation", Common.LocalizeManager.GetLocalizeString("SysMsg_PlayerCont_LessStamina"), "OK", null);
								fieldManager.Paused = false;
							}
							else {
								enterBattle.Invoke ();
							}
						} else {
							fieldManager.Paused = false;
						}
					});
				}
				else {
					enterBattle.Invoke ();
				}
				return;
			}
		}
		if (trigger.type == TriggerData.TriggerType.Warp) {
			if( locationType == LocationType.Field ) {
				if (!LoadingController.IsDone)
				{
					// Loading中だったら触れず
					return;
				}
				// args[0] is the destination area; when args[1] and args[2] exist they are parsed
				// as the start position, otherwise ChangeArea uses 0, 0.
				if (locationType == LocationType.Field && trigger.args != null && trigger.args.Length >=1) {
					// Warp holds until OnTriggerExit, so a declined dialog does not reopen while
					// still inside the trigger.
					locationType = LocationType.Warp;
					menuController.ShowYesNoDialog("Information", Common.LocalizeManager.GetLocalizeString("SysMsg_PlayerCont_MoveConf"), "YES", "NO", (YesNoDialogController obj) => {
						// Loading is checked again when the player answers; a No or a load in
						// progress unpauses.
						if(obj.Result == YesNoDialogController.ResultType.Yes && LoadingController.IsDone) {
							string mapAreaID = trigger.args[0];
							if (trigger.args.Length >= 3) {
								ChangeArea(mapAreaID, float.Parse(trigger.args[1]), float.Parse(trigger.args[2]));
							} else {
								ChangeArea(mapAreaID);
							}
						} else {
							fieldManager.Paused = false;
						}
					});
					fieldManager.Paused = true;
					Common.Debug.Log ("FM:Paused by PlayerController on warp");
				}
			}
		} else if (trigger.type == TriggerData.TriggerType.Town && locationType == LocationType.Field) {
			// 移動中（デバッグ中）止まらず進む
			if (!DebugConfig.Instance.AutoBattleMode) {
				// Loading中だったら町は無効に
				if (!LoadingController.IsDone) {
					// During a load the town is marked Town so no entry starts; leaving the
					// trigger resets it to Field.
					locationType = LocationType.Town;
				}
				if( locationType == LocationType.Field ) {

					menuController.FadeOut(0f,0.3f);
					Debug.Log("Tonw:FadeOut");
					locationType = LocationType.EnteringTown;

					fieldManager.Paused = true;
					Common.Debug.Log ("FM:Paused by PlayerController on town");
				}
			}
		}
	}

	/// <summary>
	/// Guards the UI, resets SP and saves; on completion it moves to the new area and position and
	/// loads the Menu scene with "FieldMoved". Without login data nothing happens.
	/// </summary>
	protected void ChangeArea(string mapAreaID, float x = 0, float y = 0) {
		var loginData = menuController.LoginData;
		if (loginData != null) {
			menuController.ShowUIGuard (true);
			userDataController.ResetSP ();
			userDataController.Save (() => {
				menuController.ShowUIGuard (false);
				Network.LoginController.MoveArea(loginData.UserData, mapAreaID, new Vector2(x, y));
				LoadingController.SetTransferData ("FieldMoved");
				LoadingController.LoadLevel ("Menu", LoadingController.LoadingOption.Default);
			});
		}
	}

	protected string GetPlayerPosStr()
	{
		// Image-space position as a string, stored through SetFieldPos and parsed back by Init.
		return fieldManager.GetImagePos (gameObject.transform.position).ToString();
	}

	/// <summary>
	/// 自オブジェクトがCollider触れ終わったとき発生する判定処理.
	/// </summary>
	/// <param name="other">衝突相手.</param>
	/// <remarks>
	/// 行っているイベントを保持している状態でそれぞれのの処理をする。
	/// </remarks>
	void OnTriggerExit(Collider other)
	{
		TriggerData trigger = other.gameObject.GetComponent<TriggerData>();
		// Leaving a town or warp trigger outside a transition sets Field again, so the trigger can
		// fire again.
		if (trigger.type == TriggerData.TriggerType.Town && locationType==LocationType.Town && !menuController.IsTransitioning) {
			locationType = LocationType.Field;
		} else if(trigger.type == TriggerData.TriggerType.Warp && locationType==LocationType.Warp && !menuController.IsTransitioning) {
			locationType = LocationType.Field;
		}
	}
}
}
