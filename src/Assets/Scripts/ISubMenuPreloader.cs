namespace Menu
{
	/// <summary>
	/// パネルを開く前に必要なデータを読み込む.
	/// </summary>
	public interface ISubMenuPreloader
	{
		void Preload(MenuController menuController);
	}
}
