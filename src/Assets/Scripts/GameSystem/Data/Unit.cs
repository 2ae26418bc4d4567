/*
 * Holds one unit's master data as a record filled by reflection: identity, rank, element, cost,
 * levels, stats split into totals, base and extra parts, lists of action and skill IDs, skill
 * point arrays and drop settings. Values arrive as text through the AwsObject setters. The
 * string[] and int[] properties are split on parentheses and commas, and Element must be an exact
 * ElementType member name. UnitDetails in Action.cs creates these objects through the
 * parameterless constructor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Data
{
    public class UnitDetail : AwsObject<UnitDetail>
    {
        /// <summary>
        /// Needed by UnitDetails, whose AwsArray base creates each item with new UnitDetail().
        /// </summary>
        public UnitDetail() : base(null, null)
        {

        }

        public UnitDetail(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {

        }

        public string UnitID { get; private set; }

        public int Rank { get; private set; }

        public ElementType Element { get; private set; }

        /// <summary>
        /// Has no setter, so loading skips it because AwsField.SetValue checks CanWrite. It always
        /// returns UnitName_jp.
        /// </summary>
        public string UnitName
        {
            get
            {
                return UnitName_jp;
            }
        }

        public string UnitName_jp { get; private set; }

        public string Types { get; private set; }

        public int UnitCost { get; private set; }

        public int UnitLv { get; private set; }

        public int LevelMax { get; private set; }

        public int LevelLimit { get; private set; }

        public int UnitHP { get; private set; }

        public int UnitAttack { get; private set; }

        public int UnitHeal { get; private set; }

        public int UnitSpeed { get; private set; }

        public int UnitBaseAttack { get; private set; }

        public int UnitBaseHeal { get; private set; }

        public int UnitBaseSpeed { get; private set; }

        public int UnitExtAttack { get; private set; }

        public int UnitExtHeal { get; private set; }

        public int UnitExtSpeed { get; private set; }

        public string[] FrontAction { get; private set; }

        public string[] MiddleAction { get; private set; }

        public string[] BackAction { get; private set; }

        public string[] SkillAction { get; private set; }

        public string[] LeaderSkill { get; private set; }

        /// <summary>
        /// Filled from text such as "(10,20)". Unparsable entries are skipped, and a value with no
        /// valid entries leaves the previous array; the same holds for CurrentSp2.
        /// </summary>
        public int[] SkillPoint2 { get; private set; }

        public string GraphicPath { get; private set; }

        /// <summary>
        /// The setter is public, unlike most properties here, so the instance ID can be assigned
        /// after loading.
        /// </summary>
        public string InstanceID { get; set; }

        public int PosID { get; private set; }

        public int DropRate { get; private set; }

        public string DropItemGroupID { get; private set; }

        public int Round { get; private set; }

        public int[] CurrentSp2 { get; private set; }

        /// <summary>
        /// Returns a new list of thirty names on each call. Of these, UnitName and LevelLimit are
        /// properties of this class, and the other names match no property declared here.
        /// </summary>
        public override IList<string> GetIgnoreFieldNames()
        {
            List<string> ignoreNames = new List<string>();
            ignoreNames.Add("UnitName");
            ignoreNames.Add("LevelLimit");
            ignoreNames.Add("SellPrice");
            ignoreNames.Add("SpdGrowTable");
            ignoreNames.Add("EvoMaterials");
            ignoreNames.Add("AtkMax");
            ignoreNames.Add("SpdMax");
            ignoreNames.Add("HpExtMax");
            ignoreNames.Add("HealGrowTable");
            ignoreNames.Add("ExpTable");
            ignoreNames.Add("EvoCost");
            ignoreNames.Add("FusionExpBase");
            ignoreNames.Add("HealMax");
            ignoreNames.Add("AtkExtMax");
            ignoreNames.Add("AtkGrowTable");
            ignoreNames.Add("HealExtMax");
            ignoreNames.Add("SpdExtMax");
            ignoreNames.Add("Attack");
            ignoreNames.Add("HpGrowTable");
            ignoreNames.Add("UnitDesc_en");
            ignoreNames.Add("Heal");
            ignoreNames.Add("HpMax");
            ignoreNames.Add("HP");
            ignoreNames.Add("ExpTotal");
            ignoreNames.Add("LibraryID");
            ignoreNames.Add("Speed");
            ignoreNames.Add("UnitDesc_jp");
            ignoreNames.Add("TypeDesc_jp");
            ignoreNames.Add("FusionExpRate");
            ignoreNames.Add("UnitName_en");

            return ignoreNames;
        }
	}
}
