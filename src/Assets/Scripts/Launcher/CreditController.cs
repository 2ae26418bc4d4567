using Common;
using Sound;
using UnityEngine;

/// <summary>
/// CreditController
/// </summary>
public class CreditController : MonoBehaviour
{
	public GameObject textParent;
	
	protected bool willPlayBGM;
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		// Frame rate is global to the application, so it stays at 24 after leaving this scene.
		Application.targetFrameRate = 24;
		this.textParent.SetActive(false);
		willPlayBGM = true;
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		// Runs once, on the first frame, so the theme starts and the text appears together.
		if(willPlayBGM) {
			Common.Debug.Log("PlayBGM:Theme");
			SoundManager.PlayBGM("Theme", 0f, 0f);
			willPlayBGM = false;
			textParent.SetActive(true);
		}
	}
	
	/// <summary>
	/// BGMのフェードアウトを開始する
	/// </summary>
	public void BGMFadeout()
	{
		SoundManager.StopBGM(5f);
	}
	
	public void BackToTitle() {
		LoadingController.LoadLevel("Title", LoadingController.LoadingOption.AutoLoad);
	}
}
