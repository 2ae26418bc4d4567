/*
 * Holds a dialog's title, message and button text; the button defaults to "OK".
 */
using UnityEngine;

namespace Menu
{
  public class DialogInfo
  {
    public string Title = string.Empty;
    public string Message = string.Empty;
    public string Button = "OK";
  }
}
