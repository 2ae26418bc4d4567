/*
 * Plain request payloads for starting a battle and for reporting its result. They do not derive
 * from AwsObject, so the reflection loader and token methods of AwsObject do not apply to them,
 * and their public setters are assigned directly.
 */
namespace Data {
	public class BattleRequestData {
		public BattleRequestData () {
		}

		public int UserID {
			get;
			set;
		}

		/// <summary>
		/// MapのPos
		/// </summary>
		public string UserPos {
			get;
			set;
		}

		public double UserStamina {
			get;
			set;
		}

		public long StaminaUpdateTime {
			get;
			set;
		}

		public string EnemyPartyInsID {
			get;
			set;
		}

		public string MapAreaID {
			get;
			set;
		}

		public string	FormationPageID {
			get;
			set;
		}

		/// <summary>
		/// デモシナリオスクリプト名
		/// </summary>
		public string	DemoScriptName {
			get;
			set;
		}

		public string	DeviceKey {
			get;
			set;
		}
	}
	public class BattleResultRequest {
		public BattleResultRequest () {
			// DefeatBoss starts false; the drop arrays start null rather than empty, and the
			// numbers start at 0.
			DefeatBoss = false;
		}

		public int UserID {
			get;
			set;
		}

		public string MapAreaID {
			get;
			set;
		}

		public string EnemyPartyInsID {
			get;
			set;
		}

		public string EnemyPatternID {
			get;
			set;
		}

		public int BossExp {
			get;
			set;
		}

		public int UserExp {
			get;
			set;
		}

		public bool DefeatBoss {
			get;
			set;
		}

		public DropItemSet[] DroppedUnits {
			get;
			set;
		}

		public DropItemSet[] DroppedItems {
			get;
			set;
		}

		public DropItemSet[] DroppedMaterials {
			get;
			set;
		}

		public int DroppedMoney {
			get;
			set;
		}

		public enum ResultType {
			Win,
			Lose,
			Quit,
		}
	}
}
