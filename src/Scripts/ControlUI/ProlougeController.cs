/*
 * Runs a timed prologue screen. While enabled, it receives login progress and completion
 * callbacks, shows progress as a percentage, and reveals the skip button once loading completes.
 * Its timer counts down every frame, and once the timer drops below zero CompleteProlouge is
 * called on every frame; the skip button calls it directly.
 */
using UnityEngine;
using Network;
using Common;

// Prolouge Controller
public class ProlougeController : MonoBehaviour {

	public UILabel progressLabel;
	public UIButton skipButton;
	public UILabel dummyLabel;

	public float dummyAnimInterval;

	// Use this for initialization
	void Start () {
	}

	void OnEnable()
	{
		LoginController.OnProgressAction = OnProgress;
		LoginController.OnCompleteAction = OnCompleteLoad; 

		skipButton.gameObject.SetActive(false); 
	}

	// Update is called once per frame
	void Update () {
		dummyAnimInterval -= Time.deltaTime; 
		if(dummyAnimInterval < 0f)
		{
			LoginController.CompleteProlouge(); 
		}

		dummyLabel.text = string.Format("Dummy prolouge : {0:F2}", dummyAnimInterval); 
	}

	public void OnProgress( LoginController.PhaseType phase, float progress, string msg)
	{
		progressLabel.text = string.Format("{0}: {1:F2}%\n{2}", phase.ToString(), progress * 100f, msg); 
	}

	public void OnCompleteLoad()
	{
		skipButton.gameObject.SetActive(true); 
	}

	public void OnSkip()
	{
		LoginController.CompleteProlouge();
	}
}
