/*
 * Sacrifice unit icon for the evolution menu. OnPress records press state and a deadline one
 * TapLength later. While the press is held, GetUnit returns the unit once the deadline passes and
 * then sets a new one, so it can return the unit at most once per second. OnPressIcon sets
 * IsPressFlag only while IsActive.
 */
using UnityEngine;
using Data;

namespace Menu {
	public class ListSacrificeIconController : MonoBehaviour {
		
		public EvolutionMenuController parent_;
		
		public UITexture	sacrificeIconTex;
		public UISprite		sacrificeFrameSp;
		public UISprite		sacrificeRareSp;
		public UISprite		sacrificeElementSp;
		public UILabel 		sacrificeLabel;
		
		protected float beginTime;
		private readonly float TapLength = 1.0f;			/// タップと判定する時間
		
		protected UnitData unitData;
		public UnitData UnitData {
			get {return unitData;}
			set {unitData = value;}
		}
		
		protected MenuController menuController;
		protected float longTapInterval = 0.3f;
		
		protected bool isPress = false;
		public bool IsActive = true;
		
		public bool IsPressFlag {
			get {return isPress;}
			set {isPress = value;}
		}

		public System.Action<UnitData> unitDataAction;
						
		
		public void Init(MenuController inMenu, UnitData inUnit) 
		{
			menuController = inMenu;
			unitData = inUnit;
			// Clears the press state so a reused icon does not report an old press.
			isPress = false;
			tapFlag = false;
			longTapCnt = 0;
			
		}
		
		bool tapFlag;
		float longTapCnt;
		public void Update() {
			
		}
		
		void OnPress(bool pressed) 
		{
			tapFlag = pressed;
			// The deadline is also reset on release, but GetUnit ignores it because tapFlag is
			// false.
			longTapCnt = Time.realtimeSinceStartup + TapLength;
		}
		
		public UnitData GetUnit() {
			// Example: pressed at t=5.0 and polled at t=6.1, it returns the unit and sets the next
			// deadline to 7.1.
			if(tapFlag && longTapCnt < Time.realtimeSinceStartup) {
				tapFlag = false;
				longTapCnt = Time.realtimeSinceStartup + TapLength;
				return unitData;
			}
			return null;
		}
		
		public void OnPressIcon()
		{
			if(IsActive)
				isPress = true;
		
		}
		
	}
}
