/*
 * Holds one opponent row's labels and data; pressing it asks the parent OpponentsListController to
 * battle data_.
 */
using UnityEngine;
using Data;

namespace Menu {
	public class ListOpponentIconController : MonoBehaviour {
				
		public ListUnitIconController unitIcon_;
		public UILabel nameLabel_;
		public UILabel rankLabel_;
		public UILabel lastPlayedLabel_;
		public UILabel teamPowerLable_;

		public OpponentsListController parent_;
		public Opponent data_;
			
		public void OnPress() {
			parent_.BattleWith(data_);
		}
	}
}
