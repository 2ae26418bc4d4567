/*
 * Holds one battle unit's runtime state and drives its animation schedulers, next to a 50-entry
 * prefab cache with dummy fallback. UnitController pairs per-unit master data (Data) with local
 * data (LocalData: stored HP, status list, skill points). HP, attack, heal and speed are
 * recomputed through StatusCalculator on each property read. The expected order is SetData, then
 * SetActionData; Init runs from Start and builds one Scheduler per assigned asset. BeginAction
 * records the action that the damage and heal formulas read and starts its scheduler, and that
 * scheduler's End message clears both so the next action can begin.
 */
using System;
using System.Collections.Generic;
using Data;
using Data.Local;
using UnityEngine;
using UnitData = Data.Local.UnitData;

namespace Chara
{
public class UnitCache : CacheManager<UnitCache, GameObject>
{
	protected override int MaxCacheCount {
		get {
			return 50;
		}
	}
	
	/// <summary>
	/// Appends .prefab itself, so callers pass the path without an extension. With loadDummy set, a
	/// failed load is replaced by the dummy prefab.
	/// </summary>
	public static GameObject GetUnit(string resourcePath, bool loadDummy = true)
	{
		GameObject unit = GetResourceObject(resourcePath + ".prefab");
		if(loadDummy && unit == null) {
			unit = GetResourceObject(Util.DummyPrefabPath + ".prefab");
		}
		return unit;
	}
	
	public static void GetUnitAsync(string resourcePath, bool loadDummy = true, Action<GameObject> callback = null)
	{
		GetResourceObjectAsync(resourcePath + ".prefab",
		(unit) =>{
			if(loadDummy && unit == null){
				// The caller's callback goes straight to the dummy request, so it receives the
				// dummy result. With loadDummy false, a null unit still reaches the callback.
				GetResourceObjectAsync(Util.DummyPrefabPath + ".prefab", callback);
			}
			else if(callback != null){
				callback(unit);
			}
		});
	}
}


/// <summary>
/// キャラのデータを持つ
/// </summary>
public class UnitController : MonoBehaviour
{
	// ##### 定義 #####
	public static int SchedulerTypeNum = System.Enum.GetNames (typeof(Scheduler.SchedulerType)).Length - 1; //!< サポートするスケジューラの数

	// 属性
	protected UnitDetail unitData; //!< ユニット固有データ
	/// <summary>
	/// Holds CurrentHP at the unscaled base and the status list that every StatusCalculator
	/// modifier reads. The HP, attack, heal and speed properties need it set by SetData.
	/// </summary>
	protected UnitData localUnitData; //!< ローカルデータ

	// スケジューラ関連
	public SchedulerAsset[] schedulerAssets = new SchedulerAsset[SchedulerTypeNum]; //!< アニメーション定義のアセット
	/// <summary>
	/// Receives every message forwarded by OnSchedulerMsg, plus a synthesized End when an Empty
	/// scheduler is begun.
	/// </summary>
	public event UnitSchedulerMsgDelegate UnitSchedulerMsgEvent; //!< アニメーション等の再生通知のハンドラ
	public delegate void UnitSchedulerMsgDelegate (UnitController sender, Scheduler scheduler, Scheduler.SchedulerMsgType type, string[] option);

	/// <summary>
	/// Indexed by the SchedulerType value cast to int. Slots with no asset stay null, which
	/// HasScheduler reports as false.
	/// </summary>
	protected Scheduler[] schedulers = new Scheduler[SchedulerTypeNum]; //!< スケジューラの実体
	/// <summary>
	/// At most one scheduler runs at a time. Update advances only this one, and it is cleared when
	/// that scheduler sends End.
	/// </summary>
	protected Scheduler activeScheduler;

	public event OnChangeHpDelegate OnChangeHpEvent;
	public delegate void OnChangeHpDelegate (UnitController sender);

	public event OnChangeSpDelegate OnChangeSpEvent;
	public delegate void OnChangeSpDelegate (UnitController sender);

	protected ActionData[] frontActionData;
	protected ActionData[] middleActionData;
	protected ActionData[] backActionData;
	protected ActionData[] skillActionData;
	/// <summary>
	/// Values under 2 enable the dying check and StatusCalculator's area-1 heal block.
	/// </summary>
	protected int userStamina; //!< ユーザー体力
	/// <summary>
	/// Recomputed by CheckIsDying. While true, CalcUnitSpeed and CalcDamage scale speed and attack
	/// to 10 percent.
	/// </summary>
	public bool isDying = false;

