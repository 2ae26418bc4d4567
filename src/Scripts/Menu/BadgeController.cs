/*
 * Shows a number on an optional label, updating the label text whenever Number is assigned.
 */
using UnityEngine;

namespace Menu
{
    public class BadgeController : MonoBehaviour
    {
        [SerializeField]
        protected UILabel badgeLabel;
        protected int _number;
        public int Number
        {
            get { return _number; }
            set
            {
                _number = value;
                // The value is stored even with no label, so the getter still works.
                if (badgeLabel != null)
                {
                    badgeLabel.text = _number.ToString();
                }
            }
        }
   }
}
