namespace Menu
{
	/// <summary>
	/// ダイアログの遷移ID (AnimationHandler.TransitionClip.index).
	/// </summary>
	public enum AnimationTrigger
	{
		Open = 0,
		Close = 1,
	}
}
