/*
 * Keeps the title start graphic visible and starts the game when the player taps the title. Update
 * resets the sprite alpha to 1 whenever it drops to 0 or below. ActiveTweenAlpha fires the submenu
 * animator trigger, disables the buttons on the other title menus so they can't be pressed during
 * the change, and hands control to the title controller.
 */
using UnityEngine;
using System.Collections.Generic;

public class TitleStartController : MonoBehaviour {


	public TweenAlpha tweenAlpha;
	public List<GameObject> OtherMenuList;
	public Menu.TitleController titleController;
	public Animator subMenuAnimator;
	private UISprite _sprite;


	// Use this for initialization
	void Start () {

		_sprite = this.GetComponent<UISprite> ();
	
	}
	
	// Update is called once per frame
	void Update () {

		// 今のアルファ値を取得しておく
		var nowAlpha = _sprite.color;
		
		// アルファ値が0以下なら1（不透明）に戻す
		if(nowAlpha.a <= 0) {
			nowAlpha.a = 1.0f;
		}
		
		// 再度色代入
		_sprite.color = nowAlpha;

	
	}


	public void ActiveTweenAlpha() {

		Debug.Log ("ToStart");
		
		if (null != subMenuAnimator) {
			subMenuAnimator.SetTrigger("ToStart");
		}
		
		if (null != OtherMenuList) {
			
			// Only the UIButton component is disabled; the objects themselves stay visible.
			foreach (GameObject obj in OtherMenuList) {
				
				UIButton obj_btn = obj.GetComponent<UIButton>();
				if (null != obj_btn) {
					obj_btn.enabled = false;
				}
			}
		}

		if (null != titleController) {
			titleController.OnTapTitle();
		}
		
	}


	public List<GameObject> GetOtherMenuList() {

		return OtherMenuList;
	}


}