	public int areaId; //!< 生息地id
	
	// ##### プロパティ #####

	// Data
	public UnitDetail Data {
		get {
			return unitData;
		}
	}

	public UnitData LocalData {
		get {
			return localUnitData;
		}
	}
	
	protected Billboard billboard;
	protected SkeletonAnimation[] skeletons; //!< SkeletonAnimation
	
	// Flag
	public bool WillDestroy { get; set; }
	
	public UnitController[] Targets { get; set; } //!< ターゲット

	public ProtectorSet Protector; //!< ターン中の攻撃を引き受けた人
	public struct ProtectorSet
	{
		public UnitController unit;
		public ActionData action;
	}
	
	public int MaxHP {
		get {
			// MaxHPRate scales the status-adjusted HP and the product is truncated: rate 2.0 with
			// 1300 gives 2600. Init resets the rate to 1.0.
			return (int)(this.MaxHPRate * StatusCalculator.CalcUnitHP(this));
		}
	}
	protected float maxHPRate = 1.0f;
	public float MaxHPRate{
		set{
			maxHPRate = value;
		}
		get{
			return maxHPRate;
		}
	}

	public int Attack {
		get {
			return StatusCalculator.CalcUnitAttack (this);
		}
	}

	public int Heal {
		get {
			return StatusCalculator.CalcUnitHeal(this);
		}
	}

	public int Speed {
		get {
			return StatusCalculator.CalcUnitSpeed(this);
		}
	}

	/// <summary>
	/// Reads and writes go through the HPUp scaling. The setter caps the stored value at the
	/// unscaled UnitHP, not at MaxHP.
	/// </summary>
	public int CurrentHP {
		get {
			return StatusCalculator.CalcCurrentHP(this);
		}
		set {
			StatusCalculator.SetCurrentHP(this, value);
		}
	}
	
	/// <summary>
	/// Set by BeginAction and read by StatusCalculator through GetCurrentAction. It is cleared on
	/// scheduler End or on an Empty begin.
	/// </summary>
	protected ActionData currentAction;

	// ##### 標準関数 #####
	void OnDestroy ()
	{
		for (int i = 0; i < schedulerAssets.Length; i++) {
			schedulerAssets [i] = null;
		}
		schedulerAssets = null;
		billboard = null;
		for(int i = 0; i < skeletons.Length; i++){
			skeletons[i] = null;
		}
		skeletons = null;
	}
	
	// Use this for initialization
	void Start ()
	{
		Init ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (activeScheduler != null) {
			activeScheduler.Update ();
		}
	}
	
	// ##### 公開メソッド #####
	public void SetData (UnitDetail data, UnitData localData, int stamina)
	{
		// Caps stored HP at the base UnitHP before the data is kept, then derives isDying. SetData
		// must therefore precede any stat or HP read.
		if(localData.CurrentHP > data.UnitHP)	localData.CurrentHP = data.UnitHP;
		
		unitData = data;
		localUnitData = localData;
		userStamina = stamina;

		CheckIsDying();
	}

	protected void Init ()
	{
		// Billboard
		billboard = this.gameObject.GetComponentInChildren<Billboard> ();
		if (billboard != null) { //!< 両面スプライトのY座標補正用
			billboard.ShowBothSide ();
		}
		
		// SkeletonAnimation
		GetSkeleton();
		
		activeScheduler = null;
		WillDestroy = false;
		Protector.unit = null;
		Protector.action = null;
		
		maxHPRate = 1.0f;
		
		// Scheduler を生成
		ResetSchedulers ();
	}

	// Scheduler を初期化
	protected void ResetSchedulers ()
	{
		// Stops at whichever is shorter, SchedulerTypeNum or the asset array, because the public
		// asset array can be resized outside this class.
		for (int i = 0; i < SchedulerTypeNum; i++) {
			if (schedulerAssets.Length <= i) {
				break;
			}
			if (schedulerAssets [i] != null) {
				schedulers [i] = new Scheduler (this, schedulerAssets [i].GetSchedulerData ());
				// Each scheduler reports back through OnSchedulerMsg and is given the type
				// matching its index.
				schedulers [i].SchedulerMsgEvent += OnSchedulerMsg;

				( schedulers [i] as IManageTarget ).Type = (Scheduler.SchedulerType)i;
			}
		}
	}
		
	public bool IsUnitSchedulerMsgEventNull ()
	{
		return UnitSchedulerMsgEvent == null;
	}

