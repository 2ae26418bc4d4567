using Data;
using Network;

namespace Menu
{
// 戦闘結果表示のローダー．
// ユーザーデータを必要とする処理と
// アセットのインスタンスを同じオブジェクトで構築すると
// アセットの処理構築前に
// ユーザーデータの処理構築が完了してしまうので，
// そのためにインスタンスを直接構築せずに
// このローダーが行う．
public class BattleResultUILoader : UnityEngine.MonoBehaviour
{
	// Resultのコントローラ.
	public BattleResultUIController controller = null;

	public void Start()
	{
		// Adds the controller as a child, so it builds after this object's assets.
		NGUITools.AddChild(this.gameObject, controller.gameObject);
	}
}

} // namespace Menu
