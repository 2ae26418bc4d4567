/*
 * Shows a unit's icon with HP and SP meters; each fill is current over max, HP is also colored by
 * that ratio, and SP reads only the first array entries.
 */
using UnityEngine;

using Data;
using Chara;

public class UnitIconController : MonoBehaviour
{
	public UISprite hpMeter;
	public UISprite spMeter;

	public ListUnitIconController unitIcon;

	public void SetUnit(UnitData unit)
	{
		unitIcon.LabelType = ListUnitIconController.LabelTypeList.None;
		unitIcon.UnitData = unit;
	}

	public void SetHp(int hp, int hpMax)
	{
		float ratio = (float)hp/(float)hpMax;
		hpMeter.fillAmount = ratio;
		hpMeter.color = Chara.Util.GetHpColor(ratio);
	}

	public void SetSp(int[] sp, int[] spMax)
	{
		float ratio = (float)sp[0]/(float)spMax[0];
		spMeter.fillAmount = ratio;
	}
}
