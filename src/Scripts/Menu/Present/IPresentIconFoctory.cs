namespace Menu
{
	/// <summary>
	/// 報酬IDからアイコンを作る (PresentIconLoader).
	/// </summary>
	public interface IPresentIconFoctory
	{
		UnityEngine.GameObject Create(string id);
	}
}
