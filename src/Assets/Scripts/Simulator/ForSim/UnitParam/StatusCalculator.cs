/*
 * Derives a unit's effective HP, attack, heal and speed from its base data plus percentage
 * modifiers in its local status list. It also computes per-action damage, healing, turn-end
 * recovery, escape chance and drop multipliers. UnitController's stat properties call these
 * helpers on every read, so no value is cached. Damage and heal read the action set on the
 * attacker through GetCurrentAction, so BeginAction must run first. Random spread comes from
 * GetRandomValue, and action parameters are parsed from strings by GetEffectParamI and
 * GetEffectParamF.
 */
using Data;
using Data.Local;
using UnityEngine;

public class StatusCalculator : MonoBehaviour
{
	protected const float StrongAttackRate = 1.5f; //!< 攻撃力の増加率 (attacker side)
	protected const float WeakAttackRate = 0.75f; //!< 攻撃力の増加率 (attacker side)
	/// <summary>
	/// Used in CalcUnitSpeed on the final speed, and in CalcDamage on the attack before the action
	/// coefficient is applied.
	/// </summary>
	protected const float dyingPenaltyRate = 0.1f; //!< 瀕死状態の時にアクションに加えられる制約(攻撃力、スキルスピードが10%になる)				
	
	// ##### ブレ付きのステータスを算出 #####
	public static int GetRandomValue (int baseValue, float range)
	{
		// Adds a float offset within ±range of the base and truncates it toward zero. For base 100
		// and range 0.05 the offset is drawn from -5..5, giving 95 to 105.
		return baseValue + (int)Random.Range (baseValue * -range, baseValue * range);
	}

	// ##### アクション効果パラメータの取得 #####
	protected static int GetEffectParamI (string[] param, int index, int def = 0)
	{
		// とりあえずインデックスだけ確認
		if (param != null && param.Length > index && param [index] != null) {
			int ret = def;
			// When parsing fails, TryParse writes 0 into ret. So def is returned only when the
			// slot is missing or null, not when its text is invalid.
			int.TryParse (param [index], out ret);
			return ret;
		}
		return def;
	}

	protected static float GetEffectParamF (string[] param, int index, float def = 0f)
	{
		// とりあえずインデックスだけ確認
		if (param != null && param.Length > index && param [index] != null) {
			float ret = def;
			// Invariant culture makes a decimal point parse the same on every device locale. As in
			// the int variant, unparsable text yields 0 rather than def.
			float.TryParse (param [index], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ret);
			return ret;
		}
		return def;
	}

	// ##### HPの算出 #####
	public static int CalcUnitHP (Chara.UnitController unit)
	{
		// Status values are percentage points added to a base of 100. HPUp entries of 20 and 10
		// give 130, so a UnitHP of 1000 becomes 1300. Unlike CalcCurrentHP there is no LocalData
		// null check, so LocalData must already be set.
		float hpup = 100.0f;
		foreach (StatusData s in unit.LocalData.StatusList.Items){
			if (s.StatusType == StatusData.StatusTypes.HPUp) {
				hpup += s.Value;
			}
		}
		return Mathf.CeilToInt(unit.Data.UnitHP * (hpup / 100.0f));
	}
	
	public static int CalcCurrentHP (Chara.UnitController unit)
	{
		if (unit.LocalData == null) {
			return 0;
		}
		float hpup = 100.0f;
		foreach (StatusData s in unit.LocalData.StatusList.Items){
			if (s.StatusType == StatusData.StatusTypes.HPUp) {
				hpup += s.Value;
			}
		}
		// CurrentHP is stored at the unscaled base, so the same HPUp factor is applied on read.
		// SetCurrentHP divides it back out.
		return Mathf.CeilToInt(unit.LocalData.CurrentHP * (hpup / 100.0f));
	}

	public static void SetCurrentHP (Chara.UnitController unit, int value)
	{
		float hpup = 100.0f;
		foreach (StatusData s in unit.LocalData.StatusList.Items){
			if (s.StatusType == StatusData.StatusTypes.HPUp) {
				hpup += s.Value;
			}
		}
		// This is the inverse of CalcCurrentHP: a value of 1300 with 130 percent stores 1000. The
		// stored value is then capped at the unscaled UnitHP.
		unit.LocalData.CurrentHP = (float)value / (hpup / 100.0f);
		if(unit.LocalData.CurrentHP > unit.Data.UnitHP){
			unit.LocalData.CurrentHP = unit.Data.UnitHP;
		}
	}

