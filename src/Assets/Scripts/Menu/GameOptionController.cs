/*
 * Shows and edits local options stored in PlayerPrefs. Each property writes its backing field and
 * refreshes its label, and Reload copies the stored values into those properties. The Nudge and
 * Toggle handlers write PlayerPrefs first, then update the property and have SoundManager re-read
 * the volumes. Changing the resolution saves the new height and reloads the Title scene.
 */
using UnityEngine;
using Common;
using System;
using Data;
using UnityEngine.SceneManagement;

namespace Menu
{
	public class GameOptionController : SubMenuController
	{
		/// <summary>
		/// The enum values are the heights stored under ScreenResolutionHeight, and the label shows
		/// the enum name, Low or High.
		/// </summary>
		protected enum ResolutionType { Low = 640, High = 1280 };

		public UIInput InputName;

		public UILabel bgmLabel;
		public UILabel seLabel;
		public UILabel voiceLabel;
		public UILabel muteLabel;
		public UILabel resolutionLabel;

		private int bgm = 100;
		private int se = 100;
		private int voice = 100;
		private bool mute = false;
		private ResolutionType resolution = ResolutionType.High;

		protected int BGM
		{
			get { return bgm; }
			set
			{
				bgm = value;
				if (bgmLabel != null)
				{
					bgmLabel.text = bgm+"%";
				}
			}
		}

		protected int SE
		{
			get { return se; }
			set
			{
				se = value;
				if (seLabel != null)
				{
					seLabel.text = se + "%";
				}
			}
		}

		protected int Voice
		{
			get { return voice; }
			set
			{
				voice = value;
				if (voiceLabel != null)
				{
					voiceLabel.text = voice + "%";
				}
			}
		}

		protected bool Mute
		{
			get { return mute; }
			set
			{
				mute = value;
				if (muteLabel != null)
				{
					muteLabel.text = mute ? "On":"Off";
				}
			}
		}

		protected ResolutionType Resolution
		{
			get { return resolution; }
			set
			{
				resolution = value;
				if (resolutionLabel != null)
				{
					resolutionLabel.text = resolution.ToString();
				}
			}
		}

		public override void Init(SubMenuParam param)
		{
			if (InputName != null)
			{
				InputName.value = InputName.defaultText = menuController.LoginData.UserData.UserName;
			}

			Reload();
		}

		public void Reload()
		{
			// A stored number other than 640 or 1280 still casts to the enum, and ToString then
			// shows the bare number on the label.
			Resolution = (ResolutionType)PlayerPrefs.GetInt("ScreenResolutionHeight", (int)ResolutionType.High);
			BGM = PlayerPrefs.GetInt("SoundBGM", 100);
			SE = PlayerPrefs.GetInt("SoundSE", 100);
			Voice = PlayerPrefs.GetInt("SoundVoice", 100);
			// Mute is stored as 1 for on; 0 and every other value read as off.
			Mute = PlayerPrefs.GetInt("SoundMute", 0) == 1;
		}

		string[] voiceSounds = new string[]
		{
			"VO_Heroine_Damage02", 
			"VO_hnowA_Attack02", 
			"VO_R_Pinyo_Attack",
			"VO_Hero_Attack03",
			"VO_Heroine_Attack04",
		};
		public void NudgeBGM(string op)
		{
			BGM = NudgeVal("SoundBGM", op);
			Sound.SoundManager.SetVolumeFromPref();
			Sound.SoundManager.PlaySE("GS_Tick_High02");
		}

		public void NudgeSE(string op)
		{
			SE = NudgeVal("SoundSE", op);
			Sound.SoundManager.SetVolumeFromPref();
			Sound.SoundManager.PlaySE("DM_Hit_M");
		}

		public void NudgeVoice(string op)
		{
			Voice = NudgeVal("SoundVoice", op);
			Sound.SoundManager.SetVolumeFromPref();
			// Random.Range with int arguments excludes the upper bound, so the index always stays
			// inside voiceSounds.
			Sound.SoundManager.PlaySE(voiceSounds[UnityEngine.Random.Range(0, voiceSounds.Length)]);
		}

		/// <summary>
		/// Steps the stored value by d, negated only when op is exactly "Minus", and clamps the
		/// result to 0..100. For example, 95 plus 10 stores 100 and 5 minus 10 stores 0; any other
		/// op steps up.
		/// </summary>
		public int NudgeVal(string key, string op, int d = 10)
		{
			if (op == "Minus")
			{
				d *= -1;
			}

			// The value is read from PlayerPrefs rather than from the field, so the saved value is
			// what gets stepped.
			var cur = PlayerPrefs.GetInt(key, 100);
			var v = Mathf.Clamp(cur + d, 0, 100);
			PlayerPrefs.SetInt(key, v);
			PlayerPrefs.Save();

			return v;
		}

		public void ToggleMute()
		{
			var isMuted = PlayerPrefs.GetInt("SoundMute", 0) == 1;
			var willMute = !isMuted;

			PlayerPrefs.SetInt("SoundMute", willMute ? 1 : 0);
			PlayerPrefs.Save();
			Mute = willMute;

			Sound.SoundManager.SetVolumeFromPref();
		}

		public void ToggleResolution()
		{
			menuController.ShowYesNoDialog(string.Empty, "Are you sure that you change the display resolution?", "YES", "NO")
				.AttachYesEvent(
					(sender) => 
					{
						var cur = (ResolutionType)PlayerPrefs.GetInt("ScreenResolutionHeight", (int)ResolutionType.High);
						// Flips between the two heights; any stored value other than High becomes
						// High.
						var next = cur == ResolutionType.High ? ResolutionType.Low : ResolutionType.High;

						// The new height is saved before the scene load, so it is already in
						// PlayerPrefs when Title loads.
						PlayerPrefs.SetInt("ScreenResolutionHeight", (int)next);
						PlayerPrefs.Save();
						Resolution = next;

						LoadingController.LoadLevel("Title", LoadingController.LoadingOption.AutoLoad);
					}
				);
		}
	}
}
