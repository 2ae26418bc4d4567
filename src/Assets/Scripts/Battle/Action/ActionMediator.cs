/*
 * Runs a battle's actions one at a time, each on its unit's scheduler, drawing from two lists:
 * reserved skill actions, which always come first, and normal or empty actions. BeginActions
 * starts the chain. After that, Update, StepActionPlay and scheduler messages arriving through
 * OnUnitSchedulerMsg move it forward. Each path goes through BeginNextAction, skipEmpties and
 * beginNextAction, which pick the next entry, find its targets and protectors, charge skill points
 * and remove it from its queue. When SpeedController.BattleSpeed is 0.5, the next action is held
 * behind a WAIT_TIME gauge. In the PostStatus phase, per-unit status schedulers are tracked in
 * postStatusDict instead.
 */
using System.Collections.Generic;


namespace Battle
{

public class ActionMediator
{
	/// <summary>
	/// Tells OnActionSchedulerMsg which target handling an OnEffect call gets; None means the
	/// action's effect type matched no branch.
	/// </summary>
	protected enum EffectType
	{
		None,
		Damage,
		Heal,
		AddStatus,
		Escape,
	}

	// コマンドパレットから
	public enum ActionType : int
	{
		Normal	= 0,
		Skill	= 1,
		Empty	= 2,
	}

	/// <summary>
	/// One queue entry. Empty entries carry no unit or action and are only discarded, each charging
	/// a skill point; skillIndex matters only for Skill entries.
	/// </summary>
	protected class ActionSet
	{
		public Chara.UnitController	unit;
		public Data.ActionData		action;
		public ActionMediator.ActionType	type;
		public int skillIndex;

		public ActionSet()
		{
			this.unit	= null;
			this.type	= ActionType.Empty;
			this.action	= null;
			this.skillIndex = 0;
		}
	}

	protected BattleController battleController;
	/// <summary>
	/// Seconds the gauge runs while an action is held. The bar fraction is (WAIT_TIME -
	/// ActionSpeedCount) / WAIT_TIME, so after 2 s it shows 0.75.
	/// </summary>
	private readonly float WAIT_TIME = 8.0f; //案７　8秒に設定

	/// <summary>
	/// Normal and Empty entries; GetNextAction reads reservedQueue first, so any reserved skill
	/// jumps ahead of everything here.
	/// </summary>
	protected List<ActionSet> actionQueue   = new List<ActionSet>();
	protected List<ActionSet> reservedQueue = new List<ActionSet>();
	/// <summary>
	/// nextActionSet is the candidate about to start; currentActionSet is the last one started and
	/// is what scheduler senders are compared against.
	/// </summary>
	protected ActionSet nextActionSet    = null;
	protected ActionSet currentActionSet = null;
	/// <summary>
	/// Units whose Protect scheduler was started for the current action; cleared by
	/// EndProtectAction.
	/// </summary>
	protected Chara.UnitController[] currentProtectors = null;
	/// <summary>
	/// Set when the next unit is still busy with another scheduler; Update then retries
	/// BeginNextAction every frame.
	/// </summary>
	protected bool isWaitingForActionEnd;
	/// <summary>
	/// Set whenever skipEmpties discards an Empty entry, and cleared when an action proceeds.
	/// </summary>
	protected bool ActionEmptyFlag; 		//案７　Empty（スキルを先に出している場合）を検知する
	/// <summary>
	/// True while the next action is being held in fast mode; only an action with at least one
	/// target is held.
	/// </summary>
	protected bool ActionSpeedMinFlag;		//案７　高速移動にしているかどうかのフラグ
	protected bool ActionSpeedCountFlag;	//案７　高速移動用のカウントを開始するフラグ
	protected float ActionSpeedCount;		//案７　高速移動用のWAIT_TIMEを言うためのカウント

	protected bool isRunning;

	/// <summary>
	/// Units running a post-status scheduler, with the status to apply on their OnEffect call; an
	/// entry is removed on End or when the unit is removed.
	/// </summary>
	private Dictionary<Chara.UnitController, Data.Local.StatusData> postStatusDict = new Dictionary<Chara.UnitController, Data.Local.StatusData>();

