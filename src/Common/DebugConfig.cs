/*
 * Holds tunable battle and stamina settings in one process-wide instance created when the class
 * loads, with defaults set by the private constructor.
 */
using Data;

public sealed class DebugConfig
{
	private	DebugConfig()
	{
		BattleTimeScale	= 1.0f;
		DebugActionArea	= ActionData.ActionArea.Single;
		ConsumeStamina		= true;
		StaminaRecoverTimeSpan		= 20;
		StaminaConsumeSpeed		= 2.0f;
		UnitHpRecoverRate	= 1.6f;
	}

	private	static	DebugConfig	instance	= new DebugConfig();
	public	static	DebugConfig Instance
	{
		get
		{
			return	instance;
		}
	}

	/// <summary>
	/// Always false, and it has no setter.
	/// </summary>
	public	bool ShowSchedulerLog
	{
		get
		{
			return	false;
		}
	}
	public	float BattleTimeScale
	{
		get;
		set;
	}
	public	ActionData.ActionArea DebugActionArea
	{
		get;
		set;
	}
	public	bool ConsumeStamina
	{
		get;
		set;
	}
	/// <summary>
	/// Not set in the constructor, so it starts false.
	/// </summary>
	public	bool AutoBattleMode
	{
		get;
		set;
	}
	public	long StaminaRecoverTimeSpan
	{
		get;
		set;
	}
	public	float StaminaConsumeSpeed
	{
		get;
		set;
	}
	public	float UnitHpRecoverRate
	{
		get;
		set;
	}
}
