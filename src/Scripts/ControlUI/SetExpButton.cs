/*
 * On press, passes the inspector-set bossExp to the assigned church menu, if one is set;
 * ScrollParam carries a scroll value.
 */
using UnityEngine;

namespace Menu
{
public class SetExpButton : MonoBehaviour
{
	public int bossExp = 0;
	public ChurchMenuController church = null;

	public void OnPressExpButton()
	{
		if(this.church != null) {
			this.church.SetBossExp(this.bossExp);
		}
	}
}

//</summary>
// サブメニュー用パラメータ．
//</summary>
public class ScrollParam : SubMenuParam
{
	public float scrollValue = 0f;
}

} // namespace Menu
