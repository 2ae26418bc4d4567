/*
 * Describes one battle action as a record filled by reflection. The enums give the allowed names
 * for phase, target side, area shape and effect kind. The properties receive text through the
 * AwsObject setters, where an enum property accepts only an exact member name. An ActionData is
 * built empty, attached to a parent property during loading, or copied from another action.
 * UnitDetails and ActionDataList are list types whose items are made with the parameterless
 * constructors of UnitDetail and ActionData.
 */
using System.Reflection;

namespace Data
{
    public class ActionData : AwsObject<ActionData>
    {
        public string[] effectParamTemp;

        public enum ActionPhaseType
        {
            Active,
            Passive,
            Damage,
        }

        public enum ActionTarget
        {
            Enemy,
            Party,
        }

        public enum ActionArea
        {
            Single,
            LineF,
            LineR,
            All,
            Fixed,
            Related,
            Self,
            Vertical,
            Random,
            Multi,
        }

        public enum EffectIDType
        {
            Damage,
            DamageFix,
            Heal,
            Protect,
            Status,
            Escape,
            Bomb,
            Poison,
        }

        public ActionData() : base(null, null)
        {
            
        }

        public ActionData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {
            
        }

        /// <summary>
        /// Copies every property plus effectParamTemp into a detached object with no parent or
        /// property info. The three string arrays are assigned by reference, so the copy and its
        /// source share the same array instances, and writing an element through one shows in the
        /// other.
        /// </summary>
        public ActionData(ActionData source) : base(null, null)
        {
            ActionID = source.ActionID;
            ActionCount = source.ActionCount;
            Name = source.Name;
            Desc = source.Desc;
            ActionPhase = source.ActionPhase;
            AreaTarget = source.AreaTarget;
            Area = source.Area;
            AreaParams = source.AreaParams;
            EffectID =source.EffectID;
            EffectType =source.EffectType;
            EffectParam = source.EffectParam;
            SchType = source.SchType;
            effectParamTemp = source.effectParamTemp;
        }

        public string ActionID { get; private set; }

        public int ActionCount { get; private set; }

        public string Name { get; private set; }

        public string Desc { get; private set; }

        public ActionPhaseType ActionPhase { get; private set; }

        public ActionTarget AreaTarget { get; private set; }

        public ActionArea Area { get; private set; }

        public string[] AreaParams { get; private set; }

        public int EffectID { get; private set; }

        public EffectIDType EffectType { get; private set; }

        /// <summary>
        /// [0]=type [1]=a(%) [2]=b(fix) [3]=turn
        /// </summary>
        public string[] EffectParam { get; private set; }

        /// <summary>
        /// Unlike the other properties here, the setter is public, so callers can change the
        /// scheduler type after loading.
        /// </summary>
        public Chara.Scheduler.SchedulerType SchType { get; set; }

        /// <summary>
        /// Replaces the loaded area settings: Area comes from DebugConfig, AreaParams becomes the
        /// two entries "0" and "1", and the target side becomes Enemy. ActionPhase and the effect
        /// fields are left as they were.
        /// </summary>
        public void SetDebugParam()
        {
            Area = DebugConfig.Instance.DebugActionArea;
            AreaParams = new string[] { "0", "1" };
            AreaTarget = ActionTarget.Enemy;
        }

        /// <summary>
        /// Points effectParamTemp at the EffectParam array itself rather than a new array, so
        /// element writes through effectParamTemp also change EffectParam.
        /// </summary>
        public void ResetEffectParam()
        {
            effectParamTemp = EffectParam;
        }
    }

    public class UnitDetails : AwsArray<UnitDetails, UnitDetail>
    {
        public UnitDetails(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {

        }
    }

    public class ActionDataList : AwsArray<ActionDataList, ActionData>
    {
        public ActionDataList(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {

        }
    }
}
