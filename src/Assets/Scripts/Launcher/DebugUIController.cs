using System;
using Common;
using UnityEngine;
using Network;

public class DebugUIController : MonoBehaviour
{
	public UILabel userIDLabel;
	public UILabel bossExpLabel;
	
	public UILabel userLevelLabel;
	
	public UILabel staminaComsumeSpeedLable;
	public UILabel staminaRecoverTimeLabel;
	public UILabel unitHpRecoverRateLabel;
	public UILabel staminaPenaltyLable;
	
	public GameObject menuPanel;
	public UILabel autoModeLabel;
	
	public UIInput fixDataInput;
	public UIInput vsFixDataInput;

	protected Menu.UserDataController userDataController;
	
	protected bool showMenu;
	protected bool resetGui;
	
	public UILabel demoNameInput;

	protected bool vsMenuDataFlag;
	public bool VsMenuDataFlag {
		get { return vsMenuDataFlag; }
		set { vsMenuDataFlag = value; }
	}

	protected string vsMenuDateValue;
	public string VsMenuDateValue {
		get { return vsMenuDateValue; }
		set { vsMenuDateValue = value; }
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start () {
		this.showMenu = false;
		// The menu starts hidden; the debug switch toggles it.
		this.menuPanel.SetActive(showMenu);
		
		// Looked up only once, here. ResetSP and UpdateFieldDebugParam use this reference.
		this.userDataController = GameObject.FindObjectOfType<Menu.UserDataController>();
		
		this.vsMenuDataFlag = false;
		this.vsMenuDateValue = string.Empty;
	}
	
	/// <summary>
	/// Raises the press debug switch event.
	/// </summary>
	public void OnPressDebugSwitch()
	{
		this.showMenu = !this.showMenu;
		this.menuPanel.SetActive(this.showMenu);
		
		// The field is paused while the menu is open and resumes when it closes.
		Field.FieldManager field = GameObject.FindObjectOfType<Field.FieldManager>();
		field.Paused = this.showMenu;
		
		// Only opening the menu refreshes the fields, and OnGUI picks this up once.
		if(this.showMenu) {
			this.resetGui = true;
		}
	}
	
	/// <summary>
	/// ユーザーIDをラベルに表示する
	/// </summary>
	private void OnGUI()
	{
		// Waits until login data exists. Until then resetGui stays set, so each OnGUI call
		// retries.
		if(this.resetGui && this.GetLoginData() != null) {
			Data.UserData userData = this.GetLoginData().UserData;
			this.userIDLabel.text = "UserID:" + userData.UserID.ToString();
			SetAutoModeButtonText();
			SetUserLevelFieldText();
			SetBossExpFieldText();
			this.staminaComsumeSpeedLable.text = DebugConfig.Instance.StaminaConsumeSpeed.ToString("0.00");
			this.staminaRecoverTimeLabel.text = DebugConfig.Instance.StaminaRecoverTimeSpan.ToString();
			this.unitHpRecoverRateLabel.text = DebugConfig.Instance.UnitHpRecoverRate.ToString("0.00");
			
			// An unset fixed date defaults to the current time as "yyyy/MM/dd HH:mm" followed by
			// "-1", and it is written back to the user data.
			if(userData.DebugFixDate == string.Empty) {
				userData.DebugFixDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm") + "-1";
			}
			// Both date inputs show the same value.
			this.fixDataInput.value = userData.DebugFixDate;
			this.vsFixDataInput.value = userData.DebugFixDate;
			
			this.resetGui = false;
		}
	}
	
	/// <summary>
	/// UserLoginDataを取得する
	/// </summary>
	protected Data.UserLoginData GetLoginData()
	{
		Menu.MenuController controller = GameObject.FindObjectOfType<Menu.MenuController>();
		if(controller != null && controller.LoginData != null) {
			return controller.LoginData;
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// UserFieldDataを取得する
	/// </summary>
	protected Data.UserField GetUserFieldData()
	{
		Menu.MenuController controller = GameObject.FindObjectOfType<Menu.MenuController>();
		if(controller != null && controller.LoginData != null) {
			return controller.LoginData.UserField;
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// ユーザーの現在地をエリア1-1に変更する
	/// </summary>
	public void OnPressMap11()
	{
		ChangeArea("1-1");
	}
	
	/// <summary>
	/// ユーザーの現在地をエリア1-2に変更する
	/// </summary>
	public void OnPressMap12()
	{
		ChangeArea("1-2");
	}

	/// <summary>
	/// ユーザーの現在地をエリア1-3に変更する
	/// </summary>
	public void OnPressMap13()
	{
		ChangeArea("1-3");
	}
	
	/// <summary>
	/// ユーザーの現在地をエリア1-4に変更する
	/// </summary>
	public void OnPressMap14()
	{
		ChangeArea("1-4");
	}

	/// <summary>
	/// ユーザーの現在地をエリア1-5に変更する
	/// </summary>
	public void OnPressMap15()
	{
		ChangeArea("1-5");
	}
	
	/// <summary>
	/// ユーザーの現在地をエリア1-6に変更する
	/// </summary>
	public void OnPressMap16()
	{
		ChangeArea("1-6");
	}

	/// <summary>
	/// ユーザーの現在地をエリア1-7に変更する
	/// </summary>
	public void OnPressMap17()
	{
		ChangeArea("1-7");
	}
	
	/// <summary>
	/// ユーザーの現在地をエリア1-8に変更する
	/// </summary>
	public void OnPressMap18()
	{
		ChangeArea("1-8");
	}

	/// <summary>
	/// ユーザーの現在地をエリア1-9に変更する
	/// </summary>
	public void OnPressMap19()
	{
		ChangeArea("1-9");
	}
	
	/// <summary>
	/// ユーザーの現在地をエリア1-10に変更する
	/// </summary>
	public void OnPressMap110()
	{
		ChangeArea("1-10");
	}

	///<summary>
	/// Change User Current Position
	///<param name="mapAreaID">position</param>
	/// </summary>
	protected void ChangeArea(string mapAreaID)
	{
		// Does nothing without login data. The transfer data is set before LoadLevel so the
		// reloaded Menu scene can read "FieldMoved".
		Data.UserLoginData loginData = this.GetLoginData();
		if(loginData != null) {
			LoginController.MoveArea(loginData.UserData, mapAreaID);
			LoadingController.SetTransferData("FieldMoved");
			LoadingController.LoadLevel("Menu", LoadingController.LoadingOption.Default);
		}
	}

	/// <summary>
	/// Reset enemy condition in the current area
	/// </summary>
	public void ResetEnemy()
	{
		this.menuPanel.SetActive(false);
		this.ResetMapArea(Data.UserData.AreaReset.Enemy);
	}

	/// <summary>
	/// Reset status of the currently area
	/// </summary>
	public void ResetArea()
	{
		this.menuPanel.SetActive(false);
		this.ResetMapArea(Data.UserData.AreaReset.All);
	}
	
	/// <summary>
	/// 指定した"リセットを行うエリアの種類"でリセットを実行する
	/// </summary>
	/// <param name="type">Type.</param>
	protected void ResetMapArea(Data.UserData.AreaReset type)
	{
		Data.UserLoginData loginData = this.GetLoginData();
		if(loginData != null) {
			// The reset type is set before Login so that call carries it.
			loginData.UserData.ResetArea = type;
			LoginController.Login(loginData, false, false);
			LoadingController.LoadLevel("Menu", LoadingController.LoadingOption.Default);
		}
	}
	
	/// <summary>
	/// Sets fixed date.
	/// </summary>
	public void SetFixDate()
	{
		this.menuPanel.SetActive(false);
		Data.UserLoginData loginData = this.GetLoginData();
		if(loginData != null) {
			// The input text is stored as entered, without parsing.
			loginData.UserData.DebugFixDate = this.fixDataInput.value;
			LoginController.Login(loginData, false, false);
			LoadingController.LoadLevel("Menu", LoadingController.LoadingOption.Default);
		}
	}
	
	/// <summary>
	/// Sets fixed date.
	/// </summary>
	public void SetVsFixDate()
	{
		this.menuPanel.SetActive(false);
		Data.UserLoginData loginData = this.GetLoginData();
		if(loginData != null) {
			loginData.UserData.DebugFixDate = this.vsFixDataInput.value;
			// Unlike SetFixDate, this does not reload the scene; it raises VsMenuDataFlag instead.
			LoginController.Login(loginData, false, false);
			this.vsMenuDataFlag = true;
		}
	}
	
	/// <summary>
	/// Sets the user level.
	/// </summary>
	public void OnPressUserLevel()
	{
		this.menuPanel.SetActive(false);
		Data.UserLoginData loginData = this.GetLoginData();
		if(loginData != null) {
			int level = 0;
			// Text that is not an integer sets the level to 0.
			int.TryParse(this.userLevelLabel.text, out level);
			
			loginData.UserData.UserLevel = level;
			LoginController.SetUserLevel(loginData);
			
			LoadingController.LoadLevel("Menu", LoadingController.LoadingOption.Default);
		}
	}
	
	/// <summary>
	/// Sets the user level field text.
	/// </summary>
	protected void SetUserLevelFieldText()
	{
		Data.UserData userData = this.GetLoginData().UserData;
		if(userData != null) {
			this.userLevelLabel.text = userData.UserLevel.ToString();
		}
	}
	
	/// <summary>
	/// Raises the press boss exp event.
	/// </summary>
	public void OnPressBossExp()
	{
		this.menuPanel.SetActive(false);
		
		Menu.MenuController controller = GameObject.FindObjectOfType<Menu.MenuController>();
		if(controller != null) {
			int exp = 0;
			// Text that is not an integer sends 0.
			int.TryParse(this.bossExpLabel.text, out exp);
			
			controller.SetBossExpRequest(exp);
		}
	}
	
	/// <summary>
	/// Sets the user level field text.
	/// </summary>
	protected void SetBossExpFieldText()
	{
		Data.UserField userField = this.GetUserFieldData();
		if(userField != null) {
			this.bossExpLabel.text = userField.BossExp.ToString();
		}
	}
	
	/// <summary>
	/// Raises the press auto mode event.
	/// </summary>
	public void OnPressAutoMode()
	{
		DebugConfig.Instance.AutoBattleMode = !DebugConfig.Instance.AutoBattleMode;
		this.SetAutoModeButtonText();
	}
	
	/// <summary>
	/// AutoMode設定更新
	/// </summary>
	protected void SetAutoModeButtonText()
	{
		if(DebugConfig.Instance.AutoBattleMode) {
			this.autoModeLabel.text = "Auto:ON";
			// Keeps the screen awake while auto mode is on and restores the system setting when it
			// is off.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		} else {
			this.autoModeLabel.text = "Auto:OFF";
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
	}

	/// <summary>
	/// Raises the press stamina consume speed event.
	/// </summary>
	public void OnPressStaminaConsumeSpeed()
	{
		UpdateFieldDebugParam();
	}
	
	/// <summary>
	/// Raises the press stamina recover time event.
	/// </summary>
	public void OnPressStaminaRecoverTime()
	{
		UpdateFieldDebugParam();
	}

	/// <summary>
	/// Raises the press unit hp recover rate event.
	/// </summary>
	public void OnPressUnitHpRecoverRate()
	{
		UpdateFieldDebugParam();
	}
	
	/// <summary>
	/// Updates the field debug parameter.
	/// </summary>
	protected void UpdateFieldDebugParam()
	{
		// Parse throws on text that is not a number, so a bad field stops the fields after it and
		// the menu stays open.
		DebugConfig.Instance.StaminaConsumeSpeed = float.Parse(this.staminaComsumeSpeedLable.text);
		DebugConfig.Instance.StaminaRecoverTimeSpan = long.Parse(this.staminaRecoverTimeLabel.text);
		DebugConfig.Instance.UnitHpRecoverRate = float.Parse(this.unitHpRecoverRateLabel.text);
		this.userDataController.UpdateDebugParam();
		
		// This toggles the menu, so when the menu is open it closes the menu and unpauses the
		// field.
		this.OnPressDebugSwitch();
	}

	/// <summary>
	/// Resets the SP.
	/// </summary>
	public void ResetSP()
	{
		this.userDataController.ResetSP();
	}

	/// <summary>
	/// Begins the first battle.
	/// </summary>
	public void BeginFirstBattle()
	{
		Menu.MenuController controller = GameObject.FindObjectOfType<Menu.MenuController>();
		if(controller != null) {
			this.menuPanel.SetActive(false);
			controller.BeginDemoBattle("demo0001_1");
		}
	}

	/// <summary>
	/// Plaies the demo.
	/// </summary>
	/// <param name="name">Name.</param>
	public void PlayDemo(string name)
	{
		Menu.MenuController controller = GameObject.FindObjectOfType<Menu.MenuController>();
		if(controller != null) {
			this.menuPanel.SetActive(false);
			controller.PlayDemo(name);
		}
	}
	
	public void PlayDemo0001_2()
	{
		this.PlayDemo("demo0001_2");
	}
	
	public void PlayTutorial0101()
	{
		this.PlayDemo("tutorial0101");
	}

	public void PlayTutorial0102()
	{
		this.PlayDemo("tutorial0102");
	}

	public void PlayTutorial0103()
	{
		this.PlayDemo("tutorial0103");
	}

	public void PlayDemoWithInput()
	{
		// The label text is passed as the demo name unchanged.
		this.PlayDemo(this.demoNameInput.text);
	}
}