	/// ##### スケジューラからのイベント #####
	public void OnSchedulerMsg (Scheduler scheduler, Scheduler.SchedulerMsgType type, params string[] option)
	{
		// Clearing activeScheduler before forwarding lets a handler start the next action with
		// BeginScheduler. That call would otherwise return false while a scheduler is still
		// active.
		if (type == Scheduler.SchedulerMsgType.End) {
			currentAction = null;
			// スケジューラ情報の受け取りをやめる
			activeScheduler = null;
			if(WillDestroy == false){
				this.SetColor(Color.white);
			}
		}

		if (UnitSchedulerMsgEvent != null) {
			UnitSchedulerMsgEvent (this, scheduler, type, option);
		}
	}
	
	// 指定したアクションのスケジューラはあるか
	public bool HasScheduler (int line, ActionData.ActionPhaseType phase)
	{
		Scheduler.SchedulerType type = GetSchedulerType (line, phase);
		if (type == Scheduler.SchedulerType.Unknown) {
			return false;
		}
		
		return HasScheduler (type);
	}
	
	public bool HasScheduler (Scheduler.SchedulerType type)
	{
		if (type == Scheduler.SchedulerType.Unknown) {
			return false;
		}
		
		if (schedulers [(int)type] != null) {
			return true;
		}
		
		return false;
	}

	// ##### Status #####
	// ステータス追加
	
	public void AddStatus (StatusData status)
	{
		LocalData.StatusList.Items.Add (status);
	}

	// ステータスを全クリア
	public void ClearStatus ()
	{
		LocalData.StatusList.Items.Clear ();
	}

	public string[] GetStatusIcons ()
	{
		if (Data == null) {
			return null;
		}

		List<string> ret = new List<string> ();
		foreach (StatusData d in LocalData.StatusList.Items) {
			// Entries with an empty IconType are skipped, so the result can be shorter than the
			// status list.
			if(d.IconType != string.Empty){
				ret.Add (d.IconType);
			}
		}
		return ret.ToArray ();
	}
	
	public void ResetPassiveStatus ()
	{
		if (Data == null) {
			return;
		}

		// Keeps only non-passive entries by building a new list and assigning it to the items
		// field.
		List<StatusData> ret = new List<StatusData> ();
		foreach (StatusData d in LocalData.StatusList.Items) {
			if(!d.IsPassive){
				ret.Add (d);
			}
		}

		LocalData.StatusList.items = ret;
	}
	
	public void UpdateStatus ()
	{
		if (Data == null) {
			return;
		}
		
		List<StatusData> ret = new List<StatusData> ();
		foreach (StatusData d in LocalData.StatusList.Items) {
			// A negative Turn marks a status with no expiry. Others count down and are dropped
			// when they reach 0: Turn 3 becomes 2 and stays, Turn 1 becomes 0 and is removed.
			if(d.Turn < 0){
				ret.Add (d);
				continue;
			}
			d.Turn = d.Turn - 1;
			if(d.Turn > 0){
				ret.Add (d);
			}
		}
		
		LocalData.StatusList.items = ret;
	}

	public StatusData[] GetPostStatus ()
	{
		if (Data == null) {
			return null;
		}
		
		List<StatusData> ret = new List<StatusData> ();
		foreach (StatusData d in LocalData.StatusList.Items) {
			if(d.Phase == StatusData.PhaseType.TurnEnd){ //毒とかリジュ
				ret.Add (d);
			}
		}
		return ret.ToArray ();
	}
	
	/// ##### 汎用パラメータ #####
	public void ResetTempStatusParam ()
	{
		if (Data == null) {
			return;
		}
		// The action tables must already be filled by SetActionData, since iterating a null array
		// throws. Skill actions are not refreshed here.
		foreach (ActionData d in frontActionData) {
			if(d == null) continue;
			if(d.EffectParam == null) continue;
			// Each call replaces effectParamTemp with a fresh array holding the EffectParam
			// strings, discarding any earlier per-turn edits.
			d.effectParamTemp = new string[d.EffectParam.Length];
			Array.Copy(d.EffectParam, d.effectParamTemp, d.EffectParam.Length);
		}
		foreach (ActionData d in middleActionData) {
			if(d == null) continue;
			if(d.EffectParam == null) continue;
			d.effectParamTemp = new string[d.EffectParam.Length];
			Array.Copy(d.EffectParam, d.effectParamTemp, d.EffectParam.Length);
		}
		foreach (ActionData d in backActionData) {
			if(d == null) continue;
			if(d.EffectParam == null) continue;
			d.effectParamTemp = new string[d.EffectParam.Length];
			Array.Copy(d.EffectParam, d.effectParamTemp, d.EffectParam.Length);
		}
	}
	
