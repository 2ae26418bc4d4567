namespace Menu
{
	/// <summary>
	/// ユニット一覧の並び順. SortDialogController.SortTypeNames の並びと一致させること.
	/// </summary>
	public enum SortType
	{
		ID,
		Rarity,
		Favorite,
		HP,
		Attack,
		Speed,
		Heal,
		Level,
		Receive,
		Element,
		Type,
		Cost,
	}
}
