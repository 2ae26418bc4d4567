using System.Collections;
using System.Reflection;

namespace Data
{
	/// <summary>
	/// 属性
	/// </summary>
	public enum ElementType
	{
		None,
		Fire,
		Water,
		Wood,
		Light,
		Dark,
	}

	/// <summary>
	/// 所持ユニット (UserParty の要素)
	/// </summary>
	public class UnitData : AwsObject<UnitData>
	{
		/// <summary>
		/// 助っ人(フレンド)ユニットの枠に入るインスタンスID
		/// </summary>
		public const string FriendInstanceID = "Friend";

		public UnitData() : base(null, null)
		{
			Init();
		}

		public UnitData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
			Init();
		}

		/// <summary>
		/// マスターの行から表示用のユニットを作る (Lv1, 未所持)
		/// </summary>
		public UnitData(Table.UnitData unit) : base(null, null)
		{
			Init();
			UnitID = unit.UnitID;
		}

		/// <summary>
		/// 助っ人の枠 (助っ人がいないときの空きユニット)
		/// </summary>
		public UnitData(bool isFriend) : base(null, null)
		{
			Init();
			if (isFriend)
			{
				AsFriendUnit();
			}
		}

		public string UnitID { get; protected set; }
		public string InstanceID { get; set; }
		public int UnitLv { get; set; }
		public int UnitExp { get; protected set; }
		public int LvExt { get; protected set; }
		public int HPExt { get; protected set; }
		public int AtkExt { get; protected set; }
		public int HealExt { get; protected set; }
		public int SpdExt { get; protected set; }
		public int Favorite { get; set; }
		public int FriendUnit { get; protected set; }

		protected void Init()
		{
			UnitID = string.Empty;
			InstanceID = string.Empty;
			UnitLv = 1;
		}

		/// <summary>
		/// マスターに載っているユニットか (空き枠でない)
		/// </summary>
		public bool IsValidUnit()
		{
			return !string.IsNullOrEmpty(UnitID);
		}

		public bool IsFriendUnit()
		{
			return FriendUnit == 1 || InstanceID == FriendInstanceID;
		}

		public void AsFriendUnit()
		{
			FriendUnit = 1;
			InstanceID = FriendInstanceID;
		}

		/// <summary>
		/// 進化先があるか
		/// </summary>
		public bool HasEvolution()
		{
			return Table.TableManager.GetUnitData(UnitID).GetEvolveTo() != null;
		}

		/// <summary>
		/// 今進化できるか (進化先があり、レベルが上限に達している)
		/// </summary>
		public bool CanEvolution()
		{
			return HasEvolution() && IsExceededMaxLevel();
		}

		/// <summary>
		/// レベルがマスターの上限に達しているか
		/// </summary>
		public bool IsExceededMaxLevel()
		{
			return UnitLv >= Table.TableManager.GetUnitData(UnitID).GetLevelMax();
		}

		/// <summary>
		/// デバッグでサーバーのレベルを書き換えたときに合わせる
		/// </summary>
		public void SetLevelForDebug(int level)
		{
			UnitLv = level;
			UnitExp = Chara.Util.CalcExpFromLv(Table.TableManager.GetUnitData(UnitID), level);
		}

		public MutableUnitData Clone()
		{
			MutableUnitData data = new MutableUnitData();
			data.UnitID = UnitID;
			data.InstanceID = InstanceID;
			data.UnitLv = UnitLv;
			data.UnitExp = UnitExp;
			data.LvExt = LvExt;
			data.HPExt = HPExt;
			data.AtkExt = AtkExt;
			data.HealExt = HealExt;
			data.SpdExt = SpdExt;
			data.Favorite = Favorite;
			data.FriendUnit = FriendUnit;
			return data;
		}

		#region Comparer
		// 並び替え (SortType の順). 値の大きいものが先、IDと入手順は古いものが先

