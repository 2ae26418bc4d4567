/*
 * Loads the Demo scene additively on Awake, then passes this object's script asset to its
 * DemoController.
 */
using UnityEngine;

public class AddDemoScene : MonoBehaviour
{
	public TextAsset demoScript;

	public void Awake()
	{
		Application.LoadLevelAdditive("Demo");
	}

	public void Start()
	{
		GameObject.Find("script").GetComponent<DemoController>().demoScript = demoScript;
	}
}