	// ##### 攻撃力の算出 #####
	public static int CalcUnitAttack (Chara.UnitController unit)
	{
		if (unit.LocalData == null) {
			return 0;
		}
		float attackrate = 100.0f;
		// Up and Down entries add and subtract percentage points with no floor. Enough AttackDown
		// can make the result zero or negative, and the int cast truncates.
		foreach (StatusData s in unit.LocalData.StatusList.Items){
			if (s.StatusType == StatusData.StatusTypes.AttackUp) {
				attackrate += s.Value;
			}
			if(s.StatusType == StatusData.StatusTypes.AttackDown){
				attackrate -= s.Value;
			}
		}
		return (int)(unit.Data.UnitAttack * (attackrate / 100.0f));
	}

	// ##### 回復力の算出 #####
	public static int CalcUnitHeal (Chara.UnitController unit)
	{
		if (unit.LocalData == null) {
			return 0;
		}
		float healrate = 100.0f;
		foreach (StatusData s in unit.LocalData.StatusList.Items){
			if (s.StatusType == StatusData.StatusTypes.HealUp) {
				healrate += s.Value;
			}
			if(s.StatusType == StatusData.StatusTypes.HealDown){
				healrate -= s.Value;
			}
		}
		return (int)(unit.Data.UnitHeal * (healrate / 100.0f));
	}

	// ##### スピードの算出 #####
	public static int CalcUnitSpeed (Chara.UnitController unit)
	{
		float speedrate = 100.0f;
		foreach (StatusData s in unit.LocalData.StatusList.Items){
			if (s.StatusType == StatusData.StatusTypes.SpeedUp) {
				speedrate += s.Value;
			}
			if(s.StatusType == StatusData.StatusTypes.SpeedDown){
				speedrate -= s.Value;
			}
		}
		int speed = (int)(unit.Data.UnitSpeed * (speedrate / 100.0f));
		// A dying unit keeps 10 percent of its speed: speed 85 becomes 8 after truncation.
		if(unit.isDying){
			speed = (int)(((float)speed) * dyingPenaltyRate);
		}
		return speed;
	}
	
	/// <summary>
	/// Cuts stack multiplicatively, not additively: two 50 percent entries leave 0.5 × 0.5 = 0.25,
	/// returned as 25. Each factor is clamped to 0..1 and the product is floored at 0.1, so damage
	/// keeps at least 10 percent of its pre-cut value.
	/// </summary>
	protected static float CalcDamageCutPercentage(Chara.UnitController unit){
		float range = 1f;
		foreach(StatusData s in unit.LocalData.StatusList.Items){
			if(s.StatusType == StatusData.StatusTypes.DamageCut){
				range *= Mathf.Clamp01(1f - (s.Value / 100f));
			}
		}
		if(range < 0.1f){
			range = 0.1f;
		}
		return range * 100f;
	}
	
	// ##### 攻撃ダメージ算出 #####
	public static int CalcDamage (Chara.UnitController unit, Chara.UnitController target)
	{
		int ret = 0;
		bool checkElement = true; //!< 属性チェックに使うフラグ
		
		// Unit.Attack already includes status modifiers. The dying penalty is applied here, not
		// inside CalcUnitAttack.
		int attack = unit.Attack;
		if(unit.isDying){ //生死が怪しい状態になっていると、攻撃力が10%になる
			attack = (int)(((float)attack) * dyingPenaltyRate);
		}
		
		// アクションデータのダメージ係数を参照
		ActionData action = unit.GetCurrentAction ();
		if (action != null) {
			if (action.EffectType == ActionData.EffectIDType.Damage) {
				// 通常ダメージ
				float coef = 1.0f;
				coef = GetEffectParamF (action.EffectParam, 0, 1.0f);
				// Attack 200 with coefficient 1.5 gives 300, spread by ±5 percent. A missing first
				// parameter uses 1.0, but unparsable text gives 0.
				ret = GetRandomValue ((int)((float)attack * coef), 0.05f);
				// Results under 0.1 percent of the target's MaxHP drop to zero: against 1,000,000
				// MaxHP, anything below 1000 deals nothing.
				if (ret < target.MaxHP * 0.001f) {
					ret = 0;			//絶望的に不利な条件が指定された場合、ダメージゼロ
				}
			} else if (action.EffectType == ActionData.EffectIDType.DamageFix) {
				// 固定ダメージ
				ret = GetEffectParamI (action.EffectParam, 0, 0);
				checkElement = false;	// 固定ダメージだと属性チェックしない
			} else {
				DebugInfo.SendError("Invalid action data for damage. UnitID:" + unit.Data.UnitID);
				// This path uses the unscaled base attack, without status modifiers, the dying
				// penalty or any coefficient.
				ret = GetRandomValue (unit.Data.UnitAttack, 0.05f);	// 適当ダメージ
			}
		} else {
			DebugInfo.SendError("Action data did not find. UnitID:" + unit.Data.UnitID);
			ret = GetRandomValue (unit.Data.UnitAttack, 0.05f);
		}

		// 属性チェック
		if (checkElement) {
			if (IsStrongElement (unit, target)) {
				ret = (int)((float)ret * StrongAttackRate);;
			}
			if (IsWeakElement (unit, target)) {
				ret = (int)((float)ret * WeakAttackRate);;
			}
		}
		// The target's damage cut applies on every branch, fixed damage included, after the
		// element step.
		float cut = CalcDamageCutPercentage(target);
		ret = (int)((float)ret * cut/100f);
		return ret;
	}
	
