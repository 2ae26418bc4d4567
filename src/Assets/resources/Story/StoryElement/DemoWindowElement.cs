/*
 * Drives a dialogue window from story commands. SolveCommand turns shorthand keys into duration
 * and vertical-align attributes. ReceiveEvent first moves the window if a vertical position is
 * given, then handles the first of show, hide, icon or shake. Show and hide play the "Visible"
 * tweens and the icon event swaps between a texture and an atlas sprite. Each event ends with
 * Next, either at once or after DelayNext for the tween or shake time.
 */
using UnityEngine;

namespace Demo
{
	public class DemoWindowElement : StoryElement 
	{
		public Util.AnimationDriver driver;
		public UITexture iconTexture;
		public UISprite iconSpirte;
		public float defaultDisplayTime = 0.15f;
		public float defaultDisappearTime = 0.15f;

		private void Awake()
		{
			
		}

		/// <summary>
		/// Hides both icon objects, snaps the Visible tweens to hidden in zero time, and recentres
		/// the window.
		/// </summary>
		public override void OnInit()
		{
			//アイコン画像を使用しない場合、オブジェクトを非アクティブにさせておく。
			//（リソースの二重ロードを防止）
			if (iconSpirte)
			{
				iconSpirte.gameObject.SetActive(false);
			}

			if (iconTexture)
			{
				iconTexture.gameObject.SetActive(false);
			}

			//消えた位置に移動させておく。
			if (driver)
			{
				driver.PlayTweens("Visible", 0f, false);
				driver.gameObject.transform.localPosition = Vector3.zero;
			}
		}

		/// <summary>
		/// A command with none of the four event keys only advances.
		/// </summary>
		public override void ReceiveEvent(ScriptCommand cmd)
		{
			currentState = State.Active;

			SolveCommand(cmd);

			if (cmd.Attr.HasKey("vertical-align"))
			{
				SetAlign(cmd);
			}

			if (cmd.Attr.HasKey("show"))
			{
				EventShow(cmd);
			}
			else if (cmd.Attr.HasKey("hide"))
			{
				EventHide(cmd);
			}
			else if (cmd.Attr.HasKey("icon"))
			{
				EventIcon(cmd);
			}
			else if (cmd.Attr.HasKey("shake"))
			{
				EventShake(cmd);
			}
			else
			{
				Next();
			}
		}

		/// <summary>
		/// Later checks win, so normal overrides slow, slow overrides fast, and fast overrides
		/// instant. The top, center and bottom keys become 80%, 50% and 20% strings.
		/// </summary>
		protected void SolveCommand(ScriptCommand cmd)
		{
			if (cmd.HasKey("instant"))
			{
				cmd.Attr.Set("duration", "instant");
			}
			
			if (cmd.HasKey("fast"))
			{
				cmd.Attr.Set("duration", "fast");
			}
			
			if (cmd.HasKey("slow"))
			{
				cmd.Attr.Set("duration", "slow");
			}
			
			if (cmd.HasKey("normal"))
			{
				cmd.Attr.Set("duration", "normal");
			}

			if (cmd.HasKey("top"))
			{
				cmd.Attr.Set("vertical-align", "80%");
			}

			if (cmd.HasKey("center"))
			{
				cmd.Attr.Set("vertical-align", "50%");
			}
			
			if (cmd.HasKey("bottom"))
			{
				cmd.Attr.Set("vertical-align", "20%");
			}
		}

		protected void SetAlign(ScriptCommand cmd)
		{
			float valign = cmd.Attr.GetValueFloat("vertical-align");
			SetAlign(valign);
		}

		/// <summary>
		/// Converts a fraction of the screen height in UI units into a y offset from the centre.
		/// For example, a height of 1000 with valign 0.8 gives y = 800 - 500 = 300, and 0.5 gives
		/// 0.
		/// </summary>
		protected void SetAlign(float valign)
		{
			UIPanel panel = GetPlayer().panel;
			float height = panel.root.GetPixelSizeAdjustment(Screen.height) * Screen.height;

			driver.gameObject.transform.localPosition = new Vector3(0, height * valign - height / 2, 0);
		}