	public ActionMediator(BattleController bc)
	{
		battleController = bc;
	}

	// アクションを処理しているか
	// 処理しているとtrue
	public bool IsRunning
	{
		get
		{
			return isRunning;
		}
	}

	/// <summary>
	/// Resets the start and wait state before the first pick so that entries left over from a
	/// previous round are not reused.
	/// </summary>
	public void BeginActions()
	{
		isWaitingForActionEnd = false;
		nextActionSet	= null;
		currentActionSet= null;
		isRunning = true;

		BeginNextAction();
		actionTimeoutCount = 0.0f;
	}

	/// <summary>
	/// Seconds since the last scheduler message or BeginActions; OnUnitSchedulerMsg resets it.
	/// </summary>
	private float actionTimeoutCount = 0.0f;

	/// <summary>
	/// Called each frame. In order, it retries a waiting start, checks the timeout, drives the
	/// fast-mode gauge, and finally starts the held action if the gauge vanished or ran out.
	/// </summary>
	public void Update()
	{
		if( isWaitingForActionEnd ){
			BeginNextAction();
		}

		// 各アクションにタイムが設定されていない（固まる）場合に
		// タイムアウトして強制的に終了させる
		actionTimeoutCount += UnityEngine.Time.deltaTime;
		// When no scheduler has reported for longer than the limit, the round is aborted so the
		// battle cannot stall; the action log file is appended to the error when logging is
		// enabled.
		if( actionTimeoutCount > Common.Define.EnableActionTimeout ){
			string str = "!!!!! ActionTimeout !!!!!!" + System.Environment.NewLine;
			// ログを出力
			UnityEngine.Debug.Log( Common.Define.ActionLogPath );
			if( Common.Define.EnableActionLog && System.IO.File.Exists( Common.Define.ActionLogPath ) ){
				using(var sr = new System.IO.StreamReader(Common.Define.ActionLogPath))
					str += sr.ReadToEnd();
			}
			UnityEngine.Debug.LogError(str);
			// The skill camera is reset before the queues are cleared so that no camera animation
			// stays active after the round ends.
			battleController.ResetSkillCameraAnim();
			EndActions();
		}
		//------------------------------- <案７> ゲージ表示とウエイトメッセージ
		bool isGageLiveOnOneFrame = battleController.uiController.timeBarCon.gameObject.activeSelf;
		//ActionSpeedCountFlagがTrueの場合に描画される
		if (ActionSpeedCountFlag)
		{
			ActionSpeedCount += UnityEngine.Time.deltaTime;	//時間をカウントし続ける
			if( !battleController.uiController.timeBarCon.gameObject.activeSelf)
			{
				battleController.uiController.timeBarCon.gameObject.SetActive(true);
			}

			if( battleController.uiController.timeBarCon.gameObject.activeSelf)
			{//ゲージの残り表示を行う
				float c = WAIT_TIME - ActionSpeedCount;
				c /= WAIT_TIME;
				battleController.uiController.timeBarCon.SetGuargeSpriteLangth(c);

				// テキスト色をサイン波でα調整
				UILabel waitLabel = battleController.uiController.timeBarCon.WaitLabel;
				// The negative half of the cosine is flipped, so alpha is |cos(count·π)| and the
				// label pulses once per second: 1 at 0 s, 0 at 0.5 s, 1 at 1 s.
				float alpha = UnityEngine.Mathf.Cos(ActionSpeedCount * UnityEngine.Mathf.PI * 1.0f);
				if (alpha <= +0.0f) alpha *= -1; // 0ｆにならないように
				UnityEngine.Color col = waitLabel.color;
				col.a = alpha;
				waitLabel.color = col;
			}
			// Leaving 0.5 speed hides the gauge right away, which the check below treats as a
			// signal to start the held action.
			battleController.uiController.timeBarCon.gameObject.SetActive(SpeedController.BattleSpeed == 0.5f);
		}else{
			ActionSpeedCount = 0.0f;
			if( battleController.uiController.timeBarCon.gameObject.activeSelf){
				battleController.uiController.timeBarCon.gameObject.SetActive(false);
			}
		}
		//------------------------------- </案７>
		if( isGageLiveOnOneFrame ){
			if (!battleController.uiController.timeBarCon.gameObject.activeSelf)
			{// ウエイトゲージが急に非表示になったら速度を正常にする
				ActionSpeedCount = 0.0f;
				ActionSpeedCountFlag = false;
				this.beginNextAction();
			}
		}
		//------------------------------- <案７>
		if(ActionSpeedCount >= WAIT_TIME )	// 8秒経過した場合にフラグを張る
		{
			ActionSpeedCount = 0.0f;
			ActionSpeedCountFlag = false;

			if( battleController.uiController.timeBarCon.gameObject.activeSelf){
				battleController.uiController.timeBarCon.gameObject.SetActive(false);
			}
			this.beginNextAction();
		}
		//------------------------------- </案７>
	}

