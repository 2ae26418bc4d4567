/*
 * Keeps the menu header in step with the user data. Once Init has set menuController, Update calls
 * UpdateUI every frame to refresh level, experience, stamina, battle stamina, crystals, gold,
 * friend points and name. crystalValue and goldValue hold the last amounts shown, so a change can
 * be detected and a sound played. UpdateGold starts a two-second count toward the new gold total,
 * which later frames advance.
 */
using UnityEngine;
using Common;
using Data;

namespace Menu
{
	public class HeaderController : SubMenuController
	{
		public GameObject plusFX;
		public GameObject minusFX;
		public UISprite expValueSprite;
		public UISprite staminaValueSprite;
		protected int crystalValue = 0;
		protected long goldValue = 0L;
		public UISprite[] battleStaminaIcons;
		protected string _userName = string.Empty;
		public string UserName
		{
			get { return _userName; }
			set
			{
				_userName = value;
				SetText("user-name", _userName);
			}
		}

		private float elapsedTimeGold = 0f;
		private float elapsedTimeCrystal = 0f;
		/// <summary>
		/// Length in seconds of the gold count animation started by UpdateGold.
		/// </summary>
		protected float goldTransitionTime = 2.0f;

		public void Init(MenuController menu)
		{
			menuController = menu;
			UpdateUI();
		}

		private void Update()
		{
			if (menuController != null)
			{
				UpdateUI();
			}
		}

		public void UpdateGold()
		{
			// Arms the gold count animation; each later Update frame advances it until the
			// remaining time reaches zero.
			elapsedTimeGold = goldTransitionTime;
			UpdateUIGold(true);
		}

		public void UpdateCrystal()
		{
			elapsedTimeCrystal = goldTransitionTime;
			UpdateUICrystal(true);
		}

		public void UpdateAll()
		{
			UpdateUI();
		}

		protected void UpdateUI()
		{
			UpdateUIUserLv();
			UpdateUIStamina();
			UpdateUIExp();
			UpdateUICrystal(false);
			UpdateUIGold(false);
			UpdateUIFP();
			UserName = menuController.LoginData.UserData.UserName;
		}

		protected UserData GetUserData()
		{
			// Substitutes an empty UserData when none is loaded, so the methods below read default
			// values instead of null.
			UserData userData = menuController.LoginData.UserData;
			if (userData == null)
			{
				userData = new UserData();
			}
			return userData;
		}

		protected void UpdateUIUserLv()
		{
			UserData userData = GetUserData();
			if (userData == null)
			{
				return;
			}
			SetText("rank", userData.UserLevel);
			Table.UserRankData rank = Table.TableManager.GetUserRankData(userData.UserLevel.ToString());
			int totalExp = rank.GetTotalExp();
			int nextExp = rank.GetNextExp();
			// Experience is measured within the current rank. For example, a rank starting at 1000
			// total exp with 500 to the next rank and a user exp of 1200 gives exp 200, a fill of
			// 0.4 and 300 remaining.
			int exp = userData.UserExp - totalExp;
			expValueSprite.fillAmount = (float)exp / (float)nextExp;
			int nextRestExp = nextExp - exp;
			// An overshoot past the next rank shows 0 remaining instead of a negative number.
			if (nextRestExp <= 0)
				nextRestExp = 0;

			SetText("exp-rest", string.Format("{0}", nextRestExp.ToString()));
		}

