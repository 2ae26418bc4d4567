// Stands in for UnityEngine.Animator and AnimatorStateInfo: remembers parameters, triggers and the state played; animates nothing.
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

	// The controller graph and its clips are not available, so a state has no length: it has run to its end
	// (normalizedTime 1) as soon as it is entered, and no transition is ever in progress.
	public class Animator : Behaviour
	{
		// Parameter values kept outside the fields: a clone starts with none, as a new Animator does.
		static readonly ConditionalWeakTable<Animator, Dictionary<string, object>> parameterTable = new ConditionalWeakTable<Animator, Dictionary<string, object>>();

		Dictionary<string, object> parameters
		{
			get { return parameterTable.GetValue(this, a => new Dictionary<string, object>()); }
		}

		string stateName = "";
		float startNormalizedTime;
		bool stopped;

		public float speed { get; set; } = 1f;

		public void SetTrigger(string name) { parameters[name] = true; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool b && b; }
		public void SetFloat(string name, float value) { parameters[name] = value; }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			this.stateName = stateName;
			startNormalizedTime = normalizedTime;
			stopped = false;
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
			info.normalizedTime = stopped || speed == 0f ? startNormalizedTime : Mathf.Max(startNormalizedTime, 1f);
			return info;
		}
	}
}