	/// ##### 回復力算出 #####
	public static int CalcHeal (Chara.UnitController unit, Chara.UnitController target, int stamina)
	{
		// Heal power is the average of caster and target heal stats, each already status-adjusted.
		int healSpd = (unit.Heal + target.Heal) / 2;
		// With stamina under 2, units in area 1 produce no healing. CalcPostRecover keeps the same
		// rule.
		if (stamina < 2 && unit.areaId == 1) {
			return 0;
		}
		int ret = 0;
		ActionData action = unit.GetCurrentAction ();
		if (action != null) {
			if (action.EffectType == ActionData.EffectIDType.Heal) {
				float coef = 1.0f;
				// EffectParam must hold at least one entry here. An unparsable value leaves coef
				// at 0.
				float.TryParse (action.EffectParam [0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out coef);
				ret = GetRandomValue ((int)(healSpd * coef), 0.05f);
			} else {
				Common.Debug.LogError ("Invalid action data for heal. Unit:" + unit.Data.UnitName_jp);
				ret = GetRandomValue (healSpd, 0.05f);	// 適当回復
			}
		} else {
			Common.Debug.LogError ("Action data did not find. Unit:" + unit.Data.UnitName_jp);
			// With no current action, the spread is taken around the base attack value instead of
			// heal power.
			ret = GetRandomValue (unit.Data.UnitAttack, 0.05f);
		}
		return ret;
	}
	
	public static int CalcPostRecover (Chara.UnitController unit, StatusData status, int stamina)
	{
		if (stamina < 2 && unit.areaId == 1) {
			return 0;
		}
		// The cast applies to the sum before integer halving: status value 40 and heal 61 give 101
		// / 2 = 50, then ±5 percent.
		return GetRandomValue ((int)(status.Value + unit.Heal) / 2, 0.05f);
	}
	
	/// ##### 逃げ成功率 #####
	public static int CalcEscapeRate (Chara.UnitController unit)
	{
		ActionData action = unit.GetCurrentAction ();
		// The first parameter is a fraction, so 0.3 returns 30. A current action must be set.
		return (int)(GetEffectParamF(action.EffectParam, 0, 0.0f) * 100.0f);
	}
	
	/// ##### 蘇生 #####
	public static bool HasRevice(Chara.UnitController unit)
	{
		// Only turn-end statuses from GetPostStatus are scanned, so a Revive entry in any other
		// phase is not found.
		StatusData[] sts = unit.GetPostStatus();
		foreach(StatusData st in sts)
		{
			if(st.StatusType == StatusData.StatusTypes.Revive){
				return true;
			}
		}
		return false;
	}
	
	/// ##### 属性計算 #####
	public static bool IsStrongElement(Chara.UnitController unit, Chara.UnitController target)
	{
		// Fire, Wood and Water form a cycle, while Light and Dark are each strong against the
		// other.
		if( (unit.Data.Element == ElementType.Fire && target.Data.Element == ElementType.Wood) ||
			(unit.Data.Element == ElementType.Wood && target.Data.Element == ElementType.Water) ||
			(unit.Data.Element == ElementType.Water && target.Data.Element == ElementType.Fire) ||
			(unit.Data.Element == ElementType.Light && target.Data.Element == ElementType.Dark) ||
			(unit.Data.Element == ElementType.Dark && target.Data.Element == ElementType.Light) )
		{
			return true;
		}
		return false;
	}
		
	public static bool IsWeakElement(Chara.UnitController unit, Chara.UnitController target)
	{
		// Only the three-element cycle has a weak direction, so Light and Dark never trigger the
		// 0.75 rate.
		if( (unit.Data.Element == ElementType.Fire && target.Data.Element == ElementType.Water) ||
			(unit.Data.Element == ElementType.Water && target.Data.Element == ElementType.Wood) ||
			(unit.Data.Element == ElementType.Wood && target.Data.Element == ElementType.Fire))
		{
			return true;
		}
		return false;
	}
	
	
	/// ##### 討伐ドロップアップ率 #####
	public static float CalcDropUpRate(Chara.UnitController unit)
	{
		// DropUp entries add percentage points and the total is returned as a multiplier: a single
		// +50 entry gives 1.5.
		float r = 100;
		foreach (StatusData s in unit.LocalData.StatusList.Items){
			if (s.StatusType == StatusData.StatusTypes.DropUp) {
				r += s.Value;
			}
		}
		return ((float)r / 100.0f);
	}
}