		public abstract class UnitComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				UnitData a = (UnitData)x;
				UnitData b = (UnitData)y;
				int ret = Compare(a, b, Table.TableManager.GetUnitData(a.UnitID), Table.TableManager.GetUnitData(b.UnitID));
				if (ret == 0)
				{
					ret = CompareInstanceID(a, b);
				}
				return ret;
			}

			protected abstract int Compare(UnitData a, UnitData b, Table.UnitData ta, Table.UnitData tb);

			protected static int CompareInstanceID(UnitData a, UnitData b)
			{
				long ia, ib;
				if (long.TryParse(a.InstanceID, out ia) && long.TryParse(b.InstanceID, out ib))
				{
					return ia.CompareTo(ib);
				}
				return string.CompareOrdinal(a.InstanceID, b.InstanceID);
			}

			protected static ElementType GetElement(Table.UnitData unit)
			{
				ElementType element;
				if (System.Enum.TryParse(unit.Element, out element))
				{
					return element;
				}
				return ElementType.None;
			}
		}

		public class IDComparer : UnitComparer
		{
			protected override int Compare(UnitData a, UnitData b, Table.UnitData ta, Table.UnitData tb)
			{
				return ta.LibraryID.CompareTo(tb.LibraryID);
			}
		}

		public class RarityComparer : UnitComparer
		{
			protected override int Compare(UnitData a, UnitData b, Table.UnitData ta, Table.UnitData tb)
			{
				return tb.Rarity.CompareTo(ta.Rarity);
			}
		}

		public class FavoriteComparer : UnitComparer
		{
			protected override int Compare(UnitData a, UnitData b, Table.UnitData ta, Table.UnitData tb)
			{
				return b.Favorite.CompareTo(a.Favorite);
			}
		}

		public class HPComparer : UnitComparer
		{
			protected override int Compare(UnitData a, UnitData b, Table.UnitData ta, Table.UnitData tb)
			{
				return Chara.Util.CalcUnitHp(tb, b.UnitLv, b.HPExt).CompareTo(Chara.Util.CalcUnitHp(ta, a.UnitLv, a.HPExt));
			}
		}

		public class AttackComparer : UnitComparer
		{
			protected override int Compare(UnitData a, UnitData b, Table.UnitData ta, Table.UnitData tb)
			{
				return Chara.Util.CalcUnitAttack(tb, b.UnitLv, b.AtkExt).CompareTo(Chara.Util.CalcUnitAttack(ta, a.UnitLv, a.AtkExt));
			}
		}

		public class SpeedComparer : UnitComparer
		{
			protected override int Compare(UnitData a, UnitData b, Table.UnitData ta, Table.UnitData tb)
			{
				return Chara.Util.CalcUnitSpeed(tb, b.UnitLv, b.SpdExt).CompareTo(Chara.Util.CalcUnitSpeed(ta, a.UnitLv, a.SpdExt));
			}
		}

		public class HealComparer : UnitComparer
		{
			protected override int Compare(UnitData a, UnitData b, Table.UnitData ta, Table.UnitData tb)
			{
				return Chara.Util.CalcUnitHeal(tb, b.UnitLv, b.HealExt).CompareTo(Chara.Util.CalcUnitHeal(ta, a.UnitLv, a.HealExt));
			}
		}

		public class LevelComparer : UnitComparer
		{
			protected override int Compare(UnitData a, UnitData b, Table.UnitData ta, Table.UnitData tb)
			{
				return b.UnitLv.CompareTo(a.UnitLv);
			}
		}

		/// <summary>
		/// 入手順 (インスタンスIDの古い順)
		/// </summary>
		public class ReceiveComparer : UnitComparer
		{
			protected override int Compare(UnitData a, UnitData b, Table.UnitData ta, Table.UnitData tb)
			{
				return CompareInstanceID(a, b);
			}
		}

		public class ElementCpmparer : UnitComparer
		{
			protected override int Compare(UnitData a, UnitData b, Table.UnitData ta, Table.UnitData tb)
			{
				return GetElement(ta).CompareTo(GetElement(tb));
			}
		}

		public class TypesCpmparer : UnitComparer
		{
			protected override int Compare(UnitData a, UnitData b, Table.UnitData ta, Table.UnitData tb)
			{
				return string.CompareOrdinal(ta.TypeDesc, tb.TypeDesc);
			}
		}

		public class CostCpmparer : UnitComparer
		{
			protected override int Compare(UnitData a, UnitData b, Table.UnitData ta, Table.UnitData tb)
			{
				return tb.UnitCost.CompareTo(ta.UnitCost);
			}
		}
		#endregion
	}

	/// <summary>
	/// 計算用に書き換えるユニットの写し (UnitData.Clone)
	/// </summary>
	public class MutableUnitData : UnitData
	{
		public MutableUnitData() : base()
		{
		}
	}
}
