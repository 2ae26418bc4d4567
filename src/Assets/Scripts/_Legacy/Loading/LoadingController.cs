/*
 * Menu parameter that carries login bonus data.
 */
using UnityEngine;

namespace Menu
{
  // ログイン情報
  public class LoginParam : SubMenuParam
  {
    public Data.LoginBonusData loginBonusParam
    {
      get;
      set;
    }
  }
}
