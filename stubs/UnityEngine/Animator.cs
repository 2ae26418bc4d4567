// Stands in for UnityEngine.Animator and AnimatorStateInfo: remembers parameters, triggers and the state played; animates nothing.
// The controller graph and its clips are not available; a plain prefab may give them in their plainest form:
//   component Animator
//     states:
//       -
//         name: Open          the state (Play/CrossFade by this name)
//         trigger: ToOpen     SetTrigger(trigger) enters it (optional)
//         length: 0.5         seconds; normalizedTime runs from 0 to 1 over it (0: at its end at once)
//         events:             the clip's animation events: at `time` seconds, `function` is sent to the object's
//           -                 MonoBehaviours, as Unity does
//             time: 0.5
//             function: EndAnimation
// The first state is the default state, entered when the Animator is enabled. A state not listed has no length.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string name;

		public float normalizedTime { get; internal set; }

		public bool IsName(string name)
		{
			return this.name == name;
		}
	}

	public class Animator : Behaviour
	{
		[Serializable]
		public class State
		{
			public string name;
			public string trigger;
			public float length;
			public Event[] events = new Event[0];
		}

		[Serializable]
		public class Event
		{
			public float time;
			public string function;
		}

		// Parameter values kept outside the fields: a clone starts with none, as a new Animator does.
		static readonly ConditionalWeakTable<Animator, Dictionary<string, object>> parameterTable = new ConditionalWeakTable<Animator, Dictionary<string, object>>();
		// Animators whose state has time to run or events to send; advanced once a frame.
		static readonly List<Animator> s_playing = new List<Animator>();

		[SerializeField]
		State[] states = new State[0];

		Dictionary<string, object> parameters
		{
			get { return parameterTable.GetValue(this, a => new Dictionary<string, object>()); }
		}

		string stateName = "";
		State state;
		float time;
		float startNormalizedTime;
		bool stopped;

		public float speed { get; set; } = 1f;

		public void SetTrigger(string name)
		{
			parameters[name] = true;
			State next = Array.Find(states, s => s.trigger == name);
			if (next != null)
			{
				Play(next.name, -1, 0f);
			}
		}

		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool b && b; }
		public void SetFloat(string name, float value) { parameters[name] = value; }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			this.stateName = stateName;
			startNormalizedTime = normalizedTime;
			stopped = false;
			state = Array.Find(states, s => s.name == stateName);
			time = state == null ? 0f : normalizedTime * state.length;
			if (state != null && !s_playing.Contains(this))
			{
				s_playing.Add(this);
			}
		}

		public void CrossFade(string stateName, float transitionDuration)
		{
			Play(stateName, -1, 0f);
		}

		public void Stop()
		{
			stopped = true;
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.name = stateName;
			if (state != null && state.length > 0f)
			{
				info.normalizedTime = Math.Min(time / state.length, 1f);
			}
			else
			{
				info.normalizedTime = stopped || speed == 0f ? startNormalizedTime : Mathf.Max(startNormalizedTime, 1f);
			}
			return info;
		}

		void OnEnable()
		{
			if (states.Length > 0)
			{
				Play(states[0].name, -1, 0f);
			}
		}

		// One frame of the playing states: time runs on and the events it passes are sent.
		internal static void Advance(float deltaTime)
		{
			foreach (Animator a in s_playing.ToArray())
			{
				if (a.m_destroyed || a.gameObject == null || !a.gameObject.activeInHierarchy || !a.m_enabled)
				{
					s_playing.Remove(a);
					continue;
				}
				if (a.stopped || a.state == null)
				{
					continue;
				}
				State s = a.state;
				float from = a.time;
				a.time = Math.Min(from + deltaTime * a.speed, s.length);
				foreach (Event e in s.events)
				{
					if (a.state != s)
					{
						break;
					}
					if (e.time >= from && (e.time < a.time || a.time >= s.length && e.time <= a.time))
					{
						a.gameObject.SendMessage(e.function, null, SendMessageOptions.DontRequireReceiver);
					}
				}
				if (a.state == s && a.time >= s.length)
				{
					s_playing.Remove(a);
				}
			}
		}
	}
}
