// Stand-in for spine-unity's SkeletonAnimation (with Spine.AnimationState and Spine.Skeleton): keeps the animation and colour the game sets, draws nothing.
using UnityEngine;

namespace Spine
{
	public class AnimationState
	{
		public string AnimationName { get; internal set; }
		public bool Loop { get; internal set; }
	}

	public class Skeleton
	{
		public float r = 1f, g = 1f, b = 1f, a = 1f;
	}
}

public class SkeletonAnimation : MonoBehaviour
{
	public string animationName;
	public bool loop;
	public Spine.AnimationState state;
	public Spine.Skeleton skeleton;

	public string AnimationName
	{
		get { return state.AnimationName; }
		set
		{
			animationName = value;
			state.AnimationName = value;
			state.Loop = loop;
		}
	}

	void Awake()
	{
		Reset();
	}

	// スケルトンと状態を作り直し, 設定されたアニメーションを最初から再生する.
	public void Reset()
	{
		skeleton = new Spine.Skeleton();
		state = new Spine.AnimationState();
		AnimationName = animationName;
	}
}
