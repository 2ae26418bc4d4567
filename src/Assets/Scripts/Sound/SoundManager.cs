/*
 * Plays BGM, environment loops and sound effects by loading prefabs from fixed asset roots,
 * instantiating them as children of this manager and sending their AudioSources to groups of one
 * AudioMixer. Every static method forwards to the singleton Instance. The manager's child
 * hierarchy is the record of what is playing: stop and cross-fade code finds controllers with
 * GetComponentsInChildren. Mixer levels are read from PlayerPrefs at Start and whenever
 * SetVolumeFromPref is called. Update resets the once-per-frame SE guard and runs environment
 * collection after a level load, and BGM positions are saved on stop so a later resume can
 * continue a track.
 */
using Battle;
using Sound;
using Common;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Sound
{
	/// <summary>
	/// サウンド管理クラス.
	/// </summary>
	public class SoundManager : AutoloadSingleton<SoundManager>
	{
		/// <summary>
		/// Paths are built with Path.Combine(root, name + ".prefab"), so an SE named "Hit" loads
		/// "Sound/SE/Hit.prefab".
		/// </summary>
		private const string BGMAssetRoot = "Sound/BGM/";
		private const string SEAssetRoot = "Sound/SE/";
		private const string EnvironmentAssetRoot = "Sound/Environments/";

		public float bgmVolume = 1.0f;              //ボリューム.
		/// <summary>
		/// Multiplies each spawned SE AudioSource's own volume and is never sent to the mixer.
		/// </summary>
		public float seVolume = 1.0f;               //ボリューム.
		/// <summary>
		/// Passed as the last PlaySound argument, and only when a BGM resumes from a saved time.
		/// </summary>
		public float resumeFadeTime = 1.0f;
		/// <summary>
		/// -80 dB is what PercentToVolume returns for 0 percent, and it silences MasterVolume when
		/// mute is on.
		/// </summary>
		protected const float muteVolume = -80.0f;

		/// <summary>
		/// Must be assigned. Each group lookup takes the first match with [0], so a missing group
		/// path makes indexing throw.
		/// </summary>
		public AudioMixer _mixer;

		/// <summary>
		/// Holds the name from the last PlayBgmM that found a BGMController. Requesting that name
		/// again is ignored, and StopBgmM clears it.
		/// </summary>
		protected string _currentBGM = string.Empty;

		protected bool _collectSounds = false;

		/// <summary>
		/// Holds the SE names requested in the current frame. Update clears it, so each name plays
		/// at most once per frame.
		/// </summary>
		protected Dictionary<string, bool> SEPlayTable = new Dictionary<string, bool>();

		/// <summary>
		/// Stores the last playback time per BGM, keyed by the controller's GameObject name, which
		/// PlayBgmM sets to the prefab name. Entries are overwritten on every stop and never
		/// removed.
		/// </summary>
		protected Dictionary<string, float> BGMTimeCounter = new Dictionary<string, float>();

		#region 更新メソッド

		public void Start()
		{
			SetVolumeFromPref();
		}
		public void Update()
		{
			SEPlayTable.Clear();

			// The flag raised by OnLevelWasLoaded is consumed here, so collection runs once, in
			// the first Update after each load.
			if(_collectSounds == true)
			{
				_collectSounds = false;
				CollectSounds();
			}
		}

		public static void SetVolumeFromPref()
		{
			SoundManager.Instance.SetVolumeFromPrefM();
		}

		protected void SetVolumeFromPrefM()
		{
			// Settings are 0–100 percentages that default to 100, and mute is on only when stored
			// as 1.
			int bgmVal = PlayerPrefs.GetInt("SoundBGM", 100);
			int seVal = PlayerPrefs.GetInt("SoundSE", 100);
			int voiceVal = PlayerPrefs.GetInt("SoundVoice", 100);
			bool mute = ( PlayerPrefs.GetInt("SoundMute", 0) == 1 );

			_mixer.SetFloat("BGMVolume", PercentToVolume(bgmVal));
			// The environment group follows the BGM percentage, since no separate environment
			// setting is read.
			_mixer.SetFloat("EnvironmentVolume", PercentToVolume(bgmVal));
			_mixer.SetFloat("SoundVolume", PercentToVolume(seVal));
			_mixer.SetFloat("VoiceVolume", PercentToVolume(voiceVal));

			// Mute acts only on the master level, so the per-group levels survive muting.
			_mixer.SetFloat("MasterVolume", mute ? muteVolume : 0.0f);
		}
		protected float PercentToVolume(int val)
		{
			// Zero is raised to 1 because Log10(0) is negative infinity. 1% gives 40 × log10(0.01)
			// = −80 dB, equal to muteVolume.
			if(val == 0)
			{
				val = 1;
			}
			// Maps percent to decibels at 40 dB per decade: 100 gives 0 dB, 50 about −12 dB, and
			// 10 gives −40 dB.
			return 40.0f * Mathf.Log10(val / 100.0f);
		}
		#endregion

		/// <summary>
		/// レベル読み込み時のコールバック.
		/// </summary>
		public void OnLevelWasLoaded()
		{
			_collectSounds = true;
		}

		/// <summary>
		/// 環境音のコネクト.
		/// </summary>
		protected void CollectSounds()
		{
			EnvironmentsController[] EnvironmentsConList = GetComponents<EnvironmentsController>();

			foreach(EnvironmentsController EnvironmentsCon in EnvironmentsConList)
			{
				// A destroyed UnityEngine.Object converts to false, so destroyed components are
				// skipped.
				if(!(bool)EnvironmentsCon)
				{
					continue;
				}

				EnvironmentsCon.transform.parent = gameObject.transform;
			}
		}

		/// <summary>
		/// BGMを再開.
		/// </summary>
		/// <param name="name">BGMの名前.</param>
		/// <param name="fadeTime">フェード時間.</param>
		/// <param name="fadeOutTime">現在のBGMのフェードアウト時間.</param>
		public static void ResumedBGM(string name, float fadeTime = 0.0f, float fadeOutTime = 0.0f)
		{
			SoundManager.Instance.PlayBgmM(name, true, fadeTime, fadeOutTime);
		}

		/// <summary>
		/// BGMを再生.
		/// </summary>
		/// <param name="name">BGMの名前.</param>
		/// <param name="fadeTime">フェード時間.</param>
		/// <param name="fadeOutTime">現在のBGMのフェードアウト時間.</param>
		public static void PlayBGM(string name, float fadeTime = 0.0f, float fadeOutTime = 0.0f)
		{
			SoundManager.Instance.PlayBgmM(name, false, fadeTime, fadeOutTime);
		}

		/// <summary>
		/// BGMの停止.
		/// </summary>
		/// <param name="fadeTime">フェード時間.</param>
		public static void StopBGM(float fadeTime = 0.0f)
		{
			SoundManager.Instance.StopBgmM(fadeTime);
		}
		/// <summary>
		/// 環境音の再生.
		/// </summary>
		/// <param name="name">環境音の名前.</param>
		public static void PlayEnvironment(string name)
		{
			// Running environments get the default 1 s fade-out while the new one starts.
			StopAllEnvironment();
			SoundManager.Instance.PlayEnvironmentM(name);
		}

		/// <summary>
		/// 環境音の停止.
		/// </summary>
		/// <param name="name">環境音の名前.</param>
		/// <param name="fadeTime">フェード時間.</param>
		public static void StopEnvironment(string name, float fadeTime = 1.0f)
		{
			SoundManager.Instance.StopEnvironmentM(name, fadeTime);
		}
		/// <summary>
		/// 全ての環境音を停止.
		/// </summary>
		/// <param name="fadeTime">フェード時間.</param>
		public static void StopAllEnvironment(float fadeTime = 1.0f)
		{
			// An empty name makes StopEnvironmentM match every controller.
			SoundManager.Instance.StopEnvironmentM(string.Empty, fadeTime);
		}
		/// <summary>
		/// SEの再生.
		/// </summary>
		/// <param name="name">SEの名前.</param>
		public static void PlaySE(string name)
		{
			SoundManager.Instance.PlaySeM(name);
		}

		public static void PlaySE(GameObject resource)
		{
			SoundManager.Instance.PlaySeM(resource);
		}

		/// <summary>
		/// 環境音の再生.
		/// </summary>
		/// <param name="name">環境音の名前.</param>
		protected void PlayEnvironmentM(string name)
		{
			string filePath = System.IO.Path.Combine(EnvironmentAssetRoot, name + ".prefab");
			// When the loader reports the asset not ready, this returns silently and nothing is
			// queued for a retry.
			if (!AssetLoader.IsReady(filePath)) { return; }
			GameObject resource = AssetLoader.Load<GameObject>(filePath);
			if(resource == null)
			{
				return;
			}

			GameObject soundObj = GameObject.Instantiate(resource) as GameObject;
			// Naming the instance after the prefab is what StopEnvironmentM's name match compares
			// against.
			soundObj.name = resource.name;

			if(soundObj == null)
			{
				return;
			}

			//コンポーネントEnvironmentsControllerを検索して再生.
			soundObj.transform.parent = gameObject.transform;
			
			EnvironmentsController environmentsCon = soundObj.GetComponent<EnvironmentsController> ();

			if(environmentsCon == null)
			{
				return;
			}

			AudioSource[] auSources = soundObj.GetComponents<AudioSource>();
			foreach(AudioSource s in auSources)
			{
				// Only AudioSources on the root object, not its children, go to the first
				// WholeSE/Environment group.
				s.outputAudioMixerGroup = _mixer.FindMatchingGroups("WholeSE/Environment")[0];
			}

			environmentsCon.PlaySound(0.0f);
		}
		/// <summary>
		/// 環境音の停止.
		/// </summary>
		/// <param name="name">環境音の名前.</param>
		/// <param name="fadeTime">フェード時間.</param>
		protected void StopEnvironmentM(string name = "", float fadeTime = 1.0f)
		{
			EnvironmentsController[] EnvironmentsConList = GetComponentsInChildren<EnvironmentsController>();
			foreach(EnvironmentsController environmentsCon in EnvironmentsConList)
			{
				// An empty name stops all controllers. Otherwise only controllers whose GameObject
				// name equals name are stopped.
				if(name != string.Empty && name != environmentsCon.name)
				{
					continue;
				}

				environmentsCon.StopSound(0.0f, fadeTime);
				// Destroy waits for the fade time plus 0.1 s so the fade-out finishes before the
				// object disappears.
				Destroy(environmentsCon.gameObject, fadeTime + 0.1f);
			}
		}
		/// <summary>
		/// BGMの停止.
		/// </summary>
		/// <param name="fadeTime">フェード時間.</param>
		protected void StopBgmM(float fadeTime = 0.0f)
		{
			BGMController[] BGMConList = GetComponentsInChildren<BGMController>();
			foreach(BGMController BGMCon in BGMConList)
			{
				// The position is saved before stopping so ResumedBGM can continue this track
				// later.
				BGMTimeCounter[BGMCon.name] = BGMCon.GetCurrentTime();
				BGMCon.StopSound(fadeTime, 0.0f);
				Destroy(BGMCon.gameObject, fadeTime + 0.1f);
				_currentBGM = string.Empty;
			}
		}

		private string stored = string.Empty;

		protected void StoreBGM()
		{
			// Only one name is kept, so a second StoreBGM overwrites the first.
			stored = _currentBGM;
		}

		protected void RestoreBGM()
		{
			// Resumes the stored track from its saved time with 1 s fades, then forgets it.
			PlayBgmM(stored, true, 1.0f, 1.0f);
			stored = string.Empty;
		}

		/// <summary>
		/// BGMを再生.
		/// </summary>
		/// <param name="name">BGMアセットのファイル名.</param>
		/// <param name="fadeTime">フェード時間.</param>
		/// <param name="fadeOutTime">現在のBGMのフェードアウト時間.</param>
		protected void PlayBgmM(string name, bool isResume, float fadeTime, float fadeOutTime )
		{
			// Asking for the track already current does nothing, so there is no restart and no
			// fade.
			if(_currentBGM == name)
			{
				return;
			}
			string filePath = System.IO.Path.Combine(BGMAssetRoot, name + ".prefab");
			if (!AssetLoader.IsReady(filePath)) { return; }	
			GameObject resource = AssetLoader.Load<GameObject>(filePath);
			if(resource != null)
			{
				GameObject soundObj = GameObject.Instantiate(resource) as GameObject;
				soundObj.name = resource.name;
				if(soundObj != null)
				{
					// Existing controllers are gathered before the new object is parented under
					// this manager, so the new track is not faded out with them.
					BGMController[] BGMConList = GetComponentsInChildren<BGMController>();
					foreach(BGMController BGMCon in BGMConList)
					{
						BGMTimeCounter[BGMCon.name] = BGMCon.GetCurrentTime();
						// Old tracks fade over fadeOutTime while the new one starts, a cross-fade.
						// Each is destroyed 0.1 s after its fade.
						BGMCon.StopSound(0.0f, fadeOutTime);
						Destroy(BGMCon.gameObject, fadeOutTime + 0.1f);
					}
					//コンポーネントBGMControllerを検索して再生.
					soundObj.transform.parent = gameObject.transform;
					{
						BGMController BGMCon = soundObj.GetComponent<BGMController>();
						if(BGMCon != null)
						{
							_currentBGM = name;
							// Resume applies only when a time was saved under this name, otherwise
							// the track starts at 0. For example, fadeOutTime 2 passes 1 on resume
							// and 2 on a fresh start.
							if( isResume && BGMTimeCounter.ContainsKey(name) )
							{
								BGMCon.PlaySound(BGMTimeCounter[name], fadeOutTime / 2.0f, resumeFadeTime);
							}
							else
							{
								BGMCon.PlaySound(0.0f, fadeOutTime, 0.0f);
							}
						}

						// Unlike environments and SEs, child AudioSources are routed too, all to
						// the first "BGM" group.
						AudioSource[] auSources = soundObj.GetComponentsInChildren<AudioSource>();
						foreach(AudioSource s in auSources)
						{
							s.outputAudioMixerGroup = _mixer.FindMatchingGroups("BGM")[0];
						}
					}
					return;
				}
			}
		}

		/// <summary>
		/// SEの再生.
		/// </summary>
		/// <param name="name">SEの名前.</param>
		protected void PlaySeM(string name)
		{
			// The name is recorded before the asset check, so a repeat in the same frame is
			// dropped even if the first request loaded nothing.
			if(SEPlayTable.ContainsKey(name)) return;

			SEPlayTable.Add(name, true);

			string filePath = System.IO.Path.Combine(SEAssetRoot, name + ".prefab");
			if (!AssetLoader.IsReady(filePath)) { return; }					
			GameObject resource = AssetLoader.Load<GameObject>(filePath);
			if(resource != null)
			{
				PlaySeM(resource);
			}
      }

		protected void PlaySeM(GameObject resource)
		{
			GameObject soundObj = GameObject.Instantiate(resource) as GameObject;

			if(soundObj != null)
			{
				soundObj.transform.parent = gameObject.transform;

				// 旧AutoReleaseEffectは構造が異なるので対応不可
				AutoReleaseEffect[] effectCon = soundObj.GetComponents<AutoReleaseEffect>();
				foreach(AutoReleaseEffect ef in effectCon)
				{
					Common.Debug.LogErrorFormat("{0} have Battle.AutoReleaseEffect instead of AutoReleaseSE.", soundObj.name);
					ef.enabled = false;
				}

				AutoReleaseSE autoRelease = soundObj.GetComponent<AutoReleaseSE>();
				if(autoRelease == null)
				{
					Common.Debug.LogErrorFormat("{0} doesn't have AutoReleaseSE.", soundObj.name);
					// A missing AutoReleaseSE is logged as an error and added at runtime instead
					// of aborting playback.
					soundObj.AddComponent<AutoReleaseSE>();
				}

				AudioSource[] auSources = soundObj.GetComponents<AudioSource>();
				foreach(AudioSource s in auSources)
				{
					// Scaling is multiplicative: a source at 0.8 with seVolume 0.5 plays at 0.4,
					// before the SoundVolume mixer level applies.
					s.volume *= seVolume;
					s.outputAudioMixerGroup = _mixer.FindMatchingGroups("WholeSE/SE/Sound")[0];
				}
			}
		}
	}
}
