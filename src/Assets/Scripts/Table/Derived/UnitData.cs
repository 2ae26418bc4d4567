using System;
using System.Collections;

namespace Table
{
	// ユニットテーブル
	// 一覧形式の列: SkillAction, LeaderSkill, Front/Middle/BackAction, EvoSacrifice は "(id,id)"、
	// Tags は "Human,Legendary"、SkillPoint2 は "30" または "30,50"、EvoMaterials は "(id:n,id:n)"
	public class UnitData : CsvObjWrapper
	{
		public UnitData(CsvObject csv) : base(csv)
		{
		}

		public string UnitID
		{
			get{ return csvObject.GetValue("UnitID"); }
		}
		public string UnitName
		{
			get{ return csvObject.GetValue("UnitName", true); }
		}
		public string GraphicPath
		{
			get{ return csvObject.GetValue("GraphicPath"); }
		}
		public string CutinPath
		{
			get{ return csvObject.GetValue("CutinPath"); }
		}
		public string Element
		{
			get{ return csvObject.GetValue("Element"); }
		}
		public string Tags
		{
			get{ return csvObject.GetValue("Tags"); }
		}
		public string TypeDesc
		{
			get{ return csvObject.GetValue("TypeDesc", true); }
		}
		public string SkillName
		{
			get{ return csvObject.GetValue("SkillName", true); }
		}
		public string SkillAction
		{
			get{ return csvObject.GetValue("SkillAction"); }
		}
		public string SkillPoint2
		{
			get{ return csvObject.GetValue("SkillPoint2"); }
		}
		public string LeaderSkillName
		{
			get{ return csvObject.GetValue("LeaderSkillName", true); }
		}
		public string LeaderSkill
		{
			get{ return csvObject.GetValue("LeaderSkill"); }
		}
		public string FrontAction
		{
			get{ return csvObject.GetValue("FrontAction"); }
		}
		public string MiddleAction
		{
			get{ return csvObject.GetValue("MiddleAction"); }
		}
		public string BackAction
		{
			get{ return csvObject.GetValue("BackAction"); }
		}
		public string EvoGroup
		{
			get{ return csvObject.GetValue("EvoGroup"); }
		}
		public int Rarity
		{
			get{ return csvObject.GetValueInt("Rarity", 0); }
		}
		public int LevelMax
		{
			get{ return csvObject.GetValueInt("LevelMax", 0); }
		}
		public int LevelLimit
		{
			get{ return csvObject.GetValueInt("LevelLimit", 0); }
		}
		public int UnitCost
		{
			get{ return csvObject.GetValueInt("UnitCost", 0); }
		}
		public int LibraryID
		{
			get{ return csvObject.GetValueInt("LibraryID", 0); }
		}
		public int EvoCost
		{
			get{ return csvObject.GetValueInt("EvoCost", 0); }
		}
		public int Unremovable
		{
			get{ return csvObject.GetValueInt("Unremovable", 0); }
		}

		// 成長パラメータ (Lv1の値とLevelMaxの値、Chara.Utilが使う)
		public int HP
		{
			get{ return csvObject.GetValueInt("HP", 0); }
		}
		public int HpMax
		{
			get{ return csvObject.GetValueInt("HpMax", 0); }
		}
		public int Attack
		{
			get{ return csvObject.GetValueInt("Attack", 0); }
		}
		public int AtkMax
		{
			get{ return csvObject.GetValueInt("AtkMax", 0); }
		}
		public int Heal
		{
			get{ return csvObject.GetValueInt("Heal", 0); }
		}
		public int HealMax
		{
			get{ return csvObject.GetValueInt("HealMax", 0); }
		}
		public int Speed
		{
			get{ return csvObject.GetValueInt("Speed", 0); }
		}
		public int SpdMax
		{
			get{ return csvObject.GetValueInt("SpdMax", 0); }
		}
		public int ExpTotal
		{
			get{ return csvObject.GetValueInt("ExpTotal", 0); }
		}
		public int SellPrice
		{
			get{ return csvObject.GetValueInt("SellPrice", 0); }
		}
		public int FusionExpBase
		{
			get{ return csvObject.GetValueInt("FusionExpBase", 0); }
		}
		public int FusionExpRate
		{
			get{ return csvObject.GetValueInt("FusionExpRate", 0); }
		}

		public string GetGraphicPath()
		{
			return GraphicPath;
		}

		public string GetElement()
		{
			return Element;
		}

		public string[] GetTags()
		{
			return Tags.Split("(), ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		}

		public int GetRarity()
		{
			return Rarity;
		}

		public int GetLevelMax()
		{
			return LevelMax;
		}

		public string GetSkillPoint2()
		{
			return SkillPoint2;
		}

		// 進化先のUnitID。進化できない場合はnull
		public string GetEvolveTo()
		{
			string evolveTo = csvObject.GetValue("EvolveTo");
			if (evolveTo == string.Empty)
			{
				return null;
			}
			return evolveTo;
		}

		// 進化の素材になるユニット (空きスロット: InstanceIDが空)。不要ならnull
		public Data.UnitData[] GetEvoCostSacrifice()
		{
			string[] ids = csvObject.GetValue("EvoSacrifice").Split("(), ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			if (ids.Length == 0)
			{
				return null;
			}
			Data.UnitData[] units = new Data.UnitData[ids.Length];
			for (int i = 0; i < ids.Length; i++)
			{
				units[i] = new Data.UnitData();
				units[i].SetProperty("UnitID", ids[i]);
			}
			return units;
		}

		// 進化に必要な素材 (ItemID と個数)。不要ならnull
		public Data.UserMaterialData[] GetEvoCostMaterials()
		{
			string[] pairs = csvObject.GetValue("EvoMaterials").Split("(), ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			if (pairs.Length == 0)
			{
				return null;
			}
			Data.UserMaterialData[] materials = new Data.UserMaterialData[pairs.Length];
			for (int i = 0; i < pairs.Length; i++)
			{
				string[] idNum = pairs[i].Split(':');
				materials[i] = new Data.UserMaterialData();
				materials[i].SetProperty("ItemID", idNum[0]);
				materials[i].SetProperty("Num", idNum.Length > 1 ? idNum[1] : "1");
			}
			return materials;
		}

		public class LibraryIDComparer : IComparer
		{
			public int Compare(object a, object b)
			{
				return ((UnitData)a).LibraryID - ((UnitData)b).LibraryID;
			}
		}
	}
}
