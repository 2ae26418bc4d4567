// Stand-in for AfterEffectAnimation (the After Effects to Unity importer's player): counts frames on the simulated clock, draws nothing.
using System;
using UnityEngine;

public class AfterEffectAnimation : MonoBehaviour
{
	public int totalFrames = 30;
	public float frameRate = 30f;
	public int currentFrame;
	public Action OnAnimationComplete;

	bool playing;
	float time;

	public void Play()
	{
		time = currentFrame / frameRate;
		playing = true;
	}

	public void Stop()
	{
		playing = false;
	}

	// アニメーションデータが変わった: 先頭フレームに戻す.
	public void OnAnimationDataChange()
	{
		currentFrame = 0;
		time = 0f;
	}

	void Update()
	{
		if (!playing)
		{
			return;
		}
		time += Time.deltaTime;
		currentFrame = Math.Min((int)(time * frameRate), totalFrames - 1);
		if (time * frameRate >= totalFrames)
		{
			playing = false;
			if (OnAnimationComplete != null)
			{
				OnAnimationComplete();
			}
		}
	}
}