	public void EndActions()
	{
		ClearActions();
	}

	/// <summary>
	/// Empties both queues and the pointers and marks the round as finished; currentProtectors and
	/// postStatusDict are left as they are.
	/// </summary>
	public void ClearActions()
	{
		actionQueue.Clear();
		reservedQueue.Clear();

		nextActionSet = null;
		currentActionSet = null;


		isRunning = false;
	}

	/// <summary>
	/// A unit with no scheduler for the action's SchType gets an Empty entry instead, which keeps
	/// its place in the order and still charges a skill point when skipped.
	/// </summary>
	public void AddAction(Chara.UnitController unit, Data.ActionData action)
	{
		if( !unit.HasScheduler(action.SchType) ){
			Common.Debug.LogError( unit.gameObject.name + " doesn't have a scheluder for " + action.SchType.ToString() );
			AddEmptyAction();
		}else{
			ActionSet acSet = new ActionSet();
			acSet.unit = unit;
			acSet.action = action;
			acSet.type = ActionType.Normal;
			actionQueue.Add(acSet);
		}
	}

	/// <summary>
	/// Appends to reservedQueue, so the skill runs before every normal action. A null action is
	/// ignored, and a unit without a Skill scheduler or an identical unit/action pair already
	/// reserved is logged and dropped.
	/// </summary>
	public void InsertSkillAction(Chara.UnitController unit, int index)
	{
		Data.ActionData action = unit.GetSkillAction(index);
		if( action == null ){
			return;
		}
		if( !unit.HasScheduler(Chara.Scheduler.SchedulerType.Skill) ){
			Common.Debug.LogError( unit.gameObject.name + " doesn't have a scheluder for Skill" );
		}else{
			if( IsSkillActionReserved(unit, action) ){
				Common.Debug.LogError( "The action already reserved. UnitID:" + unit.Data.UnitID + " ActionID:" + action.ActionID );
			}else{
				ActionSet acSet = new ActionSet();
				acSet.unit = unit;
				acSet.action = action;
				acSet.skillIndex = index;
				acSet.type = ActionType.Skill;
				reservedQueue.Add(acSet);
			}
		}
	}

	/// <summary>
	/// Removes only the first reserved entry with this exact unit and action; no match does
	/// nothing.
	/// </summary>
	public void RemoveSkillAction(Chara.UnitController unit, Data.ActionData action)
	{
		ActionSet acSet = null;
		foreach( ActionSet ac in reservedQueue ){
			if( ac.unit == unit && ac.action == action ){
				acSet = ac;
				break;
			}
		}
		if( acSet != null ){
			reservedQueue.Remove(acSet);
		}
	}

	public bool IsSkillActionReserved(Chara.UnitController unit, Data.ActionData action)
	{
		foreach( ActionSet ac in reservedQueue ){
			if( ac.unit == unit && ac.action == action ){
				return true;
			}
		}
		return false;
	}


	public void AddEmptyAction()
	{
		ActionSet acSet = new ActionSet();
		acSet.unit = null;
		acSet.type = ActionType.Empty;
		acSet.action = null;
		actionQueue.Add(acSet);
	}

