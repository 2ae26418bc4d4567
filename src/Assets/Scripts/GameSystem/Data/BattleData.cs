/*
 * Holds the battle state objects that the AwsObject machinery fills and saves: parties with their
 * unit and action lists, drop results, and the BattleInternalData snapshot with its field data and
 * combo counters. Constructors set starting values so that data missing from a load still has
 * known defaults. Nested objects left null stay null until something assigns them.
 */
using System.Reflection;

namespace Data
{
    public class PartyData : AwsObject<PartyData>
    {
        /// <summary>
        /// Calls Init so that LeaderIDs is an empty array rather than null when the data has no
        /// leader list. UnitDetail and ActionData stay null until assigned.
        /// </summary>
        public PartyData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {
            Init();
        }

        public UnitDetails UnitDetail { get; private set; }

        public ActionDataList ActionData { get; private set; }

        public string[] LeaderIDs { get; private set; }

        protected void Init()
        {
            LeaderIDs = new string[0];
        }
    }

    public class DropItemSet : AwsObject<DropItemSet>
    {
        public DropItemSet() : base(null, null)
        {

        }

        public DropItemSet(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {

        }

        /// <summary>
        /// These constructors build detached entries with no parent or property info; Param stays
        /// null with the two-argument form.
        /// </summary>
        public DropItemSet(string itemId, int itemVal) : base(null, null)
        {
            ItemID = itemId;
            ItemValue = itemVal;
        }

        public DropItemSet(string itemId, int itemVal, string param) : base(null, null)
        {
            ItemID = itemId;
            ItemValue = itemVal;
            Param = param;
        }

        public string ItemID { get; private set; }

        public int ItemValue { get; private set; }

        public string Param { get; private set; }
    }

    public class DropItems : AwsArray<DropItems, DropItemSet>
    {
        public DropItems(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {

        }
    }

    public class BattleData : AwsObject<BattleData>
    {
        /// <summary>
        /// Chains to the main constructor with no parent, giving a detached object with the same
        /// defaults.
        /// </summary>
        public BattleData() : this(null, null) {}

        public BattleData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {
            PlayerParty = null;
            EnemyParty = null;
            TurnCount = 0;
            // The three drop lists start empty and detached, with null parent and PropertyInfo, so
            // their items list exists from the start. DemoScriptName and SpRange start null and
            // RequestID starts at 0.
            DroppedUnits = new DropItems(null, null);
            DroppedItems = new DropItems(null, null);
            DroppedMaterials = new DropItems(null, null);
            DroppedMoney = 0;
        }

        /// <summary>
        /// プレイヤーパーティ
        /// </summary>
        public PartyData PlayerParty { get; private set; }
        /// <summary>
        /// エネミーパーティ
        /// </summary>
        public PartyData EnemyParty { get; private set; }

        /// <summary>
        /// 行動ターン
        /// </summary>
        public int TurnCount { get; private set; }

        /// <summary>
        /// ドロップしたユニット
        /// </summary>
        public DropItems DroppedUnits { get; private set; }
        /// <summary>
        /// ドロップしたアイテム
        /// </summary>
        public DropItems DroppedItems { get; private set; }

        /// <summary>
        /// ドロップしたマテリアル
        /// </summary>
        public DropItems DroppedMaterials { get; private set; }

        /// <summary>
        /// ドロップした清算
        /// </summary>
        public int DroppedMoney { get; set; }

        /// <summary>
        /// デモスクリプト名
        /// </summary>
        public string DemoScriptName { get; set; }

        /// <summary>
        /// リクエストID
        /// </summary>
        public int RequestID { get; set; }

        /// <summary>
        /// SP変動範囲
        /// </summary>
        public string SpRange { get; set; }
    }

    /// <summary>
    /// Has only a parameterless constructor, so it is made directly. AwsObjectFactory cannot create
    /// it, because Create needs an (AwsObjectBase, PropertyInfo) constructor.
    /// </summary>
    public class ComboParam : AwsObject<ComboParam>
    {
        public ComboParam() : base(null, null)
        {
        }

        public int Count { get; set; }
        public int prevArea { get; set; }
        public string prevUnitID { get; set; }
        public int prevFrame { get; set; }
    }

    public class BattleInternalData : AwsObject<BattleInternalData>
    {
        /// <summary>
        /// Starts at round 1 of 1 with a fresh ComboParam and the saved phase set to Loading.
        /// skillChargeCount starts at 0, and the data, field and formation references start null.
        /// Like ComboParam, it has only a parameterless constructor.
        /// </summary>
        public BattleInternalData() : base(null, null)
        {
            totalRound = 1;
            currentRound = 1;
            comboParam = new ComboParam();
            savedPhase = Battle.BattleController.Phase.Loading;
        }

        // フィールドデータ
        public BattleFieldData fieldData { get; set; }

        // バトルデータ
        public BattleData battleData { get; set; }

        // プレイヤデータ
        public Data.Local.LocalData localData { get; set; }

        // エネミーデータ
        public Data.Local.LocalData enemyData { get; set; }

        // 総ラウンド
        public int totalRound { get; set; }

        // 現在ラウンド
        public int currentRound { get; set; }

        // チャージ回数
        public int skillChargeCount { get; set; }

        // コンボパラメータ
        public ComboParam comboParam { get; set; }

        // プレイヤフォーメーション
        public string playerFormation { get; set; }

        // エネミーフォーメーション
        public string enemyFormation { get; set; }

        // プレイヤ初期フォーメーション
        public string playerInitFormation { get; set; }

        // 一時保存フェーズ
        public Battle.BattleController.Phase savedPhase { get; set; }
    }

    /// <summary>
    /// Offers both constructors, so it can be made directly or through AwsObjectFactory.
    /// </summary>
    public class BattleFieldData : AwsObject<BattleFieldData>
    {
        public BattleFieldData() : base(null, null)
        {
        }

        public BattleFieldData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {
        }

        public UserLoginData loginData { get; set;}

        public FieldEnemyData enemyData { get; set; }

        public BattleBGType bgType { get; set; }

        public BattleModeType battleMode { get; set; }

        public int VsEnemyID { get; set; }

        public VsEventData VsEventData { get; set; }

        public string DebugFixDate { get; set; }

    }
}
