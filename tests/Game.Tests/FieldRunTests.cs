using System;
using Data;
using Menu;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The field (issue 10): walking, stamina, encounters, area change and the town, driven by touches and taps.
	public class FieldRunTests : PlayerTests
	{
		// A new player on the field, once the start sequence (the login bonus) has given it back.
		static MenuController StartOnField()
		{
			MenuController menu = StartInMenu();
			EngineHost.Run(1f);
			Assert.True(RunUntil(() => !Find<Field.FieldManager>().Paused));
			return menu;
		}

		// The header's stamina (its label's name holds a '/', so it is no path).
		static string StaminaLabel()
		{
			foreach (UILabel label in GameObject.Find("Header(Clone)").GetComponentsInChildren<UILabel>())
			{
				if (label.name == "label:current-stamina({0}/{1})")
				{
					return label.text;
				}
			}
			return null;
		}

		// The Menu built by a reload of the scene (the old one may stay: see the report on DontDestroyOnLoad).
		static MenuController Reloaded(MenuController old)
		{
			foreach (MenuController menu in UnityEngine.Object.FindObjectsOfType<MenuController>())
			{
				if (menu != old)
				{
					return menu;
				}
			}
			return null;
		}

		// The hero's place in the user data saved on the device.
		static string SavedFieldPos()
		{
			UserLoginData saved = new UserLoginData();
			saved.LoadWithDecrypt(Saved("userData.dat"), Common.Define.UserDataCryptKey);
			return saved.UserData.FieldPos;
		}

		// A finger on the screen for a tenth of a second.
		static void Touch(float x, float y)
		{
			Player.Press(x, y);
			EngineHost.Run(0.1f);
			Player.Release();
		}

		[Fact]
		public void Walking_TapGoesAroundTheWall_DragWalksStaminaFallsAndComesBack()
		{
			MenuController menu = StartOnField();
			Field.FieldManager field = Find<Field.FieldManager>();
			Transform hero = field.player.transform;
			Vector3 start = hero.position;

			Touch(320f, 700f);		// a tap beyond the wall north of the start
			for (float t = 0f; t < 3f; t += EngineHost.FrameTime)
			{
				EngineHost.Step();
				Assert.False(field.IsHitMapMask(hero.position));
			}
			Vector3 end = hero.position;
			Assert.True(end.z > 1.6f, "not beyond the wall: " + end);
			Assert.Contains(true, Array.ConvertAll(new float[] { 0.25f, 0.5f, 0.75f }, k => field.IsHitMapMask(Vector3.Lerp(start, end, k))));
			Assert.Equal(field.GetImagePos(end).ToString(), menu.UserData.FieldPos);
			double stamina = menu.UserData.Stamina;
			Assert.True(stamina < 20);
			Assert.Equal(Mathf.CeilToInt((float)stamina) + "/20", StaminaLabel());

			menu.UserData.StaminaUpdateTime -= 20000;		// 20 s of the device's clock
			EngineHost.Step();
			Assert.Equal(stamina + 1, menu.UserData.Stamina, 3);

			Player.Press(320f, 568f);		// the virtual pad: drag up, hold
			EngineHost.Run(0.1f);
			Player.Press(320f, 668f);
			EngineHost.Run(4f);
			Player.Release();
			Assert.True(hero.position.z > end.z + 5f, end + " " + hero.position);
			Assert.Equal(0, menu.UserData.Stamina);
			Assert.Equal(1, PlayerPrefs.GetInt("StaminaZero"));
		}
		// Where a point of the field shows on the screen (the field camera).
		static Vector3 OnScreen(Vector3 world)
		{
			return Camera.main.WorldToScreenPoint(world);
		}
	}
}