		protected void UpdateUIStamina()
		{
			UserData userData = GetUserData();
			if (userData == null)
			{
				return;
			}
			SetText("current-stamina", Mathf.CeilToInt((float)userData.Stamina), (int)userData.StaminaMax);
			staminaValueSprite.fillAmount = (float)userData.Stamina / (float)userData.StaminaMax;
			// The remaining recovery time is in milliseconds; integer division turns it into whole
			// seconds.
			int time = (int)(menuController.userDataController.staminaRecoverTimeRamained / 1000L);
			if (time > 0)
			{
				if (time < 3600) // less than 1 hour.
				{
					// Under an hour the time shows as m:ss, for example 125 s as 2:05; longer
					// times show as h:mm:ss, for example 3725 s as 1:02:05.
					SetText("stamina-time", string.Format("{0}:{1:D2}", time / 60, time % 60));
				}
				else
				{
					SetText("stamina-time", string.Format("{0}:{1:D2}:{2:D2}", time / 3600, (time % 3600) / 60, time % 60));
				}
			}
			else
			{
				SetText("stamina-time", "0:00");
			}

			int bStam = menuController.UserData.BattleStamina;
			// Battle stamina is estimated locally as one extra point for each full 30 minutes past
			// BSUpdateTime. For example, 65 minutes adds 2, while exactly 30 minutes adds nothing
			// because the comparison is strict.
			long nowDiff = Util.Time.GetUnixTimeMilliseconds(System.DateTime.Now) - menuController.UserData.BSUpdateTime;
			while (nowDiff > 1800000) // 1800000 = 30min * 60sec * 1000msec
			{
				nowDiff -= 1800000;
				bStam += 1;
			}
			// There are five icons: the first bStam icons are active and the rest disabled, and
			// any value of 5 or more lights all five.
			for (int i = 0; i < 5; i++)
			{
				if (bStam > i)
					battleStaminaIcons[i].spriteName = "battle-stamina-coin#active";
				else
					battleStaminaIcons[i].spriteName = "battle-stamina-coin#disabled";
			}
		}

		protected void UpdateUIExp()
		{
			UserData userData = GetUserData();
			if (userData == null)
			{
				return;
			}
			Table.UserRankData rank = Table.TableManager.GetUserRankData(userData.UserLevel.ToString());
			if (rank != null)
			{
				expValueSprite.fillAmount = (float)(userData.UserExp - rank.GetTotalExp()) / (float)rank.GetNextExp();
			}
		}

		protected void UpdateUICrystal(bool playFX)
		{
			UserData userData = GetUserData();
			if (userData == null)
			{
				return;
			}
			int crystal = userData.CrystalTotal;
			{
				// The sound plays only when playFX is set and the total differs from the last
				// value shown; the label is rewritten every call.
				if (crystal != crystalValue)
				{
					if (playFX)
					{
						Sound.SoundManager.PlaySE("GS_Crystal_Get");
					}
				}
				SetText("crystal", crystal);
				crystalValue = crystal;
			}
		}

		protected void UpdateUIGold(bool playFX)
		{
			UserData userData = GetUserData();
			if (userData == null)
			{
				return;
			}
			long gold = userData.Gold;

			if (elapsedTimeGold > 0f)
			{
				float dt = Time.deltaTime;
				long old = goldValue;
				long diff = userData.Gold - goldValue;
				// Each frame moves the shown gold by the fraction dt/remaining of the gap. For
				// example, a gap of 1000 with 2 s left and a dt of 0.5 adds 250; the step is
				// truncated to int.
				gold = (long)(goldValue + (int)(diff * (dt / elapsedTimeGold)));

				elapsedTimeGold -= dt;
				// When the time runs out, the exact total is shown and the finish sound plays;
				// frames before that play the tick sound only if the shown value changed.
				if (elapsedTimeGold <= 0f)
				{
					elapsedTimeGold = 0f;
					gold = userData.Gold;
					Sound.SoundManager.PlaySE("GS_Gold_Get");
				}
				else if (old != gold)
				{
					Sound.SoundManager.PlaySE("GS_Gold_Count");
				}
			}
			else if(gold != goldValue)
			{
				if (playFX)
				{
					Sound.SoundManager.PlaySE("GS_Gold_Get");
				}
			}
			SetText("current-gold", gold);
			goldValue = gold;
		}

		protected void UpdateUIFP()
		{
			UserData userData = GetUserData();
			if (userData == null)
			{
				return;
			}
			SetText("fp", userData.FriendPoint);
		}

		public void OpenShop()
		{
			menuController.PushPanel(MenuController.UIPanelType.CrystalShop);
		}
	}
}
