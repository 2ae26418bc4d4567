/*
 * Plays the "LoginBonusAnim" state for one login bonus entry. Init links the ListLoginBonusRoot,
 * which starts the animation at once, and routes the root's animation strings to
 * LoginBonusController.OnAnimAction.
 */
using UnityEngine;

namespace Menu {
	public class ListLoginBonusController : MonoBehaviour {
	
		public UILabel			Name;
		public UILabel			Desc;
		public UILabel			Num;
		public GameObject		Stamp;
		
		public Animator			anim;
		
		
		protected LoginBonusController loginBonus;
		public LoginBonusController LoginBonus { 
			get { return loginBonus; } }
		
		public ListLoginBonusRoot loginRoot;
		
		public void Init(LoginBonusController inLoginBonus)
		{
			loginBonus = inLoginBonus;
			
			loginRoot.Init(this);
			loginRoot.animAction = inLoginBonus.OnAnimAction;
		}
		
		public void AnimStart() 
		{
			anim.Play("LoginBonusAnim",0,0);
		}
		
		/// <summary>
		/// Hands control back to the LoginBonusController so it can start the next animation.
		/// </summary>
		public void AnimNext() 
		{
			if(loginBonus != null)
				loginBonus.AnimStart();
			
		}
		
		public void AnimStop() 
		{
			anim.Stop();
		}
		
		public void AnimSetLength(float length)
		{
			// length is normalized time; for example 0.5 jumps to the middle of the state.
			anim.Play("LoginBonusAnim",0,length);
		}
		
		public void AnimSpeed(float speed = 1.0f)
		{
			anim.speed = speed;
		}
		
		
	}
}
