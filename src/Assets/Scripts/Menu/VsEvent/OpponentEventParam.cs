/*
 * Sub-menu parameter holding a versus event's data, a debug date string and a spurt flag.
 */
namespace Menu
{
    // OpponentEventScene開始時に渡されるパラメータ
    public class OpponentEventParam : SubMenuParam
    {
        public Data.VsEventData VsEventData { get; set; }

        public string DebugFixDate { get; set; } //  デバッグ用

        public bool EventSpurtFlag { get; set; }
    }
}
