/*
 * Speed-selection panel: each button's index in the list is a speed mode, and the selected button
 * gets a distinct sprite.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Battle{
public class BattleSpeedController : MonoBehaviour {
	public List<GameObject>	SpeedButtonList;

	private void Start(){
		RebuildSpeedButton();
	}

	public void RebuildSpeedButton(){
		for( int i = 0; i < SpeedButtonList.Count; i++){
			UIButton btn = SpeedButtonList[i].GetComponent<UIButton>();
			btn.normalSprite = SpeedController.GetSpeedSpriteName( i, i == SpeedController.SpeedMode);
		}
	}

	public void OnPressSpeedButton( GameObject inButton ){
		for( int i = 0; i < SpeedButtonList.Count; i++){
			if( inButton == SpeedButtonList[i] ){
				// A button that is not in the list leaves the mode unchanged, but the panel still
				// refreshes and closes.
				SpeedController.SpeedMode = i;
			}
		}
		RebuildSpeedButton();
		gameObject.SetActive(false);
	}

	public void OnOutsideTap(){
		gameObject.SetActive(false);
	}

}
}
