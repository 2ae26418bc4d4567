/*
 * Plays several looping ambient AudioSource layers together at one shared volume, with fades. When
 * _autoPlay is set, Awake marks a pending start that the first Update performs. PlaySound starts
 * every layer and fades in over _fadeTime when it is positive, and StopSound fades out. Update
 * drives the fader and stops all layers when a fade ends at or below zero. _currentVolume records
 * the last volume applied and is the starting point for each new fade.
 */
using UnityEngine;

namespace Sound {
		public class EnvironmentsController : MonoBehaviour
		{
				public AudioSource[] _soundLayer;
				
				protected bool _isPlaying = false;
				
				protected bool _isFaderWorking = false;
				protected float _lapsedTime = 0;
		
				public bool _autoPlay = false;
				protected bool _willStart = false;
				
				protected float _fadeStart = 0;
				protected float _fadeTo = 0;
				
				
				
				/// <summary>
				/// Default fade length for PlaySound, and for StopSound when it is given -1.
				/// SetFader overwrites it, so an explicit fade time passed to StopSound becomes the
				/// default afterwards.
				/// </summary>
				public float _fadeTime = 1;
				
				protected float _currentVolume = 1;
				public float _volume = 1;
				public float Volume {
					get { return _volume; }
					set {
						// Applies the new level to every layer at once. A running fade recomputes
						// from the new _volume on its next frame.
						_volume = value;
						this.SetVolume(_volume);
					}
				}
				
				#region Use this for initialization
				void Awake ()
				{
					_currentVolume = _volume;
					if (this._autoPlay)
					{
						this._willStart = true;
					}
				}
				
				// Use this for initialization
				void Start () {
				}
				
				// Update is called once per frame
				void Update () {
					if (_willStart) {
						_willStart = false;
						PlaySound(0f);
					}
					if(_isFaderWorking) {
						_lapsedTime += Time.deltaTime;
						
						if(_lapsedTime < 0) return;
		
						// Same linear ramp as the music fader. With _volume 1, _currentVolume 0.5
						// and StopSound(0, 2), _fadeStart is 0.5, and at 1 s the level is 0.5 +
						// 0.5 * -0.5 = 0.25.
						float value = (float)(_volume * (_fadeStart + _lapsedTime / _fadeTime * (_fadeTo - _fadeStart)));
						
						if (value > _volume) {
							value = _volume;
						}
						
						if (value < 0) {
							value = 0;
						}
						
						SetVolume(value);
						
						if (_fadeTime <= _lapsedTime) {
							_lapsedTime = 0;
							_isFaderWorking = false;
							
							//Mute on
							if (value <= 0) {
								ImmediateStopSound();
							}				
						}
					}
				}
				#endregion
				
				#region Protected methods
				protected void SetVolume(float vol)
				{
					foreach(var source in _soundLayer) {
						// Empty or destroyed entries in _soundLayer are skipped.
						if(source) {
							source.volume = vol;
						}
					}
					
					_currentVolume = vol;
				}
				
				#endregion
		
				#region Public methods
				public void PlaySound(float delay = 0f)
				{
					ImmediateStopSound();
					
					// 音量調整
					SetVolume(_fadeTime > 0 ? 0 : _volume);	// フェードインするなら0、そうでもなければ最大音量を指定する
					
					foreach(var source in _soundLayer) {
						if(source) {
							source.loop = true;
							source.PlayDelayed(delay);
						}
					}
					
					if (_fadeTime > 0) {
						SetFader(_fadeTime, 1f, delay);
					}
					
					_isPlaying = true;
				}
				
				public void ImmediateStopSound()
				{
					foreach(var source in _soundLayer) {
						if(source) {
							source.Stop();
						}
					}
					
					_isPlaying = false;
				}
				
				public void StopSound(float delay = 0, float fadeTime = -1f)
				{
					// Any value of -1 or below means the stored _fadeTime is used.
					if(fadeTime <= -1)
						fadeTime = _fadeTime;

					if (delay > 0f || fadeTime > 0f) {
						SetFader(fadeTime, 0f, delay);
					} else {
						ImmediateStopSound();
					}
				}
				
				public void ToggleSound(float delay = 0)
				{
					if (_isPlaying) {
						StopSound(delay, -1f);
					} else {
						PlaySound(delay);
					}
				}
				
				public void SetFader(float fadeTime, float fadeTo, float delay = 0)
				{
					_fadeStart = _currentVolume / _volume;
					this._fadeTo = fadeTo;
					this._fadeTime = fadeTime;
					_lapsedTime = -1 * delay;
					_isFaderWorking = true;
				}
				#endregion
		}
}