	// ##### Action #####
	protected ActionData FindActionData (ActionDataList actions, string actionId)
	{
		foreach (ActionData act in actions.Items) {
			if (act.ActionID == actionId) {
				// The first match by ActionID wins and is returned as a new ActionData built from
				// it, so later assignments such as SchType go to this unit's instance. An unknown
				// id leaves a null slot.
				return new ActionData (act);
			}
		}
		return null;
	}
	
	public void SetActionData (ActionDataList actions)
	{
		frontActionData = new ActionData[Data.FrontAction.Length];
		for (int i = 0; i < Data.FrontAction.Length; i++) {
			frontActionData [i] = FindActionData (actions, Data.FrontAction [i]);
		}
		
		middleActionData = new ActionData[Data.MiddleAction.Length];
		for (int i = 0; i < Data.MiddleAction.Length; i++) {
			middleActionData [i] = FindActionData (actions, Data.MiddleAction [i]);
		}
		
		backActionData = new ActionData[Data.BackAction.Length];
		for (int i = 0; i < Data.BackAction.Length; i++) {
			backActionData [i] = FindActionData (actions, Data.BackAction [i]);
		}
		
		skillActionData = new ActionData[Data.SkillAction.Length];
		for (int i = 0; i < Data.SkillAction.Length; i++) {
			skillActionData [i] = FindActionData (actions, Data.SkillAction [i]);
			// Skill actions are tagged with the Skill scheduler type so that BeginAction on them
			// runs that scheduler.
			if (skillActionData [i] != null) {
				skillActionData [i].SchType = Scheduler.SchedulerType.Skill;
			}
		}
	}

	public ActionData GetActionData (int line, ActionData.ActionPhaseType phase)
	{
		ActionData[] actionData = null;
		if (line == 0) {
			actionData = frontActionData;
		} else if (line == 1) {
			actionData = middleActionData;
		} else if (line == 2) {
			actionData = backActionData;
		}
		
		if (actionData != null) {
			foreach (ActionData data in actionData) {
				// Returns the first action in the line whose phase matches, skipping null slots
				// left by unknown ids.
				if (data != null && data.ActionPhase == phase) {
					return data;
				}
			}
		}
		return null;
	}
	
	public ActionData GetSkillAction (int index)
	{
		if (skillActionData != null && index >= 0 && index < skillActionData.Length) {
			return skillActionData [index];
		}
		return null;
	}
	
	public ActionData GetCurrentAction ()
	{
		return currentAction;
	}
	
	public Scheduler.SchedulerType GetSchedulerType (int line, ActionData.ActionPhaseType phase)
	{
		ActionData actList = GetActionData (line, phase);
		if (actList != null) {
			return actList.SchType;
		}
		return Scheduler.SchedulerType.Unknown;
	}

	// ##### Scheduler #####
	public bool BeginAction (ActionData action, bool force = false)
	{
		// The action is recorded before the scheduler starts, so the damage and heal formulas see
		// it while the scheduler runs.
		currentAction = action;
		
		return BeginScheduler (action.SchType, force);
	}
	
	public bool BeginScheduler (Scheduler.SchedulerType type, bool force = false)
	{
		// Returns false only when a scheduler is already running and force is not set. A missing
		// scheduler is logged, but the method still returns true.
		if (activeScheduler != null && force == false) {
			return false;
		}
		// A forced start interrupts the running scheduler, so the tint is reset to white unless
		// the unit is marked for destruction.
		if(force && WillDestroy == false){
			this.SetColor(Color.white);
		}
		
		// Empty の場合は終了を通知する
		if (type == Scheduler.SchedulerType.Empty) {
			// An Empty begin ends at once: listeners get an End with no scheduler and an empty
			// option array, and the Empty slot is still looked up below.
			if (UnitSchedulerMsgEvent != null) {
				UnitSchedulerMsgEvent (this, null, Scheduler.SchedulerMsgType.End, new string[0]);
			}
			currentAction = null;
		}
		
		if (schedulers [(int)type] != null) {
			activeScheduler = schedulers [(int)type];
			( activeScheduler as IManageTarget ).Begin ();
		} else {
			Common.Debug.LogErrorFormat("Scheduler is not found. {0}:{1}", type.ToString(), this.Data.UnitName);
		}
		
		return true;
	}
	
