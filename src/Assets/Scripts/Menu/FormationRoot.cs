using UnityEngine;

namespace Menu
{
    /// <summary>
    /// 編成画面のリーダー/フレンド表示パネル.
    /// </summary>
    public class FormationRoot : MonoBehaviour
    {
        public GameObject LeaderPanel;
        public GameObject FriendPanel;
    }
}
