namespace Menu
{
	/// <summary>
	/// ユニット一覧の選択方法.
	/// </summary>
	public enum UnitListFunctionType
	{
		UnitSelect,
		UnitSelectMulti,
	}
}
