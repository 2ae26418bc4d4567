/*
 * Spawns field enemies and dungeon symbols from FieldEnemy data and places each one at the map
 * position FieldManager gives for its Pos. A dungeon symbol loads its prefab at once and can take
 * a colour tint and a difficulty badge. A unit enemy first gets a placeholder prefab and is
 * queued. After every item is added, LoadEnemyAsync loads the queued units one at a time, and each
 * callback starts the next load. Every spawned root gets a collider, an optional boss badge and an
 * EnemyController, and is kept in enemyList.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Chara;
using Util;
using Color = UnityEngine.Color;

namespace Field
{
	public class EnemyManager : MonoBehaviour
	{


		protected const	string	DungeonIconFolder	= "Field/icon/";

		public FieldManager fieldManager = null;

		protected List<GameObject>	enemyList	= new List<GameObject>();
		
		/// <summary>
		/// Index-parallel with DungeonColors: the short name at index i selects the colour at index
		/// i, so "g" picks (96/256, 1, 96/256).
		/// </summary>
		protected string []	DungeonColorShortName	= {"r","g","b","l","d","n"};
		protected Color []	DungeonColors	= new Color[]{
			new Color(1,96/256.0f,96/256.0f),
			new Color(96/256.0f,1,96/256.0f),
			new Color(96/256.0f,96/256.0f,1),
			new Color(1,1,96/256.0f),
			new Color(1,96/256.0f,1),
			Color.white
		};

		/// <summary>
		/// Index-parallel with DiffBadgePath, so "h" loads Field/icon/hard.prefab.
		/// </summary>
		protected string [] DiffBadgeShortName = {
			"e","n","n+","h","h+","v"
		};

		protected string [] DiffBadgePath = {
			DungeonIconFolder + "easy",
			DungeonIconFolder + "normal",
			DungeonIconFolder + "normalt",
			DungeonIconFolder + "hard",
			DungeonIconFolder + "hardt",
			DungeonIconFolder + "vhard"
		};

		/// <summary>
		/// Placeholder prefab used for unit enemies until their real model finishes loading.
		/// </summary>
		protected string	EnemyTempPath	= DungeonIconFolder + "e01.prefab";

		public GameObject	enemyCollider	= null;
		public GameObject	bossBadge		= null;

		public float		EnemyScale		= 0.5f;

		// 遺物がわからないとき用
		protected internal class EnemyTemp
		{
			public string 		resourcePath;	// リソースのパス
			public float 		unitScale;		// 倍率
			public GameObject	tempInstance;	// 置き換える(位置が重要になるため)対象の仮オブジェクト
			public EnemyTemp(string path, float scale, GameObject temp)
			{
				resourcePath	= path;
				unitScale		= scale;
				tempInstance	= temp;
			}
		}

		/// <summary>
		/// Filled by AddEnemy for unit enemies and drained one entry per load by LoadEnemyAsync.
		/// </summary>
		protected Queue<EnemyTemp>	enemyTempQueue	= new Queue<EnemyTemp>();

		public IList<GameObject> Enemies {
			get {
				return enemyList;
			}
		}

		/// <summary>
		/// Set to true by AddEnemy when any enemy has ExpStop other than -1, and reset to false
		/// only by Init.
		/// </summary>
		public bool IsBossAppeared { get; private set; }

		/// <summary>
		/// Init the specified data.
		/// </summary>
		/// <param name="data">Data.</param>
		public void Init(Data.FieldEnemy data)
		{
			this.IsBossAppeared = false;
			AddEnemies(data);
		}

		public void AddEnemies(Data.FieldEnemy enemies)
		{
			// Clears pending loads left over from earlier calls, so only this batch's units are
			// loaded.
			enemyTempQueue.Clear();

			foreach(var item in enemies.Items)
			{
				// Check map unlocking for lower difficulty map
				string id = fieldManager.MenuController.UserData.MapAreaID;
				// MapAreaID is split on '-' and its second part is parsed as the map number, so
				// "x-3" gives 3; int.Parse throws if that part is missing or not numeric.
				string[] arr = id.Split("-".ToCharArray());
				int mapNum = int.Parse(arr[1]);
				Data.UserFlagData flag = fieldManager.MenuController.LoginData.UserFlag.GetFlag("FieldClearMap1");
				// Items whose PatternID ends in "ex" are skipped unless the FieldClearMap1 flag
				// exists and its Value is at least mapNum; for example, Value 2 with map 3 skips
				// them.
				if ((flag == null || flag.Value < mapNum) && item.PatternID.EndsWith("ex"))
				{
					continue;
				}
				AddEnemy(item);
			} 

			// Started only after every item is enqueued, so one chain walks the whole queue.
			LoadEnemyAsync();
		}

		protected void LoadEnemyAsync()
		{
			// The chain ends when the queue is empty; each callback below calls this method again
			// for the next entry.
			if(enemyTempQueue.Count > 0)
			{
				EnemyTemp	currentTemp	= enemyTempQueue.Dequeue();

				UnitCache.GetUnitAsync(currentTemp.resourcePath, true, delegate(GameObject enemyObj)
				{
					// 敵インスタンスを生成
					GameObject enemyInstance = GameObject.Instantiate(enemyObj) as GameObject;
					enemyInstance.transform.parent	= this.gameObject.transform;
					// The unit takes its placeholder's position, and the placeholder stays in
					// enemyList with its collider and badges.
					enemyInstance.transform.localPosition	= currentTemp.tempInstance.transform.position;
					
					MeshRenderer	rend	= currentTemp.tempInstance.GetComponentInChildren<MeshRenderer>();
					if(rend != null)
					{
						// Hides the placeholder's mesh so that only the loaded unit is visible at
						// that spot.
						rend.gameObject.SetActive(false);
					}
					
					// 敵のidleアニメーションを再生
					UnitController unitCont = enemyInstance.GetComponentInChildren<UnitController>();	
					if( unitCont != null ) {
						unitCont.SetForward(new Vector3(-1,0,-1));
						unitCont.SetAnimationLoop(true);
						unitCont.SetAnimation("Idle");
						// 倍率の設定(基準値にunitScaleを掛ける)
						float	unitScale	= fieldManager.FieldUnitsSize * currentTemp.unitScale;
						unitCont.gameObject.transform.localScale = new Vector3(unitScale,unitScale,unitScale);

						// 影及び、UI(behavior)の倍率を設定する
						for(int i = 0; i < unitCont.transform.childCount; ++i)
						{
							Transform	t	= unitCont.transform.GetChild(i);
							if( t.name == "shadow" ) {
								// The shadow child is scaled by EnemyScale with half depth, so 0.5
								// gives (0.5, 0.5, 0.25).
								t.localScale = new Vector3(EnemyScale, EnemyScale, EnemyScale/2.0f);
							}
						}
						// The unit's hierarchy needs a Billboard here, because its transform is
						// used without a null check.
						Billboard	beh	= unitCont.gameObject.GetComponentInChildren<Billboard>();
						beh.transform.localRotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
						beh.transform.localScale = new Vector3(EnemyScale, EnemyScale, EnemyScale);
					}
					LoadEnemyAsync();
				});
			}
		}

		/// <summary>
		/// 敵を生成する。
		/// </summary>
		/// <param name="enemyData">敵のデータ</param>
		public void AddEnemy(Data.FieldEnemyData enemyData)
		{
			#region 指定位置を生成

			// Pos is converted from its string form to map coordinates, which FieldManager turns
			// into a world position.
			Vector2 pos = Util.StringConv.GetVector2(enemyData.Pos);

			// 初期位置を取得
			Vector3 newPos = fieldManager.GetMapPos(pos);
			#endregion

			#region 必要なリソースをロードしておく
			GameObject	baseDungeonPrefab = null;
			Color		multColor	= Color.white;
			GameObject	diffBadge	= null;

			string		graphicPath	= string.Empty;
			bool		isMakeTemp	= false;
			// ダンジョン達の場合
			if(enemyData.SymbolOverride != string.Empty)
			{
				// SymbolOverride holds up to three tokens split on spaces or colons: prefab,
				// colour, badge. For example, "dm01 g e" loads Field/icon/dm01.prefab, tints with
				// DungeonColors[1] and adds the easy badge.
				string[]	splitStr	= enemyData.SymbolOverride.Split(" :".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);

				if(splitStr.Length > 0)
				{
					string	assetPath	= DungeonIconFolder + splitStr[0];
					baseDungeonPrefab = AssetLoader.Load<GameObject>( assetPath + ".prefab" );

					// 見つからない場合はデフォルトに
					if(baseDungeonPrefab == null)
						baseDungeonPrefab = AssetLoader.Load<GameObject>(DungeonIconFolder + "dm01.prefab");

				}

				// An unmatched colour token leaves multColor white, which means no tint is
				// applied.
				if(splitStr.Length > 1)
				{
					for(int i = 0 ; i < DungeonColorShortName.Length ; ++i)
					{
						if(DungeonColorShortName[i] == splitStr[1])
						{
							multColor = this.DungeonColors[i];
						}
					}
				}

				if(splitStr.Length > 2)
				{
					for(int i = 0 ; i < DiffBadgeShortName.Length ; ++i)
					{
						if(DiffBadgeShortName[i] == splitStr[2])
						{
							// NOTE: Resource load
							diffBadge = AssetLoader.Load<GameObject>(DiffBadgePath[i] + ".prefab");
							// The badge instance is parented to the enemy root further down.
							diffBadge = GameObject.Instantiate(diffBadge) as GameObject;
							break;
						}
					}
				}
			}else if(enemyData.LeaderUnitID != string.Empty){
				// リーダーユニットからパスを取得
				Table.UnitData	data	= Table.TableManager.GetUnitData( enemyData.LeaderUnitID );
				// The leader unit's table entry supplies the model path that is loaded later.
				graphicPath	= Chara.Util.GetPrefabPath( data.GetGraphicPath() );

				baseDungeonPrefab	= AssetLoader.Load<GameObject>(EnemyTempPath);
				isMakeTemp	= true;

			}else{
				graphicPath	= Chara.Util.GetPrefabPath( enemyData.GraphicPath );

				// With no override and no leader, the enemy's own GraphicPath is used.
				baseDungeonPrefab	= AssetLoader.Load<GameObject>(EnemyTempPath);
				isMakeTemp	= true;
			}
			#endregion

			#region インスタンスの生成処理
			
			// まず、ベースのダンジョンのインスタンスを生成
			GameObject	ins = GameObject.Instantiate(baseDungeonPrefab) as GameObject;

			{
				// ダンジョンの親の位置を設定
				ins.transform.parent	= this.gameObject.transform; 
				// World position, in contrast to the local position the async loader assigns to
				// units.
				ins.transform.position	= newPos;

				// Only unit enemies are queued; a UnitScale of zero or less falls back to 1.
				if(isMakeTemp){
					// 倍率が設定されていない場合は1倍する
					float unitScale	= (enemyData.UnitScale > 0.0f) ? enemyData.UnitScale : 1;
					
					// ロードキューにつめとく
					enemyTempQueue.Enqueue(new EnemyTemp( graphicPath , unitScale , ins));
				}

				// カラーシェーダーの設定する
				if(multColor != Color.white)
				{
					// Only materials that use the SkeletonColored shader are tinted; this step is
					// skipped when no colour was chosen.
					MeshRenderer[]	renderers	= ins.GetComponentsInChildren<MeshRenderer>();
					
					foreach(var item in renderers)
					{
						if(item.material.shader.name == "Kiso/Spine/SkeletonColored")
							item.material.color	= multColor;
					}
				}
			}
			{
					// あたり判定のインスタンスを生成（当たり判定なので大き目に作ってある）
					GameObject	childIns	= GameObject.Instantiate(this.enemyCollider) as GameObject;
					// 親の位置に。
					childIns.transform.parent	= ins.transform;
					// The collider sits on the root's origin, so hits map back to this enemy root.
					childIns.transform.localPosition = Vector3.zero;

					// An ExpStop other than -1 marks a boss; this is the same test GetBossPos
					// uses.
					if(enemyData.ExpStop != -1)
					{
						GameObject	bossBadgeObj	= GameObject.Instantiate(this.bossBadge) as GameObject;

						bossBadgeObj.transform.parent = ins.transform;
						bossBadgeObj.transform.localPosition = Vector3.zero;
						bossBadgeObj.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
						this.IsBossAppeared = true;
					}

					// ダンジョンの難易度をを表すオブジェクトの場合は
					if(diffBadge != null)
					{
						diffBadge.transform.parent	= ins.transform;

						diffBadge.transform.localPosition = Vector3.zero;

					}
			}

			#endregion

			{
				// 敵のスクリプトをつける
				EnemyController	enemy	= ins.AddComponent<EnemyController>();
				// Attaches the data so that later lookups, such as GetBossPos, can read it from
				// the root.
				enemy.Init(enemyData);

				// 最後にリストに登録
				enemyList.Add(ins);	
				
			}
		}

		/// <summary>
		/// Returns the position of the first boss in spawn order, or Vector3.zero when there is
		/// none, which cannot be told apart from a boss standing at the origin.
		/// </summary>
		public Vector3 GetBossPos()
		{
			foreach(var enemyObj in enemyList) 
			{
				EnemyController ec = enemyObj.GetComponent<EnemyController>();
				if( ec != null && ec.EnemyData != null && ec.EnemyData.ExpStop != -1 ) {
					return enemyObj.transform.position;
				}
			}
			return Vector3.zero;
		}

		void Start ()
		{

		}
		
		void Update ()
		{

		}

	}

}
