using System;
using System.Collections.Generic;
using UnityEngine;

namespace Field
{
	/// <summary>
	/// フィールド(ワールドマップ)の管理.
	/// </summary>
	/// <remarks>
	/// 画像座標: フィールド画像のピクセル位置 (左下が原点、y は上向き). FieldPos や敵・開始位置のデータはこの座標.
	/// ワールド座標: 画像の中心がワールドの原点、画像 1 ピクセルが mapScale (x が x、画像の y が z).
	/// マスク: mapMask の色 (Color32[x, y]、画像と同じ範囲を覆う). R が 0 でないマスは通れない.
	/// G はマスの地形の値で、Table.BattleBGAttribute の MaskValue と照らして歩く速さ (WalkSpeed) と
	/// 戦闘背景のシーン名 (SceneName) を決める.
	/// </remarks>
	public class FieldManager : MonoBehaviour
	{
		/// <summary>主人公</summary>
		public PlayerController player;

		/// <summary>フィールドの敵</summary>
		public EnemyManager enemyManager;

		/// <summary>町の入口 (TriggerData 付き). FieldLink の LinkType が Town の位置に置く</summary>
		public GameObject townTrigger;

		/// <summary>ワープの入口 (TriggerData 付き). FieldLink の LinkType が Warp の位置に置く</summary>
		public GameObject warpTrigger;

		/// <summary>通行・地形のマスク</summary>
		public MaskDataAsset mapMask;

		/// <summary>フィールド画像の大きさ (ピクセル)</summary>
		public Vector2 imageSize = new Vector2(2048f, 2048f);

		/// <summary>画像 1 ピクセルのワールドでの長さ</summary>
		public float mapScale = 0.01f;

		/// <summary>フィールドに置くユニットの大きさ</summary>
		public float FieldUnitsSize = 1f;

		/// <summary>カメラの基本の傾き (度)</summary>
		public float baseCameraAngle = 45f;

		/// <summary>奥 (z) に 1 進むごとの地面の高さの変化</summary>
		public float unitDepthRate = 0f;

		/// <summary>カメラのズーム (0:寄り .. 1:引き). PlayerController が設定する</summary>
		public float cameraZoomRate = 0f;

		/// <summary>
		/// 止まっている (ダイアログ、戦闘への移動、メニュー表示中など).
		/// </summary>
		public bool Paused { get; set; }

		protected Menu.MenuController menuController;
		public Menu.MenuController MenuController
		{
			get { return menuController; }
		}

		protected float cameraAngleOffset = 0f;
		protected float angleFrom;
		protected float angleTo;
		protected float angleDuration;
		protected float angleTime;

		/// <summary>
		/// カメラの傾き (度). 基本の傾きに SetCameraAngle の値を足したもの.
		/// </summary>
		public float CameraAngle
		{
			get { return baseCameraAngle + cameraAngleOffset; }
		}

		protected Table.BattleBGAttribute[] bgAttributes;

		/// <summary>
		/// フィールドを初期化する: 主人公を保存位置に置き、敵を配置する.
		/// </summary>
		public void Init(Menu.MenuController menu, Data.UserLoginData loginData)
		{
			menuController = menu;

			player.fieldManager = this;
			player.enemyManager = enemyManager;
			enemyManager.fieldManager = this;

			player.Init(menu, loginData.UserData);
			enemyManager.Init(loginData.FieldEnemy);
			AddLinks(loginData);
		}

		/// <summary>
		/// エリアの町とワープの入口を置く (FieldLink の行のうち Flag が FlagValue 以上のもの).
		/// ワープの args は移動先の MapAreaID と位置 (x, y).
		/// </summary>
		protected void AddLinks(Data.UserLoginData loginData)
		{
			Table.FieldLink[] links = Table.TableManager.GetFieldLink(loginData.UserData.MapAreaID);
			if (links == null)
			{
				return;
			}
			foreach (Table.FieldLink link in links)
			{
				if (link.Flag != string.Empty && !loginData.UserFlag.GetFlag(link.Flag, 0).Check(link.FlagValue))
				{
					continue;
				}
				TriggerData.TriggerType type = (TriggerData.TriggerType)Enum.Parse(typeof(TriggerData.TriggerType), link.LinkType);
				GameObject obj = Instantiate(type == TriggerData.TriggerType.Town ? townTrigger : warpTrigger);
				obj.transform.parent = transform;
				obj.transform.position = GetMapPos(link.Position);
				obj.transform.rotation = Quaternion.Euler(0f, link.Rotation, 0f);
				TriggerData trigger = obj.GetComponent<TriggerData>();
				trigger.type = type;
				if (type == TriggerData.TriggerType.Warp)
				{
					Vector2 to = link.MoveToPosition;
					trigger.args = new string[] { link.MoveTo, to.x.ToString(), to.y.ToString() };
				}
			}
		}

