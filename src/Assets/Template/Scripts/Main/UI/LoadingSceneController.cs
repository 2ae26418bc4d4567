using UnityEngine;

public class LoadingSceneController : MonoBehaviour 
{
  protected Chara.UnitController unit;
  protected bool init;

  // Use this for initialization
  void Start () 
  {
    // Needs a Chara.UnitController in the children.
    unit = this.GetComponentInChildren<Chara.UnitController>();

    unit.SetForward(new Vector3(0f, 0f, -1f));

    init = false;
  }

  // Update is called once per frame
  void Update () 
  {
    if (!init)
    {
      // Set once, on the first Update after Start.
      unit.SetAnimationLoop(true);
      unit.SetAnimation("Idle");
      init = true;
    }
  }
}
