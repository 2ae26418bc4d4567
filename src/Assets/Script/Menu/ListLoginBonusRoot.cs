/*
 * Relays animation calls to its ListLoginBonusController. Every call is skipped until Init sets
 * the controller. Init starts the animation at once, and AnimTest forwards a string to animAction.
 */
using UnityEngine;

namespace Menu {
public class ListLoginBonusRoot : MonoBehaviour {

	protected ListLoginBonusController ListController;
	public System.Action<string> animAction;
	
	public void Init(ListLoginBonusController inLogin)
	{
		ListController = inLogin;
		if(ListController != null)
			AnimStart();
		
	}
	
	protected void AnimStart() 
	{
		if(ListController != null)
			ListController.AnimStart();
	}
	
	public void AnimNext() 
	{
		if(ListController != null)
			ListController.AnimNext();
	}
	
	public void AnimStop() 
	{
		if(ListController != null)
			ListController.AnimStop();
	}
	
	/// <summary>
	/// animAction is set by ListLoginBonusController.Init to the bonus controller's OnAnimAction.
	/// </summary>
	public void AnimTest(string str)
	{
		if(animAction != null) {
			animAction(str);
		}
	}
	
}
}
