// Stands in for UnityEngine.AudioClip, AudioSource, AudioSettings and UnityEngine.Audio.AudioMixer(Group): playback state on the simulated clock, no sound (a group knows its mixer, whose parameters the game sets).
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Length in seconds; a blank placeholder clip lasts 0 seconds.
		public float length { get; set; }
	}

	public static class AudioSettings
	{
		// The audio clock: the simulated time of the frames run so far (not scaled by Time.timeScale).
		public static double dspTime { get { return Time.realtimeSinceStartup; } }
	}

	public class AudioSource : Behaviour
	{
		bool playing;
		double startDsp;
		float startOffset;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		float Length { get { return clip != null ? clip.length : 0f; } }

		// Seconds played since the start (negative while a scheduled start is ahead).
		double Elapsed { get { return AudioSettings.dspTime - startDsp + startOffset; } }

		public bool isPlaying
		{
			get { return playing && clip != null && (loop || Elapsed < Length); }
		}

		public float time
		{
			get
			{
				if (!isPlaying || Elapsed < 0)
					return startOffset;
				double t = Elapsed;
				return (float)(loop && Length > 0f ? t % Length : t);
			}
			set
			{
				startOffset = value;
				startDsp = playing ? System.Math.Max(startDsp, AudioSettings.dspTime) : startDsp;
			}
		}

		void Awake()
		{
			if (playOnAwake && clip != null)
				Play();
		}

		public void Play()
		{
			PlayScheduled(AudioSettings.dspTime);
		}

		public void PlayDelayed(float delay)
		{
			PlayScheduled(AudioSettings.dspTime + delay);
		}

		public void PlayScheduled(double dspStartTime)
		{
			playing = true;
			startDsp = dspStartTime;
		}

		public void Stop()
		{
			playing = false;
			startOffset = 0f;
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; internal set; }
	}

	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		readonly Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();

		public bool SetFloat(string name, float value)
		{
			parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return parameters.TryGetValue(name, out value);
		}

		// The mixer's groups are not described anywhere: the group at a path exists once asked for.
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			if (!groups.TryGetValue(subPath, out AudioMixerGroup group))
			{
				group = new AudioMixerGroup();
				group.name = subPath.Substring(subPath.LastIndexOf('/') + 1);
				group.audioMixer = this;
				groups[subPath] = group;
			}
			return new AudioMixerGroup[] { group };
		}
	}
}
