/*
 * Describes battle results and enemy parties in a nested list layout. Each list class writes
 * "Name": { "L" : [ before its items, wraps every item as { "M" : { ... }}, and closes with ]}.
 * Each item class lists "M" in GetIgnoreFieldNames, the same key its list wraps it in. Item
 * classes set defaults in Init from both constructors, so values missing from the data keep those
 * defaults. DropUnitData can also be turned into a UnitData.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Data
{
    public class DropUnitData : AwsObject<DropUnitData>
    {
        public DropUnitData() : base(null, null)
        {
            Init();
        }

        public DropUnitData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {
            Init();
        }

		public string GraphicPath { get; private set; }
		public int UnitLv { get; private set; }
        public string UnitID { get; private set; }
        public string UnitInsID { get; private set; }

        /// <summary>
        /// Defaults are empty strings and level 1.
        /// </summary>
        public void Init()
        {
			GraphicPath = string.Empty;
            UnitLv = 1;
            UnitID = string.Empty;
            UnitInsID = string.Empty;
        }

        public override IList<string> GetIgnoreFieldNames()
        {
            List<string> ignoreNames = new List<string>();
            ignoreNames.Add("M");

            return ignoreNames;
        }

        /// <summary>
        /// Builds a new UnitData and passes values as text through SetProperty, so UnitLv is turned
        /// into a string first. UnitInsID goes into the property named InstanceID, and GraphicPath
        /// is not carried over.
        /// </summary>
        public UnitData ToUnitData()
        {
            UnitData unit = new UnitData();
            unit.SetProperty("UnitID", UnitID);
			unit.SetProperty("UnitLv", UnitLv.ToString());
            unit.SetProperty("InstanceID", UnitInsID);

            return unit;
        }
    }

    public class UnitList : AwsArray<UnitList, DropUnitData>
    {
        public UnitList(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {
        }

        /// <summary>
        /// For a property named Units, the text opens with "Units": { "L" : [ , each item is
        /// wrapped in { "M" : { and }}, and the list closes with ]}.
        /// </summary>
        public override string GetBeginToken(PropertyInfo info)
        {
            return "\"" + info.Name + "\": { \"L\" : [ ";
        }

        public override string GetEndToken()
        {
            return "]}";
        }

        public override string GetArrayItemBeginToken(PropertyInfo info)
        {
            return "{ \"M\" : {";
        }

        public override string GetArrayItemEndToken()
        {
            return "}}";
        }
    }

    public class DropItemData : AwsObject<DropItemData>
    {
        public DropItemData() : base(null, null)
        {
            Init();
        }

        public DropItemData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {
            Init();
        }

        public string ItemID { get; private set; }
		public int ItemCount { get; private set; }

        /// <summary>
        /// ItemID defaults to an empty string and ItemCount to 1.
        /// </summary>
        public void Init()
        {
            ItemID = string.Empty;
			ItemCount = 1;
        }

        public override IList<string> GetIgnoreFieldNames()
        {
            List<string> ignoreNames = new List<string>();
            ignoreNames.Add("M");

            return ignoreNames;
        }
    }

    /// <summary>
    /// Token overrides match UnitList, with DropItemData items.
    /// </summary>
    public class ItemList : AwsArray<ItemList, DropItemData>
    {
        public ItemList(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {
        }

        public override string GetBeginToken(PropertyInfo info)
        {
            return "\"" + info.Name + "\": { \"L\" : [ ";
        }

        public override string GetEndToken()
        {
            return "]}";
        }

        public override string GetArrayItemBeginToken(PropertyInfo info)
        {
            return "{ \"M\" : {";
        }

        public override string GetArrayItemEndToken()
        {
            return "}}";
        }
	}

	/// <summary>
	/// Has no Init, so its int and bool properties start at 0 and false and its nested objects stay
	/// null until assigned. Units uses the UnitList layout, and Items and Materials use the
	/// ItemList layout.
	/// </summary>
	public class BattleResultData : AwsObject<BattleResultData>
	{
		public BattleResultData() : base(null, null)
		{

		}

		public BattleResultData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{

		}

		public int UserLv { get; private set; }
		public int UserExp { get; private set; }
		public int Gold { get; private set; }
		public UnitList Units { get; private set; }
		public ItemList Items { get; private set; }
		public ItemList Materials { get; private set; }
        public bool FriendDisappear { get; private set; }
        public UserFlag UserFlag { get; private set; }
        public UserData UserData { get; private set; }
        public PresentItem PresentItem { get; private set; } //プレゼント保管所のプレゼントアイテム
        public bool IsFirstBossDefeat { get; private set; } //初倒しフラグ
        public Friend FriendData { get; private set; }
    }

    /// <summary>
    /// Unlike most classes here, it does not derive from AwsObject, so no AwsObjectFactory can be
    /// made for it.
    /// </summary>
    public class GameOverMessage
    {
        public GameOverMessage()
        {
        }

        public int UserID { get; set; }
        public string EnemyPartyInsID { get; set; }
    }

    public class EnemyData : AwsObject<EnemyData>
    {
        public EnemyData() : base(null, null)
        {
            Init();
        }

        public EnemyData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {
            Init();
        }

        public string UnitID { get; private set; }
        public int Pos { get; private set; }
        public int Lv { get; private set; }

        public float HPScale { get; private set; }
        public float AttackScale { get; private set; }
        public float HealScale { get; private set; }
        public float SpeedScale { get; private set; }

        /// <summary>
        /// Pos and Lv start at -1 and stay there if the data omits them; every scale starts at 1.0.
        /// </summary>
        public void Init()
        {
            UnitID = string.Empty;
            Pos = -1;
            Lv = -1;
            HPScale = 1.0f;
            AttackScale = 1.0f;
            HealScale = 1.0f;
            SpeedScale = 1.0f;
        }

        public override IList<string> GetIgnoreFieldNames()
        {
            List<string> ignoreNames = new List<string>();
            ignoreNames.Add("M");

            return ignoreNames;
        }
    }

    /// <summary>
    /// Same list layout as UnitList, with EnemyData items.
    /// </summary>
    public class EnemyParty : AwsArray<EnemyParty, EnemyData>
    {
        public EnemyParty(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {
        }

        public override string GetBeginToken(PropertyInfo info)
        {
            return "\"" + info.Name + "\": { \"L\" : [ ";
        }

        public override string GetEndToken()
        {
            return "]}";
        }

        public override string GetArrayItemBeginToken(PropertyInfo info)
        {
            return "{ \"M\" : {";
        }

        public override string GetArrayItemEndToken()
        {
            return "}}";
        }
    }
}
