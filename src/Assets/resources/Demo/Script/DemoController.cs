/*
 * Builds the demo's UI at Start and then drives the script every frame. Start creates the panel
 * under UI Root, names it DemoPanel, and creates the text label inside it. Other code looks both
 * objects up by name, so this order matters. The ScriptController is created and initialised last.
 * Update turns a key press or click into a cleared wait flag, then runs the script, then updates
 * the sprite and talk managers.
 */
using UnityEngine;

public class DemoController : MonoBehaviour
{

	ScriptController scriptController;
	public TextAsset demoScript;

	// Use this for initialization
	void Start()
	{

		//画面解像度を見る
		Vector2 screenSize = UIRootFinder.GetScreenSize();

		Common.Debug.Log(screenSize.x + " " + screenSize.y);

		//UIパネルをロードして移動させる
		GameObject panelObj = Resources.Load<GameObject>("Demo/UIPanelPrefab");
		GameObject panel = Instantiate(panelObj, new Vector3(0, 0, 0), Quaternion.identity)as GameObject;
		panel.transform.parent = GameObject.Find("UI Root").transform;
		panel.name = "DemoPanel";
		panel.layer = LayerMask.NameToLayer("NGUI");
		panel.transform.localScale = new Vector3(1, 1, 1);
		panel.transform.position = GameObject.Find("UI Root").transform.position;
		// Moves the panel origin down by half the screen height, for example -360 for a 720 pixel
		// tall screen.
		panel.transform.localPosition = new Vector3(0, -UIRootFinder.GetScreenSize().y / 2, 0);

		//テキストボックスラベルのプレハブをロードして表示させる
		GameObject boxLabelObj = AssetLoader.Load<GameObject>("Demo/TextBoxLabel.prefab");
		GameObject boxLabel = Instantiate(boxLabelObj, new Vector3(0, 0, 0), Quaternion.identity)as GameObject;
		boxLabel.transform.parent = GameObject.Find("DemoPanel").transform;
		boxLabel.name = "textLabel";
		boxLabel.layer = LayerMask.NameToLayer("NGUI");
		boxLabel.transform.localScale = new Vector3(1, 1, 1);
		//文字の大きさを決定
		UILabel textLabel = boxLabel.GetComponent<UILabel>();
		// The high NGUI depth draws the label above widgets that have a lower depth.
		textLabel.depth = 10000;
		textLabel.width = (int)(UIRootFinder.GetScreenSize().x * 0.8f);
		textLabel.height = (int)(UIRootFinder.GetScreenSize().y * 0.35f);
		// The font size follows the label width. For a 1280 wide screen the width is 1024 and the
		// font size is 1024 / 14 = 73.
		textLabel.fontSize = textLabel.width/14;

		scriptController = new ScriptController();
		scriptController.demoScript = demoScript;
		scriptController.init();
	}

	// Update is called once per frame
	void Update()
	{
		// Nothing runs until Start has created the controller.
		if (scriptController == null)
		{
			return;
		}
		if (Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0))
		{
			// Clearing isWait here lets RunScript continue in this same frame.
			scriptController.isWait = false;
			Common.Debug.Log("space key");
		}

		scriptController.RunScript();
		scriptController.spriteController.Update();
		scriptController.talkManager.Update();
	}
}
