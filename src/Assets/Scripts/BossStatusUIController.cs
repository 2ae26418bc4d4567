/*
 * Adds a second SP bar for bosses on top of the base status icon: ready styling when it is full, a
 * proportional bar, and a hidden frame when only one SP value is passed.
 */
using UnityEngine;

public class BossStatusUIController : UnitStatusIconController {
	public UISprite spBar2Sprite;
	public GameObject spGaugeRoot2;
	public UISprite spBar2Frame;
	public GameObject spSkillReady2;
	
	override public void SetSp( int[] sp_ ) {
		base.SetSp( sp_ );
		if( sp_.Length > 1 ) {
			if ( sp_[1] < 0 ){
				// A negative value is clamped to 0 inside the caller's own array.
				sp_[1] = 0;
			}
			sp = sp_;
		
			if( sp[1] >= spMax[1] ) {
				spBar2Sprite.color = maxSpBarColor;
				spSkillReady2.gameObject.SetActive(true);
			}
			else {
				ShowReserveSkill( false );
				spBar2Sprite.color = defSpBarColor;
				spSkillReady2.gameObject.SetActive(false);
			}
			// 30 of 40 SP gives a bar scale of 0.75; overfull values are capped at 1.
			float spratio = (float)sp[1]/(float)spMax[1];
			if( spratio >= 1.0f ) {
				spratio = 1.0f;
			}

			Vector3 trans = spGaugeRoot2.transform.localScale;
			trans.x = spratio ;
			spGaugeRoot2.transform.localScale = trans;
		}
		else {
			if( spBar2Frame.gameObject.activeSelf )
				spBar2Frame.gameObject.SetActive( false );
		}
	}
}
