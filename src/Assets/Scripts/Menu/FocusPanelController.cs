/*
 * Resumes the demo through the menu controller when pressed, then destroys its own panel object.
 */
using UnityEngine;

namespace Menu
{
  public class FocusPanelController : MonoBehaviour
  {
    public MenuController menuController;

    public void OnPressFocus()
    {
      this.menuController.ResumeDemo();
      Object.Destroy(this.gameObject);
    }
  }
}
