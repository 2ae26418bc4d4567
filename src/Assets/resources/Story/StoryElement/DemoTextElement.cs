/*
 * Plays one text command at a time, typewriter style. ReceiveEvent turns shorthand keys into
 * attributes, then clears, skips or pushes the text. ParseSubScript splits pushed text into
 * plain-text runs and bracketed sub-commands and appends the characters to textBuffer. Each frame,
 * Update moves characters from textBuffer into displayText at the current speed, and it takes the
 * next sub-command only after the previous run is fully sent. Taps switch Waiting to Next, or Next
 * to Skip, which flushes text up to the next wait marker. When the buffer and the queue are both
 * empty, the element calls Next to hand control back to the story.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Demo
{
	public class DemoTextElement : StoryElement
	{
		public UILabel uiLabel;
		public Color textColor = new Color(0.24705882f, 0.14117648f, 0.0627451f);
		public Color keywordColor = new Color(0.9882353f, 0.3019608f, 0.21176471f);
		public Color infoColor = new Color(0.25882354f, 0.6039216f, 0.9254902f);
		public GameObject waitMarker;
		public string sendingSound = "GS_Tick_High02";
		public string waitSound = "GS_Select_Negative";
		public string nextSound = "GS_Select_Positive";
		
		public int fontSize_ja = 30;
		public int fontSize_en = 26;

		public float textArea_y_ja = 56.0f;
		public float textArea_y_en = 65;

		protected string displayText = string.Empty;
		protected string textBuffer = string.Empty;
		/// <summary>
		/// Counts characters released by dequeued plain runs that have not yet been moved to
		/// displayText.
		/// </summary>
		protected int sendCount = 0;
		/// <summary>
		/// Set when a localized key supplied the text. While it is set, commands with an embed
		/// attribute are passed over.
		/// </summary>
		protected bool skipEmbed = false;
		protected bool skipOnTap = true;
		protected bool clearFlag = false;
		protected Queue<ScriptCommand> subCommands = new Queue<ScriptCommand>();

		protected static string defaultSpeed = "normal";

		protected string sendSpeed = defaultSpeed; 
		/// <summary>
		/// Seconds per character for each speed name. A speed of 0 sends every released character
		/// at once.
		/// </summary>
		protected Dictionary<string, float> speedDict = new Dictionary<string, float>(){
			{ "step", 0.5f },
			{ "slow", 0.1f },
			{ "normal", 0.05f },
			{ "fast", 0.0125f },
			{ "instant", 0f },
		};
		protected float elapsedTime;
		protected bool isDirty = false;
		protected NGUIText.Alignment align = NGUIText.Alignment.Center;
		protected UIWidget.Pivot pivot = UIWidget.Pivot.Top;
		protected PlayingState _currentPlayingState = PlayingState.Stopped;
		/// <summary>
		/// Next types text and runs sub-commands, Skip flushes, Waiting needs a tap or autoplay,
		/// Playing pauses for a delay or an effect, and Stopped is idle.
		/// </summary>
		protected enum PlayingState
		{
			Stopped,
			Playing,
			Waiting,
			Next,
			Skip,
		}
		/// <summary>
		/// The wait marker is visible only while the state is Waiting.
		/// </summary>
		protected PlayingState currentPlayingState {
			get { return _currentPlayingState; }
			set { 
				_currentPlayingState = value;

				if (_currentPlayingState == PlayingState.Waiting) {
					if (waitMarker != null)
					{
						waitMarker.SetActive(true);
					}
				} else {
					if (waitMarker != null)
					{
						waitMarker.SetActive(false);
					}
				}
			}
		}
		/// <summary>
		/// Sub-commands still run during a skip. Delays, shakes, blinks and waits are not passed to
		/// ReceiveSubEvent here, so a skip never pauses on them.
		/// </summary>
		protected string[] enableEventOnSkip = new string[]{
			"keyword",
			"info",
			"step",
			"slow",
			"normal",
			"fast",
			"instant",
			"clear",
			"*",
			"/",
			"se"
		} ;
		private void Awake()
		{
			Init();
		}

		private void Start()
		{
		}
		
		/// <summary>
		/// Resets the per-text flags, then applies the font size and label height for English or
		/// the other language.
		/// </summary>
		public override void OnInit()
		{
			skipOnTap = true;
			skipEmbed = false;
			align = NGUIText.Alignment.Center;
			clearFlag = false;
			Clear();

			//フォントサイズをここで設定
			uiLabel.fontSize = (Common.LocalizeManager.ShortLang == "en")?fontSize_en:fontSize_ja;

			//テキスト表示位置をここで変更
			Vector3 pos = uiLabel.transform.localPosition;
			pos.y = (Common.LocalizeManager.ShortLang == "en")?textArea_y_en:textArea_y_ja;
			uiLabel.transform.localPosition = pos;
		}
		
		protected void Clear()
		{
			isDirty = false;
			clearFlag = false;
			// Applies the align value held at this moment. ReceiveEvent sets a new align only
			// after the Clear.
			uiLabel.alignment = align;
			sendSpeed = defaultSpeed;
			subCommands.Clear();
			ResetDisplayText();
		}
		
		protected void ResetDisplayText()
		{
			textBuffer = string.Empty;
			sendCount = 0;

			ClearDisplayText();
		}

		protected void ClearDisplayText()
		{
			// Resets the shown text to the default colour tag only. textBuffer and the queue are
			// kept, so typing continues after a clear.
			displayText = "[" + ColorUtility.ToHtmlStringRGBA(textColor) + "]";

			Display();
		}

		/// <summary>
		/// Moves num characters from textBuffer to displayText, clamped to what is left. For
		/// example, buffer "abc" with num 5 sends "abc", empties the buffer and sets sendCount to
		/// 0.
		/// </summary>
		protected void SendString(int num)
		{
			if (num > 0)
			{
				if (num > textBuffer.Length)
				{
					num = textBuffer.Length;
				}

				string str = textBuffer.Substring(0, num);

				if (textBuffer.Length <= num)
				{
					textBuffer = string.Empty;
				}
				else
				{
					textBuffer = textBuffer.Substring(num);
				}

				sendCount -= num;

				if (textBuffer == string.Empty)
				{
					sendCount = 0;
				}

				displayText += str;
				PlaySE(sendingSound);
			}
		}


		private void Update()
		{
			// isDirty marks a frame that changed something, so Display and the end check run only
			// then.
			isDirty = false;

			//ステート処理
			if (currentPlayingState != PlayingState.Next && currentPlayingState != PlayingState.Skip)
			{
				// Only Next and Skip advance. Because this returns early, the autoplay check below
				// only catches a Waiting state reached during this same frame.
				return;
			}

			// Set by "=*", so the text shown before that wait is wiped when playback resumes.
			if(clearFlag)
			{
				ClearDisplayText();
				clearFlag = false;
			}

			// A skip first flushes the released characters. It then drains the queue up to the
			// next wait marker in the same frame.
			if (currentPlayingState == PlayingState.Skip)
			{
				SendString(sendCount);

				bool isWait = false;

				//サブコマンドキューを処理
				while (subCommands.Count > 0)
				{
					// Plain runs are sent directly by their length instead of through sendCount,
					// because sendCount is set to zero at the end of the skip.
					ScriptCommand subCmd = subCommands.Dequeue();

					//None Skip 処理
					if(subCmd.Method == "plain" && subCmd.Attr.GetValueInt("length") > 0)
					{
						//テキスト処理
						SendString(subCmd.Attr.GetValueInt("length"));
					}
					else if (System.Array.IndexOf(enableEventOnSkip,subCmd.Method )> -1)
					{
						ReceiveSubEvent(subCmd);
					}

					// The wait marker is consumed here. The state becomes Waiting directly, so the
					// wait sound does not play.
					if(subCmd.Method == "wait" || subCmd.Method == "=")
					{
						isWait = true;
						break;
					}
					else if(subCmd.Method == "=*")
					{
						isWait = true;
						clearFlag = true;
						break;
					}
				}
				
				sendCount = 0;
				
				if( ! isWait )
					currentPlayingState = PlayingState.Next;
				else
					currentPlayingState = PlayingState.Waiting;
				
				isDirty = true;
			}
			else
			{
				//テキスト処理
				if (sendCount > 0)
				{
					// For example, at the normal speed of 0.05 and an accumulated 0.12 s, two
					// characters are sent and 0.02 s carries over to the next frame.
					elapsedTime += Time.deltaTime;

					int tmpCount = 0;

					if( ! speedDict.ContainsKey(sendSpeed))
					{
						sendSpeed = defaultSpeed;
					}

					// An instant speed sends everything released and drops the accumulated time.
					if (speedDict[sendSpeed] == 0)
					{
						tmpCount = sendCount;
						elapsedTime = 0;
					}
					else
					{
						tmpCount = (int)(elapsedTime / speedDict[sendSpeed]);

						if (tmpCount > sendCount)
						{
							tmpCount = sendCount;
						}

						elapsedTime -= tmpCount * speedDict[sendSpeed];
					}

					SendString(tmpCount);
					isDirty = true;
				}

				//サブコマンド処理
				if (subCommands.Count > 0 && sendCount <= 0)
				{
					// At most one sub-command is taken per frame, and only once the previous plain
					// run has been fully sent.
					sendCount = 0;
					
					ScriptCommand subCmd = subCommands.Dequeue();

					//None Dequeue 処理
					ReceiveSubEvent(subCmd);
					isDirty = true;
				}
			}

			//オートプレイ処理
			if (GetPlayer ().GetAutoPlay ())
			{
				// With autoplay on, a wait is released without a tap.
				if (currentPlayingState == PlayingState.Waiting)
				{
					currentPlayingState = PlayingState.Next;
				}
			}

			//画面反映
			if (isDirty)
			{
				Display();

				// With no text left and no sub-commands left, the element finishes and hands
				// control on.
				if (textBuffer == string.Empty && subCommands.Count == 0)
				{
					//空のテキストチェック
					if (displayText.Trim("\n \t".ToCharArray()) == string.Empty)
					{
						ClearDisplayText();
					}

					Next();
				}
			}
		}
		
		protected void ReceiveSubEvent(ScriptCommand sc)
		{
			// A plain run only releases its length into sendCount. Update then types those
			// characters over the following frames.
			if (sc.Method == "plain")
			{
				sendCount += sc.Attr.GetValueInt("length");
			}
			else if (sc.Method == "textDefault")
			{
				SubEventColor(textColor);
			}
			else if (sc.Method == "keyword")
			{
				SubEventColor(keywordColor);
			}
			else if (sc.Method == "info")
			{
				SubEventColor(infoColor);
			}
			else if (sc.Method == "step" || sc.Method == "slow" || sc.Method == "normal" || sc.Method == "fast" || sc.Method == "instant")
			{
				SubEventSpeed(sc.Method);
			}
			else if (sc.Method == "clear" || sc.Method == "*")
			{
				// Only the shown text is wiped. ParseSubScript already added a newline in front of
				// it.
				ClearDisplayText();
			}
			else if (sc.Method == "wait" || sc.Method == "=")
			{
				SubEventWait();
			}

			//Allow Skip
			else if (sc.Method == "=*")
			{
				// Waits like "=", and also wipes the shown text once playback resumes.
				SubEventWait();
				clearFlag = true;
			}
			else if (sc.Method == ".")
			{
				// The dot markers pause typing for 0.1, 0.3 and 1.0 seconds.
				SubEventDelay(0.1f);
			}
			else if (sc.Method == "..")
			{
				SubEventDelay(0.3f);
			}
			else if (sc.Method == "...")
			{
				SubEventDelay(1.0f);
			}
			else if (sc.Method == "delay")
			{
				SubEventDelay(sc.Attr.GetValueFloat("value"));
			}
			else if (sc.Method == "se")
			{
				SubEventSE(sc.Attr.GetValue("value"));
			}
			else if (sc.Method == "/")
			{
				// Adds the NGUI tag that ends the most recent colour tag, returning the text to
				// the previous colour.
				displayText += "[-]";
			}
			else if (sc.Method == "~" || sc.Method == "shake")
			{
				// Shakes the window for 0.25 s and pauses typing for the same time. Nothing
				// happens if the window is not a DemoWindowElement.
				if(GetStage().window != null)
				{
					DemoWindowElement dw = GetStage().window as DemoWindowElement ;
					if(dw != null)
					{
						dw.ActionShake(0.25f);
						SubEventDelay (0.25f);
					}
				}
			}
			else if (sc.Method == "blink")
			{
				if(GetStage() != null)
				{
					DemoFXElement fx = GetStage().ActionFX("Blink", false);
					if(fx != null)
					{
						// Typing stays paused until the blink effect's OnNext callback calls
						// Resume.
						currentPlayingState = PlayingState.Playing;
						fx.OnNext = ()=>{Resume();};
					}
				}
			}
		}

		protected void Resume()
		{
			currentPlayingState = PlayingState.Next;
		}

		protected void SubEventWait()
		{
			currentPlayingState = PlayingState.Waiting;

			//待ちSEを再生
			PlaySE(waitSound);
		}

		/// <summary>
		/// Invoke calls Resume by name after delayTime seconds, which returns the state to Next.
		/// </summary>
		protected void SubEventDelay(float delayTime)
		{
			currentPlayingState = PlayingState.Playing;
			Invoke("Resume", delayTime);
		}

		protected void SubEventSpeed(string speed)
		{
			if(speedDict.ContainsKey(speed))
			{
				sendSpeed = speed;
			}
			else
			{
				sendSpeed = defaultSpeed;
			}
		}

		protected void SubEventColor(Color c)
		{
			displayText += "[" + ColorUtility.ToHtmlStringRGBA(c)  + "]";
		}

		protected void SubEventSE(string soundName)
		{
			PlaySE(soundName);
		}

		/// <summary>
		/// An empty sound name plays nothing.
		/// </summary>
		public void PlaySE(string soundName)
		{
			if (soundName != string.Empty) {
				Sound.SoundManager.PlaySE(soundName);
			}
		}

		public override void Next()
		{
			currentPlayingState = PlayingState.Stopped;
			base.Next();
		}

		/// <summary>
		/// A tap releases a wait. While characters are still pending and skipOnTap is true, a tap
		/// instead switches to Skip.
		/// </summary>
		public override void ReceiveTap()
		{
			if(currentPlayingState == PlayingState.Waiting)
			{
				currentPlayingState = PlayingState.Next;

				PlaySE(nextSound);
			}
			else if(skipOnTap && currentPlayingState == PlayingState.Next && sendCount > 0)
			{
				currentPlayingState = PlayingState.Skip;

				PlaySE(nextSound);
			}
		}

		public override void ReceiveEvent(ScriptCommand cmd)
		{
			currentState = State.Active;

			SolveCommand(cmd);

			// A clear attribute, which SolveCommand also adds for any alignment, resets the text
			// and advances. Text in the same command is not pushed.
			if (cmd.Attr.HasKey("clear"))
			{
				EventClear(cmd);
			}
			else if (skipEmbed && cmd.Attr.HasKey("embed"))
			{
				Next();
			}
			else
			{
				EventPushBuffer(cmd);
			}

			// skipEmbed is reset only after this command has been handled.
			if (cmd.Attr.HasKey("close"))
			{
				skipEmbed = false;
			}

			if (cmd.Attr.HasKey("skip"))
			{
				skipOnTap = cmd.Attr.GetValueBool("skip");
			}

			// Values other than the four known ones keep the previous alignment.
			if (cmd.Attr.HasKey("align"))
			{
				string str = cmd.Attr.GetValue("align");
				if (str == "left")
				{
					align = NGUIText.Alignment.Left;
				}
				else if (str == "center")
				{
					align = NGUIText.Alignment.Center;
				}
				else if (str == "right")
				{
					align = NGUIText.Alignment.Right;
				}
				else if (str == "just")
				{
					align = NGUIText.Alignment.Justified;
				}
				uiLabel.alignment = align;
			}

		}

		/// <summary>
		/// Maps shorthand keys to attributes. Later checks overwrite earlier ones, so a command
		/// with both left and right gets "right". Any alignment also forces a clear.
		/// </summary>
		protected void SolveCommand(ScriptCommand cmd)
		{
			if (cmd.HasKey("top"))
			{
				cmd.Attr.Set("vertical-align", "top");
			}

			if (cmd.HasKey("middle"))
			{
				cmd.Attr.Set("vertical-align", "middle");
			}

			if (cmd.HasKey("bottom"))
			{
				cmd.Attr.Set("vertical-align", "bottom");
			}

			if (cmd.HasKey("left"))
			{
				cmd.Attr.Set("align", "left");
			}

			if (cmd.HasKey("center"))
			{
				cmd.Attr.Set("align", "center");
			}

			if (cmd.HasKey("right"))
			{
				cmd.Attr.Set("align", "right");
			}

			if (cmd.HasKey("just"))
			{
				cmd.Attr.Set("align", "just");
			}

			if (cmd.HasKey("align") || cmd.HasKey("vertical-align"))
			{
				cmd.Attr.Set("clear", "clear");
			}
		}

		/// <summary>
		/// Shows the sent text followed by the unsent buffer under a colour tag whose alpha byte is
		/// 00, so the unsent text keeps its place in the layout. Trailing newlines are trimmed from
		/// the sent part only once the buffer is empty.
		/// </summary>
		protected void Display()
		{
			string str = displayText;

			if (textBuffer == string.Empty)
			{
				str = str.TrimEnd(trimEndChars);
			}

			if (uiLabel != null)
			{
				uiLabel.text = str + "[FFFFFF00]" + textBuffer.TrimEnd(trimEndChars) + "[-]";
			}
		}

		private char[] trimEndChars = new char[] { '\n' };

		#region "コマンドイベント"

		#region "Clear"
		protected void EventClear(ScriptCommand cmd)
		{
			Clear();

			currentPlayingState = PlayingState.Stopped;
			Next();
		}
		#endregion

		#region "バッファにプッシュ"
		/// <summary>
		/// Prefers the localized string for a key and adds a newline to it. Otherwise it uses the
		/// content attribute. If both are empty it advances at once. A literal backslash-n in the
		/// text becomes a real newline.
		/// </summary>
		protected void EventPushBuffer(ScriptCommand cmd)
		{
			string str = string.Empty;

			//翻訳キーが有った場合は優先します
			if (cmd.Attr.HasKey("key"))
			{
				str = Table.TableManager.GetLocalizeString(cmd.Attr.GetValue("key"));
				if (str != string.Empty)
				{
					str += "\n";
				}
				skipEmbed = true;
			}

			//無かった場合コンテンツを使用
			if (str == string.Empty)
			{
				str = cmd.Attr.GetValue("content");
				skipEmbed = false;
			}
			
			if (str == string.Empty)
			{
				Next();
				return;
			}
			
			//エスケープ文字を処理
			str = str.Replace("\\n", "\n");
			
			//解析して送文列にプッシュ
			ScriptCommand[] tmpSubCommands = ParseSubScript(str);
			
			foreach(ScriptCommand tmp in tmpSubCommands)
			{
				subCommands.Enqueue(tmp);
			}
			
			currentPlayingState = PlayingState.Next;
		}
		#endregion

		#endregion

		#region "文章解析機構"
		/// <summary>
		/// For example, "Hi[keyword]Bob[/]!" gives plain 2, keyword, plain 3, "/", plain 1, and
		/// appends "HiBob!" to textBuffer.
		/// </summary>
		protected ScriptCommand[] ParseSubScript(string str)
		{
			List<ScriptCommand> tmpCmd = new List<ScriptCommand>();	
			// After splitting on the brackets, even indexes are text and odd indexes are bracket
			// contents. Index 0 is always text, so tmpCmd is never empty when a bracket command is
			// read.
			string[] tmps = str.Split("[]".ToCharArray());
			
			//文章と[]のペアの解析
			for (int i = 0; i < tmps.Length; i++)
			{
				bool isText = (i % 2 == 0);
				string tmp = tmps[i];
				
				//文章
				if (isText)
				{
					ScriptCommand plainCommand = new ScriptCommand();
					plainCommand.Method = "plain";
					plainCommand.Attr.Set("length", tmp.Length.ToString());
					textBuffer += tmp;
					
					//文章のみのコマンドを追加
					tmpCmd.Add(plainCommand);
				}
				//移送コマンド
				else
				{
					ScriptCommand subCommand = new ScriptCommand();

					string method = string.Empty;
					string var = string.Empty;

					// "se:name" gives the method se with the value name. Any part after a second
					// colon is dropped.
					if (tmp.Contains(":"))
					{
						//パラメータを含んだ解析
						string[] tmpPair = tmp.Split(":".ToCharArray());
						method = tmpPair[0];
						var = tmpPair[1];
					}
					else
					{
						method = tmp;
					}

					subCommand.Method = method;
					subCommand.Attr.Set("value", var);

					//特殊Method
					//Clear
					if (subCommand.Method == "clear" || (subCommand.Method == "*" && tmpCmd.Count > 0))
					{
						// Adds a newline to the buffer and extends the previous plain run by one
						// character, so the newline is typed before the clear fires.
						ScriptCommand previousJpLengthFixCmd = tmpCmd[tmpCmd.Count - 1];
						previousJpLengthFixCmd.Attr.Set("length",
						                       (previousJpLengthFixCmd.Attr.GetValueInt("length") + 1).ToString());
						textBuffer += "\n";
					}

					//Variable
					if (subCommand.Method == "var")
					{
						// The player's variable text is placed inline and lengthens the previous
						// plain run. It is not queued as a command.
						string key = subCommand.Attr.GetValue("value");
						string val = GetPlayer().GetVarString(key);
						
						ScriptCommand previousVarLengthFixCmd = tmpCmd[tmpCmd.Count - 1];

						previousVarLengthFixCmd.Attr.Set("length",
						                                 (previousVarLengthFixCmd.Attr.GetValueInt("length") + val.Length).ToString());

						textBuffer += val;
					}
					else
					{
						//スキップ対象に登録
						tmpCmd.Add(subCommand);
					}

				}
			}

			return tmpCmd.ToArray();
		}
		#endregion
	}
}