	/// <summary>
	/// Normal entries for the unit are turned into Empty entries in place, so their turn still
	/// charges a skill point. Reserved entries are dropped by building a new list instead of
	/// removing during the foreach. nextActionSet is cleared so the next pick re-reads the queues;
	/// currentActionSet is not touched.
	/// </summary>
	public void RemoveUnitAction(Chara.UnitController unit)
	{
		foreach( ActionSet ac in actionQueue ){
			if( ac.unit == unit ){
				ac.unit = null;
				ac.action = null;
				ac.type = ActionType.Empty;
			}
		}
		List<ActionSet> newReservedQueue = new List<ActionSet>();
		foreach( ActionSet ac in reservedQueue ){
			if( ac.unit != unit ){
				newReservedQueue.Add(ac);
			}
		}
		reservedQueue = newReservedQueue;

		if( postStatusDict.ContainsKey(unit) ){
			postStatusDict.Remove(unit);
		}
		if( nextActionSet != null && nextActionSet.unit == unit ){
			nextActionSet = null;
		}
	}

	/// <summary>
	/// Peeks without removing anything; removal happens in skipEmpties and beginNextAction.
	/// </summary>
	protected ActionSet GetNextAction()
	{
		if( reservedQueue.Count > 0 ){
			return reservedQueue[0];
		}
		if( actionQueue.Count > 0 ){
			return actionQueue[0];
		}
		return null;
	}

	/// <summary>
	/// Decides between starting now and holding. Fast mode, at speed 0.5, holds only when the head
	/// entry has targets, because a targetless entry would be skipped by beginNextAction anyway.
	/// </summary>
	protected void BeginNextAction()
	{
		if( !skipEmpties() ){
			return;
		}

		// 早送りモードかどうか
		// それであればtrue
		ActionSpeedMinFlag = SpeedController.BattleSpeed == 0.5f;
		if( ActionSpeedMinFlag ){
			ActionSet action = GetNextAction();
			Chara.UnitController[] targets = battleController.GetTargets(action.unit, action.action);

			if( targets.Length <= 0 ){
				ActionSpeedMinFlag = false;
			}
		}

//-------------------------------------- <案７> 速送りに関する処理を追加
		if( ActionSpeedMinFlag ){
			ActionSpeedCountFlag = true;
		}else{
			ActionEmptyFlag = false;
			ActionSpeedCountFlag = false;
			ActionSpeedCount = 0.0f;
			beginNextAction();
		}
//------------------------------------- </案７>
	}

	/// <summary>
	/// Manual step. With no next entry the round ends; a busy next unit makes it wait; outside auto
	/// mode a held action is released at once and the gauge is hidden.
	/// </summary>
	public void StepActionPlay()
	{
		if (nextActionSet == null)
		{
			EndActions();
			return;
		}

		// スキル実行中
		if (nextActionSet.unit != null && nextActionSet.unit.IsSchedulerRunning() )
		{
			return;
		}

		if (!battleController.IsAutoMode && ActionSpeedMinFlag)
		{
			if (!skipEmpties())
			{
				return;
			}
			ActionEmptyFlag = false;
			ActionSpeedCountFlag = false;
			ActionSpeedCount = 0.0f;    //ゲージ表示用の変数をリセット
			battleController.uiController.timeBarCon.gameObject.SetActive(false);
			beginNextAction();
		}
	}