		/// <summary>
		/// カメラの傾きを基本の傾き + offset にする.
		/// </summary>
		public void SetCameraAngle(float offset)
		{
			angleDuration = 0f;
			cameraAngleOffset = offset;
		}

		/// <summary>
		/// カメラの傾きを sec 秒かけて基本 + from から基本 + to にする.
		/// </summary>
		public void SetCameraAngle(float from, float to, float sec)
		{
			if (sec <= 0f)
			{
				SetCameraAngle(to);
				return;
			}
			angleFrom = from;
			angleTo = to;
			angleDuration = sec;
			angleTime = 0f;
			cameraAngleOffset = from;
		}

		void Update()
		{
			if (angleDuration > 0f)
			{
				angleTime += Time.deltaTime;
				if (angleTime >= angleDuration)
				{
					cameraAngleOffset = angleTo;
					angleDuration = 0f;
				}
				else
				{
					cameraAngleOffset = Mathf.Lerp(angleFrom, angleTo, angleTime / angleDuration);
				}
			}
		}

		#region 座標

		/// <summary>
		/// 画像座標からワールド座標 (高さは地面).
		/// </summary>
		public Vector3 GetMapPos(Vector2 image)
		{
			float x = (image.x - imageSize.x * 0.5f) * mapScale;
			float z = (image.y - imageSize.y * 0.5f) * mapScale;
			return new Vector3(x, GetUnitDepth(z), z);
		}

		/// <summary>
		/// ワールド座標から画像座標.
		/// </summary>
		public Vector2 GetImagePos(Vector3 world)
		{
			return new Vector2(world.x / mapScale + imageSize.x * 0.5f, world.z / mapScale + imageSize.y * 0.5f);
		}

		/// <summary>
		/// 奥行き z での地面の高さ.
		/// </summary>
		public float GetUnitDepth(float z)
		{
			return z * unitDepthRate;
		}

		#endregion

		#region マスク

		/// <summary>
		/// 通れない場所 (マスクの R が 0 でない、またはマップの外) か.
		/// </summary>
		public bool IsHitMapMask(Vector3 pos)
		{
			int x, y;
			if (!GetMaskCell(pos, out x, out y))
			{
				return true;
			}
			return IsBlocked(mapMask.GetMask(), x, y);
		}

		/// <summary>
		/// その場所の歩く速さの倍率 (地形の WalkSpeed、地形の定義が無ければ 1).
		/// </summary>
		public float GetWalkingSpeed(Vector3 pos)
		{
			int x, y;
			if (!GetMaskCell(pos, out x, out y))
			{
				return 1f;
			}
			int value = mapMask.GetMask()[x, y].g;
			foreach (Table.BattleBGAttribute attr in GetBGAttributes())
			{
				if (attr.MaskValue == value)
				{
					return attr.WalkSpeed;
				}
			}
			return 1f;
		}

		/// <summary>
		/// その場所の地形で使える戦闘背景のシーン名 (条件のフラグを満たすもの). 無ければ空.
		/// </summary>
		public string[] GetBattleBGNames(Vector3 pos)
		{
			List<string> names = new List<string>();
			int x, y;
			if (!GetMaskCell(pos, out x, out y))
			{
				return names.ToArray();
			}
			int value = mapMask.GetMask()[x, y].g;
			foreach (Table.BattleBGAttribute attr in GetBGAttributes())
			{
				if (attr.MaskValue == value && attr.SceneName != string.Empty && CheckFlag(attr))
				{
					names.Add(attr.SceneName);
				}
			}
			return names.ToArray();
		}

		protected bool CheckFlag(Table.BattleBGAttribute attr)
		{
			if (string.IsNullOrEmpty(attr.Flag))
			{
				return true;
			}
			int value = 0;
			int.TryParse(attr.FlagValue, out value);
			return menuController.LoginData.UserFlag.GetFlag(attr.Flag, 0).Check(value);
		}

		protected Table.BattleBGAttribute[] GetBGAttributes()
		{
			if (bgAttributes == null)
			{
				bgAttributes = Table.TableManager.GetBGAttributes();
			}
			return bgAttributes;
		}

		/// <summary>
		/// ワールド座標のマスクのマス. マップの外なら false.
		/// </summary>
		protected bool GetMaskCell(Vector3 pos, out int x, out int y)
		{
			Vector2 size = mapMask.GetSize();
			Vector2 image = GetImagePos(pos);
			x = Mathf.FloorToInt(image.x / imageSize.x * size.x);
			y = Mathf.FloorToInt(image.y / imageSize.y * size.y);
			return x >= 0 && y >= 0 && x < (int)size.x && y < (int)size.y;
		}