	public void PauseScheduler ()
	{
		if (activeScheduler != null) {
			( activeScheduler as IManageTarget ).Pause ();
		}
	}
	
	public void ResumeScheduler ()
	{
		if (activeScheduler != null) {
			( activeScheduler as IManageTarget ).Resume ();
		}
	}
	
	public bool IsSchedulerRunning ()
	{
		if (activeScheduler != null) {
			return true;
		}
		return false;
	}
	
	public Scheduler.SchedulerType GetActiveSchedulerType ()
	{
		if (activeScheduler != null) {
			return activeScheduler.Type;
		}
		return Scheduler.SchedulerType.Empty;		
	}
	
	// 前方向ベクトルをセット
	public void SetForward (Vector3 dir)
	{
		if (billboard == null) {
			billboard = this.gameObject.GetComponentInChildren<Billboard> ();
		}
		// The billboard is fetched here as well, in case Init has not yet run or found none.
		billboard.charaForward = dir;
	}
	
	// ##### Skeleton #####
	protected void GetSkeleton ()
	{
		// Cached on the first call, so children added afterwards are not picked up.
		if (skeletons == null) {
			skeletons = this.gameObject.GetComponentsInChildren<SkeletonAnimation> ();
		}
	}
	
	public void SetAnimation (string name, Action endAction = null)
	{
		GetSkeleton ();
		foreach (SkeletonAnimation anim in skeletons) {
			if (anim != null && anim.state != null) {
				// Only skeletons whose animation state exists are switched to the new name.
				anim.AnimationName = name;
				anim.Reset ();
			}
		}
	}
	
	
	public void SetAnimationLoop (bool loop)
	{
		GetSkeleton ();
		foreach (SkeletonAnimation anim in skeletons) {
			if (anim != null) {
				anim.loop = loop;
			}
		}
	}
	
	
	public void SetColor (Color col)
	{
		GetSkeleton ();
		foreach (SkeletonAnimation anim in skeletons) {
			if (anim != null && anim.skeleton != null) {
				anim.skeleton.r = col.r;
				anim.skeleton.g = col.g;
				anim.skeleton.b = col.b;
				anim.skeleton.a = col.a;
			}
		}
		
		// MeshRenderer, Materialの切替が必要
		MeshRenderer[] rs = this.gameObject.GetComponentsInChildren<MeshRenderer> ();
		foreach (MeshRenderer mr in rs) {
			// Only materials using the named colored shader are tinted; other renderers keep their
			// color.
			if (mr.material.shader.name == "Kiso/Spine/SkeletonColored") {
				mr.material.color = col;
			}
		}
	}
	
	/// ##### HP #####
	public void SetHp (int hp)
	{
		// HP is clamped to 0..MaxHP, and the setter then divides by the HPUp factor. With 130
		// percent HPUp, an hp of 650 is stored as 500.
		if (hp < 0) {
			hp = 0;
		}
		if (hp > this.MaxHP) {
			hp = this.MaxHP;
		}
		if (userStamina < 2 && hp < (this.MaxHP * 0.05f)) {
			isDying = true;
		}

		this.CurrentHP = hp;
		
		CheckIsDying();

		if (OnChangeHpEvent != null) {
			OnChangeHpEvent (this);
		}
	}

	protected void CheckIsDying(){
		// A unit is dying only while stamina is under 2 and HP is below 5 percent of MaxHP. With
		// MaxHP 1000 that means under 50; otherwise the flag is cleared.
		if (userStamina < 2 && this.CurrentHP < (this.MaxHP * 0.05f)) {
			isDying = true;
		}
		else {
			isDying = false;
		}
	}
	
	/// ##### スキルポイント #####
	public void AddSkillPoint (int AddPoint = 1)
	{
		// Every skill point slot grows by AddPoint with no cap here, and OnChangeSpEvent fires
		// once per slot.
		for (int i = 0; i < LocalData.CurrentSp2.Length; i++) {
			SetSkillPoint (i, LocalData.CurrentSp2 [i] + AddPoint);
		}
	}
	
	public void SetSkillPoint (int index, int sp)
	{
		// index must lie inside CurrentSp2.
		LocalData.CurrentSp2 [index] = sp;
		if (OnChangeSpEvent != null) {
			OnChangeSpEvent (this);
		}
	}
}
}
