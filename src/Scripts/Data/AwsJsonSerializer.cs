/*
 * Converts between JSON text and trees of AwsObjectBase objects. Parsing streams LitJson tokens
 * and hands each scalar to the current object as a string through SetProperty or SetValue. For
 * each nested object or array, it asks the current object for a child to descend into, so the
 * objects decide which names they accept. Writing goes the other way by reflection over public
 * properties: each scalar is tagged S, B or N with its value quoted, and braces and array framing
 * come from the objects' token methods. One private instance holds the registered object and array
 * factories.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using LitJson;
using Data;

namespace Data
{
	/// <summary>
	/// AWS用Json処理機.
	/// </summary>
	public sealed class AwsJsonSerializer
	{
        /// <summary>
        /// Both lists are filled in the constructor. The getters below return these lists
        /// themselves.
        /// </summary>
        private List<AwsObjectFactoryBase> objectFactory_ = new List<AwsObjectFactoryBase>();
        private List<AwsObjectFactoryBase> arrayFactory_ = new List<AwsObjectFactoryBase>();

        /// <summary>
        /// オブジェクト生成と配列生成のファクトリを登録する.
        /// </summary>
        private AwsJsonSerializer()
        {
            // オブジェクト用
            objectFactory_.Add(new AwsObjectFactory<AwsField>());
            objectFactory_.Add(new AwsObjectFactory<UserData>());
            objectFactory_.Add(new AwsObjectFactory<UnitData>());
            objectFactory_.Add(new AwsObjectFactory<FormationData>());
            objectFactory_.Add(new AwsObjectFactory<UserField>());
            objectFactory_.Add(new AwsObjectFactory<FieldEnemyData>());
            objectFactory_.Add(new AwsObjectFactory<EnemyData>());
            objectFactory_.Add(new AwsObjectFactory<BattleData>());
            objectFactory_.Add(new AwsObjectFactory<PartyData>());
            objectFactory_.Add(new AwsObjectFactory<UnitDetail>());
            objectFactory_.Add(new AwsObjectFactory<ActionData>());
            objectFactory_.Add(new AwsObjectFactory<BattleResultData>());
            objectFactory_.Add(new AwsObjectFactory<Data.Local.LocalData>());
            objectFactory_.Add(new AwsObjectFactory<Friend>());
            objectFactory_.Add(new AwsObjectFactory<UserFlagData>());
            objectFactory_.Add(new AwsObjectFactory<PresentItemData>());
            objectFactory_.Add(new AwsObjectFactory<LoginBonusData>());
            objectFactory_.Add(new AwsObjectFactory<UserMessageData>());
            objectFactory_.Add(new AwsObjectFactory<UserUnitBookData>());
            objectFactory_.Add(new AwsObjectFactory<TownStorageData>());
            objectFactory_.Add(new AwsObjectFactory<TownSellData>());
            objectFactory_.Add(new AwsObjectFactory<BattleFieldData>());
            objectFactory_.Add(new AwsObjectFactory<UserLoginData>());
            objectFactory_.Add(new AwsObjectFactory<Data.Local.StatusData>());
            objectFactory_.Add(new AwsObjectFactory<EnvironmentData>());
            objectFactory_.Add(new AwsObjectFactory<ShopData>());
            objectFactory_.Add(new AwsObjectFactory<Product>());
            objectFactory_.Add(new AwsObjectFactory<NewsData>());
            objectFactory_.Add(new AwsObjectFactory<EventData>());
            objectFactory_.Add(new AwsObjectFactory<ShopPrepareData>());
            objectFactory_.Add(new AwsObjectFactory<VsData>());
            objectFactory_.Add(new AwsObjectFactory<VsShopData>());
            objectFactory_.Add(new AwsObjectFactory<MatchingData>());
            objectFactory_.Add(new AwsObjectFactory<Opponent>());
            objectFactory_.Add(new AwsObjectFactory<OpponentVsData>());
            objectFactory_.Add(new AwsObjectFactory<VsResult>());
            objectFactory_.Add(new AwsObjectFactory<VsEventData>());
            objectFactory_.Add(new AwsObjectFactory<VsParticipatedEvent>());
            objectFactory_.Add(new AwsObjectFactory<DropItemSet>());

            // 配列用
            arrayFactory_.Add(new AwsObjectFactory<UserParty>());
            // List-shaped types are registered in this separate list, which GetArrayFactory
            // returns.
            arrayFactory_.Add(new AwsObjectFactory<UserFormation>());
            arrayFactory_.Add(new AwsObjectFactory<FieldEnemy>());
            arrayFactory_.Add(new AwsObjectFactory<EnemyParty>());
            arrayFactory_.Add(new AwsObjectFactory<UnitDetails>());
            arrayFactory_.Add(new AwsObjectFactory<ActionDataList>());
            arrayFactory_.Add(new AwsObjectFactory<UnitList>());
            arrayFactory_.Add(new AwsObjectFactory<UserMaterial>());
            arrayFactory_.Add(new AwsObjectFactory<UserItem>());
            arrayFactory_.Add(new AwsObjectFactory<ItemList>());
            arrayFactory_.Add(new AwsObjectFactory<TableVersion>());
            arrayFactory_.Add(new AwsObjectFactory<Data.Local.PartyData>());
            arrayFactory_.Add(new AwsObjectFactory<FriendData>());
            arrayFactory_.Add(new AwsObjectFactory<UserFlag>());
            arrayFactory_.Add(new AwsObjectFactory<PresentItem>());
            arrayFactory_.Add(new AwsObjectFactory<LoginBonus>());
            arrayFactory_.Add(new AwsObjectFactory<UserMessage>());
            arrayFactory_.Add(new AwsObjectFactory<UserUnitBook>());
            arrayFactory_.Add(new AwsObjectFactory<TownStorage>());
            arrayFactory_.Add(new AwsObjectFactory<Data.Local.StatusList>());
            arrayFactory_.Add(new AwsObjectFactory<ProductList>());
            arrayFactory_.Add(new AwsObjectFactory<News>());
            arrayFactory_.Add(new AwsObjectFactory<Events>());
            arrayFactory_.Add(new AwsObjectFactory<Products>());
            arrayFactory_.Add(new AwsObjectFactory<VsShopList>());
            arrayFactory_.Add(new AwsObjectFactory<OpponentList>());
            arrayFactory_.Add(new AwsObjectFactory<VsEventList>());
            arrayFactory_.Add(new AwsObjectFactory<VsParticipatedEvents>());
            arrayFactory_.Add(new AwsObjectFactory<DropItems>());
        }

        /// <summary>
        /// The instance is created during type initialization, so both lists are filled before any
        /// static member here runs.
        /// </summary>
        static AwsJsonSerializer Instance = new AwsJsonSerializer();

        /// <summary>jsonをシリアライズする</summary>
		/// <param name="json">JSON文字列.</param>
        /// <param name="rootObj">rootオブジェクト.</param>
        /// <returns>取得オブジェクト</returns>		
        public static AwsObjectBase Serialize(string json, AwsObjectBase rootObj)
        {
            // Every top-level object in the text is read into the same rootObj.
            JsonReader reader = new JsonReader(json);
            while (reader.Read())
            {
                if (reader.Token == JsonToken.ObjectStart)
                {
                    Instance.ReadObject(reader, rootObj);
                }
            }

            // This always returns null; the parsed data ends up in the rootObj passed in.
            return null;
		}

        public static IList<AwsObjectFactoryBase> GetObjectFactory()
        {
            // This returns the list itself, not a copy, so changes made through it are seen by
            // every later caller.
            return Instance.objectFactory_;
        }

        public static IList<AwsObjectFactoryBase> GetArrayFactory()
        {
            return Instance.arrayFactory_;
        }

		/// <summary>
		/// JSON文字列解析.
		/// </summary>
		/// <param name="reader">Reader.</param>
		/// <param name="parentObj">親クラス.</param>
		private void ReadObject(JsonReader reader, AwsObjectBase parentObj)
        {
            // candidate and objName are reused across tokens. objName keeps the most recent
            // property name until the next name token arrives.
            AwsObjectBase candidate = null;
            string objName = string.Empty;

            // scope counts unrecognized objects and arrays opened at this level. The end token
            // that drives it below zero closes the object or array this call was entered for.
            // Example: reading {"a":{"b":1}} with "a" unrecognized, the inner start raises scope
            // to 1, "b" is set on parentObj, the inner end brings it back to 0, and the outer end
            // reaches -1 and returns.
            int scope = 0;

            // Every scalar reaches the object as a string: booleans as True or False, doubles with
            // a '.' separator whatever the device culture, and ints and longs through ToString.
            // Null tokens match no branch and leave the property unchanged.
            while (reader.Read()) {
                if (reader.Token == JsonToken.PropertyName) {
                    // プロパティ名の場合
                    objName = reader.Value.ToString();

                }else if (reader.Token == JsonToken.String) {
                    // 文字列の場合
                    if (parentObj is AwsField) {
                        // An AwsField takes the bare string through SetValue, without a property
                        // name.
                        parentObj.SetValue(reader.Value.ToString());
                    }else {
                        parentObj.SetProperty(objName, reader.Value.ToString());
                    }

                }else if (reader.Token == JsonToken.Boolean) {
                    // ブール値の場合
                    parentObj.SetProperty(objName, reader.Value.ToString());

                }else if (reader.Token == JsonToken.Double) {
                    // 実数値の場合
                    parentObj.SetProperty(objName, System.Convert.ToString(reader.Value, System.Globalization.CultureInfo.InvariantCulture));

                }else if (reader.Token == JsonToken.Int) {
                    // 整数値の場合
                    parentObj.SetProperty(objName, reader.Value.ToString());

                }else if (reader.Token == JsonToken.Long) {
                    parentObj.SetProperty(objName, reader.Value.ToString());

                }else if (reader.Token == JsonToken.ObjectStart) {
                    // object開始の場合
                    candidate = parentObj.GetChildObject(objName);
					// A name that gives no child object is tried as an array object.
					if(candidate == null){
						candidate = parentObj.GetArrayObject(objName);
					}

                    if (candidate != null) {
                        // The child is attached before its contents are read. The recursive call
                        // then consumes tokens up to its matching end.
                        parentObj.PutObject(candidate);
                        ReadObject(reader, candidate);
                    }else {
                        // An unrecognized object is not skipped: its inner properties are read by
                        // this same loop and applied to parentObj under their own names.
                        objName = string.Empty;
                        scope += 1;
                    }

                }else if (reader.Token == JsonToken.ObjectEnd) {
                    // object終了の場合
                    scope -= 1;
                    // This branch is reached by the end of the object or array this call was
                    // entered for.
                    if (scope < 0) {
                        return;
                    }

                }else if (reader.Token == JsonToken.ArrayStart) {
                    // 配列開始の場合
                    candidate = parentObj.GetArrayObject(objName);
                    // An array start consults only array objects, not child objects.
                    if (candidate != null) {
                        parentObj.PutObject(candidate);
                        ReadObject(reader, candidate);
                    }else {
                        objName = string.Empty;
                        scope += 1;
                    }

                }else if (reader.Token == JsonToken.ArrayEnd) {
                    // 配列終了の場合
                    scope -= 1;
                    if (scope < 0) {
                        return;
                    }
                }
            }
		}

		/// <summary>
		/// JSON文字列に変換.
		/// </summary>
		/// <param name="rootObj">Root object.</param>
        /// <param name="addRootScope">Root Scope ({})を追加する</param>
		public static string Deserialize(AwsObjectBase rootObj, bool addRootScope = false)
        {
			// A null root yields an empty string.
			string jsonData = string.Empty;
			if(rootObj != null){
                // This adds an extra pair of braces around the root's own begin and end tokens.
                if (addRootScope)
                {
                    jsonData += "{";
                }
				jsonData += rootObj.GetBeginToken();
				// The root's properties are written at scope 1.
				jsonData += GetObjectToJson(rootObj, 1);
				jsonData += rootObj.GetEndToken();
                if (addRootScope)
                {
                    jsonData += "}";
                }
            }
			return jsonData;
		}

		/// <summary>
		/// JSON文字列に変換.
		/// </summary>
		/// <returns>JSON文字列.</returns>
		/// <param name="parentObj">元オブジェクト.</param>
		/// <param name="scope">JSONのスコープ(無限再帰対策で10階層以上潜らないようにしてます).</param>
		private static string GetObjectToJson(AwsObjectBase parentObj, int scope)
        {
			string jsonData = string.Empty;

            // Only public instance properties are written; fields are ignored.
            PropertyInfo[] objINfo = parentObj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            if (objINfo == null) {
                return string.Empty;
            }

            // f stays true until a property has actually produced output, so the first written
            // property gets no leading comma.
            bool f = true;
            foreach (PropertyInfo info in objINfo) {

                if (info == null) {
                    continue;
                }

                object data = info.GetValue(parentObj, null);
                if (data == null) {
                    continue;
                }

                // prevJson and markLen allow a rollback. If nothing is appended after the comma,
                // the earlier string is restored, so no stray comma remains. This happens, for
                // example, for a long[] property or a list with no AwsObjectBase items.
                string prevJson = jsonData;
                if(!f){
                    jsonData += ",";
                }
                int markLen = jsonData.Length;

                // Scalars are written as "Name" : { "T": "value" } with the value always quoted.
                // An int property Level set to 5 gives "Level" : { "N": "5" }, true gives { "B":
                // "True" }, and an enum writes its member name under S.
                if (info.PropertyType == typeof(string) || info.PropertyType.BaseType == typeof(System.Enum) ||
                    info.PropertyType == typeof(int) || info.PropertyType == typeof(long) || info.PropertyType == typeof(float) || info.PropertyType == typeof(double) || info.PropertyType == typeof(bool)) {
                    jsonData += "\"" + info.Name + "\" : { ";

                    if (info.PropertyType == typeof(string) || info.PropertyType.BaseType == typeof(System.Enum)) {
                        jsonData += "\"S\": ";
                    }else if (info.PropertyType == typeof(bool)) {
                        jsonData += "\"B\": ";
                    }else {
                        jsonData += "\"N\": ";
                    }

                    if (info.PropertyType == typeof(string)) {
                        string val = data.ToString();
                        // Backslashes are doubled first, so the backslashes added by the later
                        // replacements are not doubled again. For example, a"b becomes a\"b.
                        val = val.Replace("\\", "\\\\");
                        val = val.Replace("\"", "\\\"");
                        val = val.Replace("\n", "\\n");
                        val = val.Replace("\r", "\\r");
                        val = val.Replace("\t", "\\t");
                        jsonData += "\"" + val + "\" }";
                    }else {
                        // Invariant culture keeps 1.5 as "1.5" on devices whose culture uses a
                        // decimal comma.
                        jsonData += "\"" + System.Convert.ToString(data, System.Globalization.CultureInfo.InvariantCulture) + "\" }";
                    }

                }else if (info.PropertyType == typeof(string[])) {
                    // string配列をフルバッファみたいにして組み込む
                    jsonData += "\"" + info.Name + "\" : { \"S\": ";      // 名前と型を定義して
                    // The elements are joined inside parentheses without quoting or escaping, so
                    // {"x","y"} gives "(x,y)" and an empty array gives "()".
                    jsonData += "\"(";
                    bool first = true;
                    foreach(string s in (string[])data) {
                        if (!first) {
                            jsonData += ",";
                        }else {
                            first = false;
                        }
                        jsonData += s;
                    }
                    jsonData += ")\" }";

                }else if (info.PropertyType == typeof(int[])) {
                    // int配列をフルバッファみたいにして組み込む
                    jsonData += "\"" + info.Name + "\" : { \"S\": ";      // 名前と型を定義して
                    // Ints are packed the same way: {1,2} gives "(1,2)".
                    jsonData += "\"(";
                    bool first = true;
                    foreach(int v in (int[])data) {
                        if (!first) {
                            jsonData += ",";
                        }else {
                            first = false;
                        }
                        jsonData += v.ToString();
                    }
                    jsonData += ")\" }";
                    
                }else if (data is AwsObjectBase && scope < 10) {
                    // The child's begin token receives the property info, but its end token does
                    // not.
                    jsonData += ((AwsObjectBase)data).GetBeginToken(info);
                    jsonData += GetObjectToJson((AwsObjectBase)data, scope + 1);
                    jsonData += ((AwsObjectBase)data).GetEndToken();

                }else if (data is System.Collections.IList && scope < 10) {
					System.Collections.IList objList = data as System.Collections.IList;
                    // Items that are not AwsObjectBase are passed over. Each written item is
                    // framed by the parent's array item tokens, not the item's own.
                    for (int i = 0; i < objList.Count; i++) {
                        if (objList[i] is AwsObjectBase) {
                            if (i != 0) {
                                jsonData += ",";
                            }

                            jsonData += parentObj.GetArrayItemBeginToken(info);
							jsonData += GetObjectToJson((AwsObjectBase)objList[i], scope + 1);
                            jsonData += parentObj.GetArrayItemEndToken();
                        }
                    }
                }

                if (jsonData.Length == markLen) {
                    jsonData = prevJson;
                }else {
                    f = false;
                }
            }

            return jsonData;
		}
    }
}