	/// <summary>
	/// Fills nextActionSet if it is null, then discards leading Empty entries from whichever queue
	/// holds them, charging one skill point each. For [Empty, Empty, A] it charges two points,
	/// leaves A as next and returns true. When the queues run dry it ends the round and returns
	/// false.
	/// </summary>
	protected bool skipEmpties()
	{
		if( nextActionSet == null ){
			nextActionSet = GetNextAction();
			if( nextActionSet == null ){
				EndActions();
				return false;
			}
		}
		while( nextActionSet.type == ActionType.Empty ){
			// remove empty action.
			if( actionQueue.Contains(nextActionSet) ){
				actionQueue.Remove(nextActionSet);
			}
			if( reservedQueue.Contains(nextActionSet) ){
				reservedQueue.Remove(nextActionSet);
			}
			Common.Debug.Log( "EMPTYACTION" );
			battleController.ChargeSkillPoint();
			nextActionSet = GetNextAction();
			ActionEmptyFlag = true;
			if( nextActionSet == null ){
				EndActions();
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Re-reads the queue head rather than trusting nextActionSet, so entries reserved or removed
	/// since the last pick are taken into account.
	/// </summary>
	protected void beginNextAction()
	{

		nextActionSet = GetNextAction();

		if( nextActionSet == null ){
			EndActions();
			return;
		}
		if( nextActionSet.unit == null ){
			Common.Debug.LogError( "Invalid actionUnit :" + nextActionSet.type.ToString() );
			return;
		}

		// もう一つのスキルを使っている
		if( nextActionSet.unit.IsSchedulerRunning() )
		{
			isWaitingForActionEnd = true;
			return;
		}
		// waiting reset
		isWaitingForActionEnd = false;

		Chara.UnitController[] targets = null;
		if( nextActionSet.action == null ){
			Common.Debug.LogErrorFormat("Action did not found. UnitID:{0}", nextActionSet.unit.Data.UnitID);
		}else{
			targets = battleController.GetTargets(nextActionSet.unit, nextActionSet.action);
		}
		if( targets != null && targets.Length > 0){
			// 守護スキルがあるか
			if( battleController.IsProtectableAction(nextActionSet.unit, nextActionSet.action) ){
				// 守護スキルがあるならば、守護班の中で守護を開始する。
				currentProtectors = battleController.GetProtectors(nextActionSet.unit.areaId*-1, targets);
				foreach( Chara.UnitController protector in currentProtectors ){
					protector.BeginScheduler(Chara.Scheduler.SchedulerType.Protect, true);
					Common.Debug.Log( "Begin protect :" + protector.Data.UnitName );
				}
			}

			nextActionSet.unit.Targets = targets;
		}else{
			// ターゲットが存在しないので、アクションの準備やスキルポイント加算を行わずに、
			// 次のアクションにすすむ。
			if( actionQueue.Contains(nextActionSet) ){
				actionQueue.Remove(nextActionSet);
			}
			if( reservedQueue.Contains(nextActionSet) ){
				reservedQueue.Remove(nextActionSet);
			}
			if( nextActionSet.action.SchType != Chara.Scheduler.SchedulerType.Skill ){
				battleController.ChargeSkillPoint();
			}
			nextActionSet = null;
		}

		if( nextActionSet != null ){
			bool noBeginPause = false;
			// A unit currently in its Damage scheduler is counterattacking, so its action starts
			// without the usual opening pause.
			if( nextActionSet.unit.GetActiveSchedulerType() == Chara.Scheduler.SchedulerType.Damage ){
				// 反撃なので、通常のウエイトを行わない
				noBeginPause = true;
			}

			isRunning = true;
			nextActionSet.unit.BeginAction(nextActionSet.action, noBeginPause);
			// Normal actions charge a skill point; a skill instead resets that skill slot's points
			// to 0.
			if( nextActionSet.action.SchType != Chara.Scheduler.SchedulerType.Skill ){
				battleController.ChargeSkillPoint();
			}else{
				nextActionSet.unit.SetSkillPoint(nextActionSet.skillIndex, 0);
			}

			// The attacker stays paused until a protector yields, which resumes it in the Yield
			// handling.
			if( currentProtectors != null && currentProtectors.Length > 0 ){
				// 守護キャラがいる場合はポーズしておく。
				nextActionSet.unit.PauseScheduler();
			}

			// The entry leaves its queue only after it has started, then becomes current, and the
			// next head is peeked for the yield checks.
			if( actionQueue.Contains(nextActionSet) ){
				actionQueue.Remove(nextActionSet);
			}
			if( reservedQueue.Contains(nextActionSet) ){
				reservedQueue.Remove(nextActionSet);
			}

			currentActionSet = nextActionSet;
			nextActionSet = GetNextAction();
		}else{
			// Nothing started, so the search moves to the next entry; this repeats until an action
			// starts or the queues empty.
			BeginNextAction();
		}
	}
	/// <summary>
	/// Every message resets the timeout; messages arriving in phases other than Action and
	/// PostStatus are ignored.
	/// </summary>
	public void OnUnitSchedulerMsg(Chara.UnitController sender, Chara.Scheduler scheduler, Chara.Scheduler.SchedulerMsgType type,string[] option)
	{
		actionTimeoutCount = 0.0f;
		if( battleController.CurrentPhase == BattleController.Phase.Action )
		{
			OnActionSchedulerMsg(sender, scheduler, type, option);
		}else if( battleController.CurrentPhase == BattleController.Phase.PostStatus)
		{
			OnPostStatusSchedulerMsg(sender, scheduler, type, option);

		}
	}

	/// <summary>
	/// For CallFunc messages, option[0] is a category, option[1] an event name and option[2] the
	/// combo count passed on to the damage, heal and status calls.
	/// </summary>
	protected void OnActionSchedulerMsg(Chara.UnitController sender, Chara.Scheduler scheduler, Chara.Scheduler.SchedulerMsgType type, string[] option)
	{
		if( type == Chara.Scheduler.SchedulerMsgType.CallFunc )
		{
			if( option.Length < 2 ){
				Common.Debug.LogError( "Invalid options." );
				return;
			}
			string value1 = option[0];
			string value2 = option[1];
			int    combo;
			combo = int.Parse(option[2]);
			if( value1.Equals("Target") )
			{
				EffectType effectType = EffectType.None;
				if( value2.Equals("OnEffect") ){
					Data.ActionData action = sender.GetCurrentAction();
					if( action.EffectType == Data.ActionData.EffectIDType.Damage || action.EffectType == Data.ActionData.EffectIDType.DamageFix){
						effectType = EffectType.Damage;
					}else if( action.EffectType == Data.ActionData.EffectIDType.Heal ){
						effectType = EffectType.Heal;
					}else if( action.EffectType == Data.ActionData.EffectIDType.Status ){
						effectType = EffectType.AddStatus;
					} else if (action.EffectType == Data.ActionData.EffectIDType.Escape) {
						effectType = EffectType.Escape;
					} else if (action.EffectType == Data.ActionData.EffectIDType.Bomb) {
						effectType = EffectType.Damage;
						battleController.RemoveUnit(sender);
						sender.SetColor(new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f));
					}
				}

				// The damage path also runs for an explicit OnDamage event, whatever the action's
				// effect type.
				if( effectType == EffectType.Damage || value2.Equals("OnDamage") )
				{
					battleController.SetComboCount(sender, combo);
					foreach( Chara.UnitController target in sender.Targets ){
						if( target == null || target.GetActiveSchedulerType() == Chara.Scheduler.SchedulerType.Dead){
							continue;
						}

						float dmgRate = 0.0f;

						// A protected target splits the hit: the protector takes
						// EffectParam[1]/100 of it and the target takes the rest. A value of 30
						// gives 0.3 to the protector and 0.7 to the target; without that parameter
						// the target takes the full hit.
						if( target.Protector.unit != null ){
							// PROTECT
							if( target.Protector.action.EffectParam.Length > 1 ){
								int dmgReduceParam = int.Parse(target.Protector.action.EffectParam[1]);
								dmgRate = (float)dmgReduceParam / 100.0f;
							}
							battleController.SendDamage(sender, target.Protector.unit, combo, dmgRate);

							// 回数指定の守護があるならば、減らす。
							if( target.Protector.action.EffectParam.Length > 2 ){
								int count = int.Parse(target.Protector.action.effectParamTemp[2]);
								count--;
								target.Protector.action.effectParamTemp[2] = count.ToString();
							}

							// The protectors are resumed and the protector link is cleared, so
							// each protection absorbs only one hit.
							EndProtectAction(sender);
							target.Protector.unit = null;
							target.Protector.action = null;
						}

						// Starting the Damage scheduler here is what later makes beginNextAction
						// skip the opening pause when this target's own action comes up.
						if( sender != target ){
							// 攻撃の場合で、自分自身ではないときは反撃をさせる
							target.BeginScheduler(Chara.Scheduler.SchedulerType.Damage, true);
						}
						battleController.SendDamage(sender,target, combo, 1.0f - dmgRate);
					}
				}
				else if( effectType == EffectType.Heal || value2.Equals("OnHeal") )
				{
					battleController.SetComboCount(sender, combo);
					foreach( Chara.UnitController target in sender.Targets ){
						battleController.SendHeal(sender,target, combo);
					}
				}
				else if( effectType == EffectType.AddStatus )
				{
					battleController.SetComboCount(sender, combo);
					foreach( Chara.UnitController target in sender.Targets )
						battleController.AddStatus(sender,target, combo);
				}
				else if( effectType == EffectType.Escape ){
					foreach( Chara.UnitController target in sender.Targets ){
						battleController.SendUnitEscape(sender,target);
					}
				}
			}
			else if( value1.Equals("Camera"))
			{
				if( value2.Equals("BeginSkill")){
					battleController.BeginSkillCameraAnim(sender);
				}else if( value2.Equals("EndSkill")){
					battleController.EndSkillCameraAnim(sender);
				}
			}
			else if (value1.Equals("Cutin"))
			{
				if (value2.Equals("CutinStart"))
				{
					battleController.ShowCutin(sender);
				}
			}
		}
		else if( type == Chara.Scheduler.SchedulerMsgType.Yield )
		{
			if( IsYieldAllowed(sender, scheduler) ){
				BeginNextAction();
			}
			// 守護対象だった場合はpause解除する
			if( currentProtectors != null ){
				foreach( Chara.UnitController protector in currentProtectors ){
					if( sender == protector ){
						protector.PauseScheduler();
						currentActionSet.unit.ResumeScheduler();
						Common.Debug.Log("Wait protect");
						break;
					}
				}
			}
		}
		else if( type == Chara.Scheduler.SchedulerMsgType.Effect )
		{
			OnEffectMsg(sender, option);
		}
		else if( type == Chara.Scheduler.SchedulerMsgType.Name )
		{
			OnSkillNameMsg(sender, option);
		}
		else if( type == Chara.Scheduler.SchedulerMsgType.End )
		{
			battleController.ResetSkillCameraAnim();
			if( isRunning && currentActionSet != null && sender == currentActionSet.unit && IsActionScheduler(scheduler) ){
				BeginNextAction();
			}
		}
	}

	// リザーブユニットを返す
	public Chara.UnitController[] GetReserveUnits()
	{
		List<Chara.UnitController> units = new List<Chara.UnitController>();
		foreach( ActionSet ac in reservedQueue ){
			if( ac != null ){
				units.Add(ac.unit);
			}
		}
		if( units == null || units.Count <= 0 ){
			return null;
		}
		return units.ToArray();
	}

	// 次アクション開始を許可
	// 確認後、trueであれば次アクション開始する
	protected bool IsYieldAllowed(Chara.UnitController sender, Chara.Scheduler scheduler)
	{
		// 高速モードであればアクションを待つ
		if (SpeedController.BattleSpeed == 0.5f)
		{
			return false;
		}

		return isRunning && currentActionSet != null && nextActionSet != null && nextActionSet.action != null && sender == currentActionSet.unit && sender.areaId == nextActionSet.unit.areaId && IsActionScheduler(scheduler) && !battleController.IsSkillCaemraRunning();
	}

	/// <summary>
	/// In PostStatus, OnEffect applies the stored status, and End drops the unit so that
	/// IsPostStatusRunning turns false once all units finish.
	/// </summary>
	protected void OnPostStatusSchedulerMsg(Chara.UnitController sender, Chara.Scheduler scheduler, Chara.Scheduler.SchedulerMsgType type, string[] option)
	{
		if( type == Chara.Scheduler.SchedulerMsgType.CallFunc )
		{
			if( option.Length < 2 ){
				Common.Debug.LogError( "Invalid options." );
				return;
			}
			string value1 = option[0];
			string value2 = option[1];
			if( value1.Equals("Target") )
			{
				if( value2.Equals("OnEffect") && postStatusDict.ContainsKey(sender) ){
					battleController.OnPostStatusEffect(sender, postStatusDict[sender]);
				}
			}
		}
		else if( type == Chara.Scheduler.SchedulerMsgType.Effect )
		{
			OnEffectMsg(sender, option);
		}
		else if( type == Chara.Scheduler.SchedulerMsgType.Name )
		{
			OnSkillNameMsg(sender, option);
		}
		else if( type == Chara.Scheduler.SchedulerMsgType.End )
		{
			if( postStatusDict.ContainsKey(sender) ){
				postStatusDict.Remove(sender);
			}
		}
	}


	/// <summary>
	/// option[0] is the effect name, option[1] an EffectRootType name, option[2..4] position,
	/// rotation and scale strings, and option[5] a flip flag. Units in area -1 get the z of
	/// position and scale mirrored; rotation is not mirrored.
	/// </summary>
	protected void OnEffectMsg(Chara.UnitController sender, string[] option)
	{
		Chara.Scheduler.EffectRootType rootType = (Chara.Scheduler.EffectRootType)System.Enum.Parse(typeof(Chara.Scheduler.EffectRootType), option[1]);
		UnityEngine.Vector3 position= GetVector3(option[2]);
		UnityEngine.Vector3 rotation= GetVector3(option[3]);
		UnityEngine.Quaternion rotationQ = UnityEngine.Quaternion.Euler(rotation);
		UnityEngine.Vector3 scale	= GetVector3(option[4]);
		bool isPlayerFlip = bool.Parse(option[5]);
		if( isPlayerFlip && sender.areaId == -1 ){
			scale.z = scale.z * -1.0f;
			position.z = position.z * -1.0f;
		}
		battleController.AddEffect(sender, option[0], rootType, position,rotationQ,scale);
	}

	/// <summary>
	/// The duration is parsed from option[1] with invariant culture and falls back to 2 s, with an
	/// error logged, if it does not parse; with no current action the skill index passed on is 0.
	/// </summary>
	protected void OnSkillNameMsg(Chara.UnitController sender, string[] option)
	{
		float duration = 2.0f;
		float dtemp = 2.0f;
		if(float.TryParse(option[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dtemp ) ){
			duration = dtemp;
		}else{
			Common.Debug.LogErrorFormat("Scheduler: Invalid duration for Name command: {0}", option[1]);
		}
		int currentSkillIndex = 0;
		if( currentActionSet != null ){
			currentSkillIndex = currentActionSet.skillIndex;
		}
		battleController.ShowSkillName(sender, option[0], duration, currentSkillIndex);
	}

	//---------------------------------------
	protected void EndProtectAction(Chara.UnitController sender)
	{
		if( currentActionSet != null && sender == currentActionSet.unit && currentProtectors != null){
			foreach( Chara.UnitController protector in currentProtectors ){
				protector.ResumeScheduler();
				Common.Debug.Log("End protect");
			}
			currentProtectors = null;
		}
	}

	// アクションSchedulerか
	public bool IsActionScheduler(Chara.Scheduler scheduler)
	{
		if( scheduler.Type == Chara.Scheduler.SchedulerType.Attack			||
			scheduler.Type == Chara.Scheduler.SchedulerType.Heal			||
			scheduler.Type == Chara.Scheduler.SchedulerType.Support			||
			scheduler.Type == Chara.Scheduler.SchedulerType.Skill			){
			return true;
		}
		return false;
	}

	//------------------------------------------
	public UnityEngine.Vector3 GetVector3(string str)
	{
		UnityEngine.Vector3 vec = new UnityEngine.Vector3(0,0,0);
		string[] parameters = str.Split("(),".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

		vec.x = float.Parse(parameters[0], System.Globalization.CultureInfo.InvariantCulture);
		vec.y = float.Parse(parameters[1], System.Globalization.CultureInfo.InvariantCulture);
		vec.z = float.Parse(parameters[2], System.Globalization.CultureInfo.InvariantCulture);

		return vec;
	}

	public bool IsPostStatusRunning()
	{
		return postStatusDict.Count > 0;
	}

	/// <summary>
	/// status.Effect must name a SchedulerType, otherwise Enum.Parse throws. An already-tracked
	/// unit or a unit without that scheduler is ignored, and the unit targets only itself.
	/// </summary>
	public void BeginPostStatus(Chara.UnitController unit, Data.Local.StatusData status)
	{
		if( !postStatusDict.ContainsKey(unit)){
			Chara.Scheduler.SchedulerType type = (Chara.Scheduler.SchedulerType)System.Enum.Parse(typeof(Chara.Scheduler.SchedulerType), status.Effect);
			if( unit.HasScheduler(type) ){
				unit.BeginScheduler(type, true);
				postStatusDict.Add(unit, status);
				unit.Targets = new Chara.UnitController[1];
				unit.Targets[0] = unit;
			}
		}
	}

}
}
