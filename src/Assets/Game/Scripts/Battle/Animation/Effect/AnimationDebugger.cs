/*
 * Debug harness for battle animations: it hides its own children, loads the Battle scene
 * additively, then each frame polls by name for the scene's objects and keeps camera field of
 * view, UI visibility and grid visibility in line with the inspector fields. Once BattleRoot
 * appears it loads the background and can build the formation from the two 12-slot prefab arrays.
 * On-screen buttons capture the screen, rebuild the formation, or queue an action for every
 * occupied slot on one side and start it. That last path runs through GetActiveUnitsStr,
 * ResetAction, SetQueue and StartAction in that order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Battle
{
	using Chara;
	using Data;

	public class AnimationDebugger : MonoBehaviour
	{
		/// <summary>
		/// ResetFormation places slot i of each array at formation index i, matching the 0 to 11
		/// range that SetQueue accepts.
		/// </summary>
		public Chara.UnitController[] enemyPrefabs = new Chara.UnitController[12];
		public Chara.UnitController[] playerPrefabs = new Chara.UnitController[12];
		public float DebugCameraFieldOfView = 20f;
		public bool hideGameInterface;
		public bool showGrid = true;
		public bool autoFormation;

		protected GameObject BattleRootObj;
		protected BattleController battleController;
		protected GameObject UIRootObj;
		protected GameObject soundManager;

		public int actionQueueCount;
		public string[] actionQueueText = new string[0];
		public Scheduler.SchedulerType[] actionQueueTypes = new Scheduler.SchedulerType[0];
		public UnitController[] actionQueue;

		public BattleBGType bgType;

		public bool debugTextEffect;
		public int debugTextEffectValue = 999;

		public string textEffectPath = "DamegePointEffect";

		public bool hideShadow;

		private void Start()
		{
			// Every child of this object is switched off before the Battle scene is loaded
			// alongside the current one.
			for (int i = 0; i < gameObject.transform.childCount; i++)
			{
				gameObject.transform.GetChild(i).gameObject.SetActive(false);
			}

			Application.LoadLevelAdditive("Battle");
		}

		private void Update()
		{
			if (Camera.main != null)
			{
				Camera.main.fieldOfView = DebugCameraFieldOfView;
			}

			// Each lookup by name is repeated every frame until the object exists, then cached in
			// its field.
			if (soundManager == null)
			{
				soundManager = GameObject.Find("SoundManager(Clone)");
			}

			if (UIRootObj != null)
			{
				if (hideGameInterface && UIRootObj.activeSelf)
				{
					UIRootObj.SetActive(false);
				}
				else if (!hideGameInterface && !UIRootObj.activeSelf)
				{
					UIRootObj.SetActive(true);
				}
			}
			else
			{
				UIRootObj = GameObject.Find("UI Root");
			}

			if (BattleRootObj == null)
			{
				BattleRootObj = GameObject.Find("BattleRoot");
				// This branch runs once, on the first frame BattleRoot is found: the background
				// comes from bgType, and the formation is built only when autoFormation is set.
				if (BattleRootObj != null)
				{
					battleController = BattleRootObj.GetComponent<BattleController>();
					Common.Debug.Log("BattleRoot attached");
					battleController.LoadBg(bgType);

					if (autoFormation)
					{
						this.ResetFormation();
					}
				}
			}
			else
			{
				// The grid flag is written only when it differs from the inspector value.
				if (this.showGrid != battleController.GridVisible)
				{
					battleController.GridVisible = this.showGrid;
				}
			}
		}

		private void OnGUI()
		{
			if (GUI.Button(new Rect(0, 0, 80, 20), "Capture"))
			{
				// Waiting for the end of the frame lets ReadPixels read the fully rendered frame.
				StartCoroutine(CaptureAtEndOfFrame(_fileName));
			}

			if (GUI.Button(new Rect(85, 0, 60, 20), "Rebuild"))
			{
				ResetFormation();
			}

			if (GUI.Button(new Rect(150, 0, 60, 20), "Player"))
			{
				PlayUnitsActionOnArea(AreaType.Player);
			}

			if (GUI.Button(new Rect(215, 0, 60, 20), "Enemy"))
			{
				PlayUnitsActionOnArea(AreaType.Enemy);
			}
		}

		private IEnumerator CaptureAtEndOfFrame(string filePath)
		{
			yield return new WaitForEndOfFrame();
			CaptureScreen(filePath);
		}

		/// <summary>
		/// For each Character subfolder that has a Prefabs folder, each .prefab is loaded, spawned
		/// at the origin in Idle, given one second, captured and destroyed.
		/// </summary>
		private IEnumerator CaptureAllCharacter()
		{
			string path = Application.dataPath + "/Game/Resources/Character";
			string[] dir = System.IO.Directory.GetDirectories(path);
			foreach (string d in dir)
			{
				if (!System.IO.Directory.Exists(d + "/Prefabs"))
				{
					Common.Debug.Log("Not Exists");
					continue;
				}

				string[] files = System.IO.Directory.GetFiles(d + "/Prefabs");
				for (int i = 0; i < 12; i++)
				{
					this.enemyPrefabs[i] = null;
				}

				foreach (string fileName in files)
				{
					if (fileName.EndsWith(".prefab"))
					{
						// The path is cut to be relative to Resources, keeping the extension; e.g.
						// ".../Assets/Game/Resources/Character/A/Prefabs/B.prefab" becomes
						// "Character/A/Prefabs/B.prefab".
						string resName = fileName.Substring(Application.dataPath.Length + "/Game/Resources/".Length);
						Common.Debug.Log(resName);
						GameObject effect = AssetLoader.Load<GameObject>(resName);
						if (effect)
						{
							GameObject obj = (GameObject)Instantiate(effect, new Vector3(0, 0, 0), Quaternion.identity);
							UnitController unit = obj.GetComponent<UnitController>();
							unit.SetAnimation("Idle");
							yield return new WaitForSeconds(1.0f);

							//  Capture
							CaptureScreen(System.IO.Path.GetFileName(fileName) + ".png");

							Destroy(obj);
						}
					}
				}
			}
		}

		private void CaptureScreen(string filePath)
		{
			filePath = "Captured/" + filePath;
			string tmpPath = filePath;
			int i = 1;
			// If "Captured/capture.png" exists, this tries "capture1.png", then "capture2.png",
			// and so on; it assumes the name ends in ".png".
			while (System.IO.File.Exists(filePath))
			{
				filePath = tmpPath.Substring(0, tmpPath.Length - ".png".Length) + i + ".png";
				i += 1;
			}

			// スクリーンショットのサイズを指定 //
			int screenShotSizeX = Screen.width;
			int screenShotSizeY = Screen.height;

			// 空のテキスチャ作成 //
			Texture2D texture2d = new Texture2D(
				screenShotSizeX,
				 screenShotSizeY,
				  TextureFormat.RGB24,
				  false);

			// スクリーンショット作成 //
			texture2d.ReadPixels(
				new Rect(0, 0, screenShotSizeX, screenShotSizeY),
				 0,
				  0);

			// texture2d をここで調整 //
			texture2d.Apply();

			// バイナリ型に変換 //
			byte[] data = texture2d.EncodeToPNG();
			// The PNG bytes are already held in data, so the texture can be freed before writing.
			UnityEngine.Object.Destroy(texture2d);

			System.IO.File.WriteAllBytes(filePath, data);

			Common.Debug.Log("SC Saved: " + filePath);
		}

		public void ResetFormation()
		{
			// Nothing happens until Update has found the battle controller.
			if (this.battleController == null)
			{
				return;
			}

			//  Remove all units
			this.battleController.RemoveAllUnits(AreaType.Player);
			this.battleController.RemoveAllUnits(AreaType.Enemy);

			for (int i = 0; i < 12; i++)
			{
				//  Add Unit
				GameObject obj = null;
				if (this.playerPrefabs[i] != null)
				{
					obj = this.battleController.AddUnit(AreaType.Player, i, this.playerPrefabs[i].gameObject, true);
				}

				if (this.enemyPrefabs[i] != null)
				{
					obj = this.battleController.AddUnit(AreaType.Enemy, i, this.enemyPrefabs[i].gameObject, true);
				}

				// obj holds the unit added last for this slot, the enemy one when both sides are
				// filled, so only that unit's shadow is set.
				if (obj != null)
				{
					Transform shadow = obj.transform.FindChild("shadow");

					if (shadow != null)
					{
						shadow.gameObject.SetActive(!hideShadow);
					}
					else
					{
						Common.Debug.LogWarning("Can't Get Shadow");
					}
				}
			}
		}

		public void ResetAction()
		{
			this.battleController.ActionMediator.ClearActions();
		}

		/// <summary>
		/// Each text is a side letter and a slot, e.g. "E3" for enemy slot 3. An invalid entry logs
		/// an error and returns, leaving earlier entries queued; a non-numeric slot makes int.Parse
		/// throw.
		/// </summary>
		public void SetQueue(string[] texts, Scheduler.SchedulerType[] types)
		{
			for (int i = 0; i < texts.Length; i++)
			{
				if (texts[i].Length < 2)
				{
					Common.Debug.LogError("Invalid locaiton name. : " + texts[i].ToString());
					return;
				}

				string type = texts[i].Substring(0, 1);
				int index = int.Parse(texts[i].Substring(1));
				Scheduler.SchedulerType schType = types[i];

				if (!type.Equals("P") && !type.Equals("E"))
				{
					Common.Debug.LogError("Invalid locaiton name. : " + texts[i].ToString());
					return;
				}

				if (index < 0 || index > 11)
				{
					Common.Debug.LogError("Invalid locaiton name. : " + texts[i].ToString());
					return;
				}

				UnitController[] targets;
				if (type.Equals("P"))
				{
					targets = this.battleController.FormationController.GetUnits(AreaType.Player);
				}
				else
				{
					targets = this.battleController.FormationController.GetUnits(AreaType.Enemy);
				}

				// An empty slot is only warned about and skipped.
				if (targets[index] == null)
				{
					Common.Debug.LogWarning("A unit isn't exits at : " + index.ToString());
				}
				else
				{
					ActionData data = new ActionData();
					data.SetDebugParam();
					data.SchType = schType;
					this.battleController.ActionMediator.AddAction(targets[index], data);
				}
			}
		}

		public void StartAction()
		{
			// The time scale from DebugConfig is applied before the battle begins acting.
			Time.timeScale = DebugConfig.Instance.BattleTimeScale;
			this.battleController.BeginAction();
		}

		public string[] GetActiveUnitsStr(AreaType area)
		{
			string type = string.Empty;

			if (area == AreaType.Player)
			{
				type = "P";
			}
			else
			{
				type = "E";
			}

			List<string> output = new List<string>();
			UnitController[] units = this.battleController.FormationController.GetUnits(area);
			// Occupied slots become strings such as "P0" or "P5", the format SetQueue parses.
			for (int i = 0; i < 12; i++)
			{
				if (units[i] != null)
				{
					output.Add(type + i.ToString());
				}
			}

			return output.ToArray();
		}

		public void PlayUnitsActionOnArea(AreaType area)
		{
			string[] units = this.GetActiveUnitsStr(area);

			// The types array is freshly created, so every queued action gets SchedulerType's
			// default value; the public fields mirror the queue in the inspector.
			actionQueueTypes = new Scheduler.SchedulerType[units.Length];
			actionQueueText = new string[units.Length];
			actionQueueCount = units.Length;
			for (int i = 0; i < units.Length; i++)
			{
				actionQueueText[i] = units[i];
			}

			// Old actions are cleared first so only this side's units act.
			this.ResetAction();
			this.SetQueue(units, this.actionQueueTypes);
			this.StartAction();
		}

		/// <summary>
		/// File name used by the Capture button, before CaptureScreen adds the folder and any
		/// number suffix.
		/// </summary>
		public string _fileName = "capture.png";
	}
}