		protected void EventShake(ScriptCommand cmd)
		{
			// The defaults are 0.25 s and an amount of 100.
			float duration = cmd.Attr.HasKey ("duration") ? cmd.Attr.GetValueFloat ("duration") : 0.25f;
			float amount = cmd.Attr.HasKey("amount")?cmd.Attr.GetValueFloat("amount"):100f;

			ActionShake (duration, amount);
			
			// A zero duration advances at once. Otherwise the story waits until the shake has
			// finished.
			if (duration == 0)
			{
				Next();
			}
			else
			{
				DelayNext(duration);
			}
		}

		public void ActionShake()
		{
			ActionShake (0.25f);
		}

		public void ActionShake(float duration)
		{
			ActionShake (duration, 100f);
		}

		/// <summary>
		/// Shakes the window object. The value 20 is passed on as it stands.
		/// </summary>
		public void ActionShake(float duration, float amount)
		{
			GameObject tmp = driver.gameObject;

			if(tmp != null)
			{
				Util.AnimateGameObject.Shake (tmp, duration, amount, 20);
			}
		}

		protected void EventIcon(ScriptCommand cmd)
		{
			string img = cmd.Attr.GetValue("img");
			
			if (img == string.Empty)
			{
				Next();
				return;
			}

			//キャラ画像
			if (img.StartsWith("~"))
			{
				// "~Name/Face" becomes the path Character/Name/Icon/Face.png.
				img = img.TrimStart("~".ToCharArray());
				string[] tmp = img.Split("/".ToCharArray());
				
				// Anything other than exactly two parts advances with the icon unchanged.
				if (tmp.Length != 2)
				{
					Next();
					return;
				}
				
				string path = "Character/" + tmp[0] + "/Icon/" + tmp[1] + ".png";
				
				Texture texture = AssetLoader.Load<Texture>(path);
				
				// A loaded texture shows the texture object and hides the sprite. If loading
				// fails, both icon objects stay as they were.
				if (texture)
				{
					if (iconSpirte)
					{
						iconSpirte.gameObject.SetActive(false);
					}

					if (iconTexture)
					{
						iconTexture.gameObject.SetActive(true);
					}

					if (iconTexture)
					{
						iconTexture.mainTexture = texture;
					}
				}
			}
			else
			{	//共通画像
				// Shared icons come from the sprite settings table and the player's atlas. A
				// missing entry or atlas changes nothing.
				Table.SpriteSettings sprite = Table.TableManager.GetSpriteSetting(img);
				
				if (sprite != null)
				{
					UIAtlas atlas = GetPlayer().GetAtlas(sprite.Atlas);
					
					if (atlas != null)
					{
						if (iconSpirte)
						{
							iconSpirte.gameObject.SetActive(true);
						}
						
						if (iconTexture)
						{
							iconTexture.gameObject.SetActive(false);
						}

						if (iconSpirte)
						{
							iconSpirte.atlas = atlas;
							iconSpirte.spriteName = sprite.BaseSprite;
						}
					}
				}
			}
			
			// Icon changes are instant, so the story always advances here.
			Next();
		}

		public void EventShow(ScriptCommand cmd)
		{
			// Without a duration attribute, showing takes defaultDisplayTime, and a zero time
			// advances immediately.
			float time = cmd.Attr.HasKey("duration") ? cmd.Attr.GetValueFloat("duration") : defaultDisplayTime;

			if (driver)
			{
				driver.PlayTweens("Visible", time, true);
			}
			
			if (time == 0)
			{
				Next();
			}
			else
			{
				DelayNext(time);
			}
		}
		
		public void EventHide(ScriptCommand cmd)
		{
			float time = cmd.Attr.HasKey("duration") ? cmd.Attr.GetValueFloat("duration") : defaultDisappearTime;

			if (driver)
			{
				driver.PlayTweens("Visible", time, false);
			}
			
			if (time == 0)
			{
				Next();
			}
			else
			{
				DelayNext(time);
			}
		}
	}
}
