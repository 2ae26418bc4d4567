/*
 * Singleton access point for the game's tables. Each TableType before MANAGED_COUNT maps to a
 * CsvDataAsset loaded from Resources under Table/, and the static getters wrap matching rows in
 * CsvObjWrapper subclasses. Loading is lazy: the first lookup finds tables null and calls
 * InitAssets. Single getters return one wrapper or null, keyed array getters return every row
 * sharing a key, and the all-rows getters return a whole table. The generic helpers build each
 * wrapper by reflection from its CsvObject constructor.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Common;


namespace Table
{
	//テーブルデータ扱うやつ
	public class TableManager : AutoloadSingleton<TableManager>
	{
		/// <summary>
		/// Member order matters, because each value indexes the tables array and its name is the
		/// Resources asset name. Only members before MANAGED_COUNT are loaded; MANAGED_COUNT itself
		/// and AssetFiles after it get no table.
		/// </summary>
		public enum TableType : int
		{
			UnitData = 0,
			ActionData,
			FieldData,
			DropItemGroups,
			UserRankData,
			AreaData,
			RarityInfo,
			MaterialData,
			StatusData,
			LeaderSkill,
			FieldLink,
			AchieveTable,
			BattleBGAttribute,
			AssetVersions,
			DemoConditions,
			DemoBattleUnits,
			TipsList,
			VSRankTable,
			VSEventTable,
			VSEventReward,
			Localize,
			SpriteSettings,
			UnitTagReference,
			GachaTableInfo,
			ItemData,
			LoginBonusTable,
			MANAGED_COUNT,
			AssetFiles,
		}
		protected const string TableAssetPath = "Table/";
		
		/// <summary>
		/// Null until InitAssets runs. After that it holds one asset per managed TableType, indexed
		/// by its enum value.
		/// </summary>
		protected CsvDataAsset[] tables;
		/// <summary>
		/// Set and read only through the static SetUserID and UserID members, both of which go
		/// through the singleton instance.
		/// </summary>
		protected int userID;
		
		public TableManager(){}
		
		public static void SetUserID(int userId)
		{
			AutoloadSingleton<TableManager>.Instance.userID = userId;
		}
		public static int UserID{
			get{
				return AutoloadSingleton<TableManager>.Instance.userID;
			}
		}

		protected void InitAssets()
		{
			// Enum.GetNames orders names by value, and the managed values run 0, 1, 2 and so on in
			// declaration order. So tableNames[i] is the name of (TableType)i.
			string[] tableNames = Enum.GetNames(typeof(TableType));
			
			tables = new CsvDataAsset[(int)TableType.MANAGED_COUNT];
			for(int i=0; i<(int)TableType.MANAGED_COUNT; i++){
				// Path.Combine("Table/", "UnitData") gives Table/UnitData, the resource loaded for
				// index 0.
				tables[i] = UnityEngine.Resources.Load<CsvDataAsset>(Path.Combine(TableAssetPath, tableNames[i])); 
				// Passes each asset the path that Define.GetLocalTablePath returns for its table
				// type.
				tables[i].SetCacheFilePath(Define.GetLocalTablePath((TableType)i));
			}
		}

		// for each read
		public static UnitData[] GetUnitData(){
			// Returns every UnitData row, in the order the asset's GetObjectArray returns them.
			return GetAllDataArray<UnitData>(TableType.UnitData);
		}
		public static UnitData GetUnitData(string key){
			// An unknown key logs an error and falls back to the fixed ID D0000001. The result is
			// still null if that row is missing too.
			UnitData data = GetData<UnitData>(TableType.UnitData, key);
			if (data == null) {
				Common.Debug.LogErrorFormat("Invalid UnitID {0}", key);
				data = GetData<UnitData>(TableType.UnitData, "D0000001");
			}
			return data;
		}

		public static ActionData GetActionData(string key){
			return GetData<ActionData>(TableType.ActionData, key);
		}

		public static FieldData[] GetFieldData(string key){
			// Returns all rows sharing this key, whatever their range key.
			return GetDataArray<FieldData>(TableType.FieldData, key);
		}
		
		public static DropItemGroups[] GetDropItemGroups(string key){
			return GetDataArray<DropItemGroups>(TableType.DropItemGroups, key);
		}
		
		public static UserRankData GetUserRankData(string key){
			return GetData<UserRankData>(TableType.UserRankData, key);
		}
		
		public static AreaData[] GetAreaData(){
			return GetAllDataArray<AreaData>(TableType.AreaData);
		}
		public static AreaData GetAreaData(string key){
			return GetData<AreaData>(TableType.AreaData, key);
		}
		
		public static RarityInfo GetRarityInfo(string key){
			return GetData<RarityInfo>(TableType.RarityInfo, key);
		}

		public static MaterialData[] GetMaterialData(){
			return GetAllDataArray<MaterialData>(TableType.MaterialData);
		}
		public static MaterialData GetMaterialData(string key){
			return GetData<MaterialData>(TableType.MaterialData, key);
		}

		public static ItemData[] GetItemData(){
			return GetAllDataArray<ItemData>(TableType.ItemData);
		}
		public static ItemData GetItemData(string key){
			return GetData<ItemData>(TableType.ItemData, key);
		}

		public static LoginBonusTable[] GetLoginBonusTable(){
			return GetAllDataArray<LoginBonusTable>(TableType.LoginBonusTable);
		}
		public static LoginBonusTable GetLoginBonusTable(string key, string range){
			// Needs both the key and the range key; a missing pair gives null.
			return GetData<LoginBonusTable>(TableType.LoginBonusTable, key, range);
		}

		public static StatusData GetStatusData(string key){
			return GetData<StatusData>(TableType.StatusData, key);
		}
		
		public static LeaderSkill GetLeaderSkill(string key){
			return GetData<LeaderSkill>(TableType.LeaderSkill, key);
		}
		
		public static FieldLink[] GetFieldLink(string key){
			return GetDataArray<FieldLink>(TableType.FieldLink, key);
		}

		public static AchieveTable[] GetAchieveTable(){
			return GetAllDataArray<AchieveTable>(TableType.AchieveTable);
		}
		public static AchieveTable GetAchieveTable(string key){
			return GetData<AchieveTable>(TableType.AchieveTable, key);
		}
		
		public static AssetVersions GetAssetVersion(string name){
			// Rows are keyed by platform name with a range key built from name and build number.
			// For example, name ui with build number 12 gives ui-12.
			string assetKey = string.Format("{0}-{1}", name, Define.BuildNumber);
			return GetData<AssetVersions>(TableType.AssetVersions, Define.GetPlatformName(), assetKey);
		}

		public static AssetVersions[] GetAssetList(){
			List<AssetVersions> assetList = new List<AssetVersions>();
			// Collects every row for this platform, then drops those whose BuildNumber differs
			// from the running build's.
			assetList.AddRange(GetDataArray<AssetVersions>(TableType.AssetVersions, Define.GetPlatformName()));
			assetList.RemoveAll((AssetVersions a) => a.BuildNumber != Define.BuildNumber);
			return assetList.ToArray();
		}


		public static BattleBGAttribute[] GetBGAttributes(){
			return GetAllDataArray<BattleBGAttribute>(TableType.BattleBGAttribute);
		}		

		public static DemoConditions[] GetDemoConditions(string phase){
			// The phase argument is used as the row key.
			return GetDataArray<DemoConditions>(TableType.DemoConditions, phase);
		}

		public static DemoBattleUnits[] GetDemoUnits(string demoName){
			// Uses demoName as the row key and returns every unit row stored under it.
			return GetDataArray<DemoBattleUnits>(TableType.DemoBattleUnits, demoName);
		}

		public static TipsList[] GetTipsList()
		{
			return GetAllDataArray<TipsList>(TableType.TipsList);
		}

		public static VSRankTable GetRankTable(string rankName){
			return GetData<VSRankTable>(TableType.VSRankTable, rankName);
		}
		public static VSRankTable[] GetRankTables(){
			return GetAllDataArray<VSRankTable>(TableType.VSRankTable);
		}

		public static VSEventTable GetVsEventData( string EventID ){
			return GetData<VSEventTable>( TableType.VSEventTable , EventID );
		}

		public static VSEventTable[] GetVsEventDataArr(){
			return GetAllDataArray<VSEventTable>( TableType.VSEventTable );
		}

		public static VSEventReward GetVSEventReward( string EventID ){
			// Returns one row for EventID through the single-key lookup, while GetVSEventsReward
			// below returns every row under the same key.
			return GetData<VSEventReward>( TableType.VSEventReward , EventID );
		}

		public static VSEventReward[] GetVSEventsReward( string EventID ){
			return GetDataArray<VSEventReward>( TableType.VSEventReward , EventID );
		}

		public static UnitTagReference[] GetUnitTagRef(string key){
			return GetDataArray<UnitTagReference>(TableType.UnitTagReference, key);
		}

		public static GachaTableInfo GetGachaTableInfo(string TableID){
			return GetData<GachaTableInfo>(TableType.GachaTableInfo, TableID);
		}

		public static string GetLocalizeString(string key)
		{
			// A missing key yields an empty string rather than null.
			Localize data = GetData<Localize>(TableType.Localize, key);
			if (data!=null) {
				return data.GetLocalizedString();
			}
			return string.Empty;
		}
		
		public static SpriteSettings GetSpriteSetting(string key)
		{
			return GetData<SpriteSettings>(TableType.SpriteSettings, key);
		}
        

		
		
		//----------------------------------------------------
		
		protected static Type GetData<Type>(TableType table, string key) where Type : CsvObjWrapper
		{
			// In these helpers Type is the generic parameter, not System.Type, so typeof(Type) is
			// the requested wrapper class. CreateInstance calls that class's constructor taking
			// one CsvObject and throws if there is none.
			var obj = AutoloadSingleton<TableManager>.Instance.GetObject(table, key);
			if (obj != null){
				return (Type)Activator.CreateInstance(typeof(Type), new object[]{obj});
			}
			return null;
		}
		
		protected static Type GetData<Type>(TableType table, string key, string rangeKey) where Type : CsvObjWrapper
		{
			// Same as the key-only form, except the row must also match rangeKey.
			var obj = AutoloadSingleton<TableManager>.Instance.GetObject(table, key, rangeKey);
			if (obj != null){
				return (Type)Activator.CreateInstance(typeof(Type), new object[]{obj});
			}
			return null;
		}

		protected static Type[] GetDataArray<Type>(TableType table, string key)  where Type : CsvObjWrapper
		{
			// A null dictionary, as when table has no managed slot, gives a null result. Otherwise
			// each row stored under key becomes one wrapper.
			var objArray = AutoloadSingleton<TableManager>.Instance.GetObjects(table, key);
			if (objArray != null){
				List<Type> list = new List<Type>();
				foreach(CsvObject obj in objArray.Values){
					Type data = (Type)Activator.CreateInstance(typeof(Type), new object[]{obj});
					list.Add(data);
				}
				return list.ToArray();
			}
			return null;
		}
		
		protected static Type[] GetAllDataArray<Type>(TableType Table)  where Type : CsvObjWrapper
		{
			// GetTable does not load assets itself, so this helper triggers InitAssets before
			// reading the table directly.
			if(AutoloadSingleton<TableManager>.Instance.tables == null) AutoloadSingleton<TableManager>.Instance.InitAssets();
			CsvObject[] objArray = AutoloadSingleton<TableManager>.Instance.GetTable( Table ).GetObjectArray();
			
			List<Type> list = new List<Type>();
			foreach(CsvObject obj in objArray){
				// Null entries in the asset's object array are skipped rather than wrapped.
				if (obj != null){
					Type data = (Type)Activator.CreateInstance(typeof(Type), new object[]{obj});
					list.Add(data);
				}
			}
			
			return list.ToArray();
		}
		
		//--------------------------------------------------

		protected CsvObject GetObject(TableType type, string key){
			// Loads the tables on first access. The three instance lookups share this pattern and
			// return null when GetTable finds no asset.
			if (this.tables == null) this.InitAssets();
			CsvDataAsset table = this.GetTable(type);
			if ( table != null){
				return table.GetObject(key);
			}
			return null;
		}
		
		protected CsvObject GetObject(TableType type, string key, string rangeKey){
			if (this.tables == null) this.InitAssets();
			CsvDataAsset table = this.GetTable(type);
			if ( table != null){
				return table.GetObject(key, rangeKey);
			}
			return null;
		}
		
		protected Dictionary<string, CsvObject> GetObjects(TableType type, string key){
			if (this.tables == null) this.InitAssets();
			CsvDataAsset table = this.GetTable(type);
			if ( table != null){
				return table.GetObjects(key);
			}
			return null;
		}
		
		protected CsvDataAsset GetTable(TableType type){
			// IsDefined rejects integers cast to TableType that name no member. The MANAGED_COUNT
			// bound excludes MANAGED_COUNT and AssetFiles, which have no slot in tables.
			if (Enum.IsDefined(typeof(TableType), type) && (int)type < (int)TableType.MANAGED_COUNT){
				return tables[(int)type];
			}
			return null;
		}
		
		public static void ClearTable(TableType type)
		{
			// Does nothing if the tables are not loaded yet or type has no slot, and it never
			// triggers InitAssets.
			if( AutoloadSingleton<TableManager>.Instance.tables != null && (int)type < (int)TableType.MANAGED_COUNT && Enum.IsDefined(typeof(TableType), type) && AutoloadSingleton<TableManager>.Instance.tables.Length > (int)type )
			{
				AutoloadSingleton<TableManager>.Instance.tables[(int)type].Clear();
			}
		}
	}
	
		
	
}
