/*
 * Plays background music as an intro clip followed by a looping clip, with volume fades. PlaySound
 * schedules the intro and then the loop on the audio DSP clock, so the loop starts exactly when
 * the intro ends. StopSound and PlaySound hand fades to SetFader, and Update moves both sources'
 * volume along a linear ramp each frame, stopping playback when a fade ends at zero. Volume is the
 * ceiling, and fade positions are fractions of it.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Sound {
		/// <summary>
		/// BGM制御用クラス
		///  <para><code>初期化時に用意しておいた音量から徐々に音量を変化させていきます。</code></para>
		/// </summary>
		public class BGMController : MonoBehaviour {
			public AudioSource intro;
			public AudioSource loop;
			public float delayTime = 0;
			
			/// <summary>
			/// Fade clock in seconds. SetFader starts it at minus the delay, so the fade waits that
			/// long before it moves.
			/// </summary>
			private float lapsedTime = 0;
			private bool isFaderWorking = false;
			private float fadeStart = 0;
			protected float fadeTime = 0;
			
			private int muteTime = 1;

			public bool PlayOnStart = false;

			protected bool isPlaying = false;
			private float BGMOverwrapTime = 0.03f;

			private float fadeTo = 1;
			public float volume = 1;
			
			protected float initialDelay = 0.1f;
			
			public float Volume {
				get { return volume; }
				set { volume = value; }
			}
			
			void Awake () {
			}
			
			// Use this for initialization
			void Start () {
			}
			
			// Update is called once per frame
			void Update () {
				if(isFaderWorking) {
					lapsedTime += Time.deltaTime;

					if(lapsedTime < 0) return;

					// Linear ramp between fractions of volume. With volume 0.8, a fade from 0 to 1
					// over 2 s gives 0.8 * (0 + 0.5 / 2 * 1) = 0.2 at 0.5 s. The result is clamped
					// to the range 0 to volume.
					float value = volume * (fadeStart + lapsedTime / fadeTime * (fadeTo - fadeStart));
					if (value > volume) {
						value = volume;
					}
					
					if (value < 0) {
						value = 0;
					}
					
					intro.volume = value;
					loop.volume = value;
					
					if (fadeTime <= lapsedTime) {
						fadeTime = 0;
						lapsedTime = 0;
						
						isFaderWorking = false;
						//Mute on
						if(value == 0) {
							ImmediateStopSound();
						}				
					}
				}
			}
			
			public void PlaySound(float time = 0f, float delay = 0, float fadeTime = 0)
			{
				// Sound InitializeがPlayOnAwakeに依存しているので、強制停止しないとなにげに二重に演奏されてしまう。
				StopSound();
				// Cancels any running fade so it cannot act on the new playback.
				isFaderWorking = false;
				
				///////////////////////
				// 音楽ロード時のエラー回避。
				// 通常、C#では、ランタイム変数の初期化順に不確定要素がないが、
				// WPでは不確定要素があるようで音楽準備が終わってないのに発声しているのでは、というバグ取りかなと。
				// 再現性がないので止められない。(´；ω；｀)ブワッ
				intro.volume = loop.volume = volume;
				loop.loop = true;
				
				if (fadeTime > 0) {
					// 開始ボリューム調整
					intro.volume = loop.volume = 0;
					// fadeStart becomes 0 because loop.volume was just zeroed, so the fade runs
					// from silence up to full volume after the delay.
					SetFader(fadeTime, 1, delay);
				}
				
				///////////////////////
				// 再生時間によって処理を分ける
				if(time == 0 && intro) {
					StartCoroutine(DelayMethod(initialDelay, () => {
						// Both clips are scheduled against AudioSettings.dspTime rather than
						// started directly, so the loop begins at the intro's end without a
						// frame-timing gap. Both first wait initialDelay seconds.
						intro.PlayScheduled(AudioSettings.dspTime + delay);
						float startDelay = delay + intro.clip.length;
						
						// 再生と同時に所定の遅延後にループ再生の予約をする
						loop.PlayScheduled(AudioSettings.dspTime + startDelay);
					}));
				}
				else {
					StartCoroutine(DelayMethod(initialDelay, () => {
						// A non-zero start time skips the intro and resumes the loop from that
						// position.
						loop.time = time;
						loop.loop = true;
						loop.PlayScheduled(AudioSettings.dspTime + delay);
					}));
				}

				intro.mute = false;
				loop.mute = false;
				
				// isPlaying turns true at once, before the delayed start, and only
				// ImmediateStopSound clears it. During a fade-out, ToggleSound therefore still
				// treats the music as playing.
				isPlaying = true;
			}
			
			public void ImmediateStopSound()
			{
				intro.Stop();
				loop.Stop();
				isPlaying = false;
			}
			
			public void StopSound(float delay = 0, float fadeTime = 0)
			{
				// Any delay or fade goes through the fader, and a fade that ends at zero volume
				// calls ImmediateStopSound.
				if (delay > 0f || fadeTime > 0f) {
					SetFader(fadeTime, 0f, delay);
				} else {
					ImmediateStopSound();
				}
			}
			
			public void ToggleSound(float delay = 0, float fadeTime = 0)
			{
				if (isPlaying) {
					StopSound(delay, fadeTime);
				} else {
					PlaySound(0f, delay, fadeTime);
				}
			}
			
			public void SetFader(float fadeTime, float fadeTo, float delay = 0){
				// The start point is the loop's current volume as a fraction of volume, so a fade
				// picks up from wherever the level is now.
				fadeStart = loop.volume / volume;
				this.fadeTo = fadeTo;
				this.fadeTime = fadeTime;
				lapsedTime = -1 * delay;
				isFaderWorking = true;
			}
			
			public float GetCurrentTime()
			{
				// 流れているのはloopだから、流れている時間はloopの時間
				return loop.time;
			}
			
			public void SetCurrentTime(float t)
			{
				loop.time = t;
			}
			
			private IEnumerator DelayMethod(float waitTime, Action action)
			{
				yield return new WaitForSeconds(waitTime);
				action();
			}
		}
}
