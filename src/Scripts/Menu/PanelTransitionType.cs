namespace Menu
{
    /// <summary>
    /// パネル遷移の種類. 遷移ID の下位4bit (SubMenuAnimationHandler.GetTransitionType).
    /// </summary>
    public enum PanelTransitionType
    {
        Show = 1,
        ToRoot = 2,
        Push = 4,
        Pop = 8,
    }

    /// <summary>
    /// 遷移の入り/出 (SubMenuAnimationHandler.GetTransitionPhase).
    /// </summary>
    public enum PanelTransitionPhase
    {
        In = 0,
        Out = 256,
    }
}
