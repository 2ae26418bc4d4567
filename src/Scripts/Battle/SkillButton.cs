using UnityEngine;

public class SkillButton : MonoBehaviour {

	public void OnPressSkill()
	{
	}
}
