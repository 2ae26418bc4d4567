/*
 * Lets a delay value be typed into an on-screen text field and applied to a BGMController, which
 * is then played or stopped from buttons.
 */
using UnityEngine;

namespace Sound
{
	public class SoundTestEdit : MonoBehaviour
	{
		public BGMController soundTest;
		string input = "7.679";
	    public int x = 10;
	    public int y = 10;
	    public int w = 120;
	    public int h = 20;
		public int fs = 20;

		// Use this for initialization
		void Start ()
		{
			input = soundTest.delayTime.ToString();
		}
		public void OnPressPlay()
		{
			// float.Parse throws on text that is not a number, such as an empty field.
			float delayTime = float.Parse(input);
			soundTest.delayTime = delayTime;
			soundTest.PlaySound(0.0f, 0.0f, 0.0f);
		}
		public void OnPressStop()
		{
			soundTest.StopSound(0.0f, 0.0f);
		}




	    public void OnGUI () 
		{
			input = GUI.TextField(new Rect(x, y, w, h), input);
		}
	}
}