		/// <summary>
		/// マスの中心のワールド座標 (高さ 0).
		/// </summary>
		protected Vector3 GetCellPos(int x, int y)
		{
			Vector2 size = mapMask.GetSize();
			Vector3 pos = GetMapPos(new Vector2((x + 0.5f) * imageSize.x / size.x, (y + 0.5f) * imageSize.y / size.y));
			pos.y = 0f;
			return pos;
		}

		protected static bool IsBlocked(Color32[,] mask, int x, int y)
		{
			return mask[x, y].r != 0;
		}

		#endregion

		#region 経路探索

		protected static readonly int[] DirX = { 1, -1, 0, 0, 1, 1, -1, -1 };
		protected static readonly int[] DirY = { 0, 0, 1, -1, 1, -1, 1, -1 };
		protected const float DiagonalCost = 1.4142136f;

		/// <summary>
		/// start から goal へ、通れないマスを避けて進む経路 (マスクのマス上の A*).
		/// 返すスタックの先頭が次に向かう点で、最後が goal (高さは 0). 行けない時は空.
		/// </summary>
		public Stack<Vector3> PathFinding(Vector3 start, Vector3 goal)
		{
			Stack<Vector3> path = new Stack<Vector3>();
			Color32[,] mask = mapMask.GetMask();
			int width = mask.GetLength(0);
			int height = mask.GetLength(1);

			int sx, sy, gx, gy;
			if (!GetMaskCell(start, out sx, out sy) || !GetMaskCell(goal, out gx, out gy) || IsBlocked(mask, gx, gy))
			{
				Common.Debug.Log("PathFinding: no way to " + goal.ToString());
				return path;
			}

			int startIndex = sx + sy * width;
			int goalIndex = gx + gy * width;
			float[] cost = new float[width * height];
			int[] from = new int[width * height];
			bool[] closed = new bool[width * height];
			for (int i = 0; i < cost.Length; i++)
			{
				cost[i] = float.MaxValue;
				from[i] = -1;
			}

			PriorityQueue<int, float> open = new PriorityQueue<int, float>();
			cost[startIndex] = 0f;
			open.Enqueue(startIndex, Heuristic(sx, sy, gx, gy));

			while (open.Count > 0)
			{
				int current = open.Dequeue();
				if (closed[current])
				{
					continue;
				}
				closed[current] = true;
				if (current == goalIndex)
				{
					break;
				}

				int cx = current % width;
				int cy = current / width;
				for (int d = 0; d < DirX.Length; d++)
				{
					int nx = cx + DirX[d];
					int ny = cy + DirY[d];
					if (nx < 0 || ny < 0 || nx >= width || ny >= height || IsBlocked(mask, nx, ny))
					{
						continue;
					}
					bool diagonal = DirX[d] != 0 && DirY[d] != 0;
					// 斜めは角を削らない
					if (diagonal && (IsBlocked(mask, nx, cy) || IsBlocked(mask, cx, ny)))
					{
						continue;
					}
					int next = nx + ny * width;
					float nextCost = cost[current] + (diagonal ? DiagonalCost : 1f);
					if (nextCost < cost[next])
					{
						cost[next] = nextCost;
						from[next] = current;
						open.Enqueue(next, nextCost + Heuristic(nx, ny, gx, gy));
					}
				}
			}

			if (!closed[goalIndex])
			{
				Common.Debug.Log("PathFinding: no way to " + goal.ToString());
				return path;
			}

			// ゴールから戻りながら、向きの変わるマスだけを積む
			path.Push(new Vector3(goal.x, 0f, goal.z));
			int child = goalIndex;
			int node = from[goalIndex];
			int lastStep = int.MinValue;
			while (node != -1 && node != startIndex)
			{
				int step = child - node;
				if (step != lastStep && lastStep != int.MinValue)
				{
					path.Push(GetCellPos(child % width, child / width));
				}
				lastStep = step;
				child = node;
				node = from[node];
			}
			if (node == startIndex && lastStep != int.MinValue && child - node != lastStep)
			{
				path.Push(GetCellPos(child % width, child / width));
			}
			return path;
		}

		protected static float Heuristic(int x, int y, int gx, int gy)
		{
			int dx = Math.Abs(x - gx);
			int dy = Math.Abs(y - gy);
			return (dx + dy) + (DiagonalCost - 2f) * Math.Min(dx, dy);
		}

		#endregion
	}
}
