namespace Battle
{
    /// <summary>
    /// 陣営. UnitController.areaId の値 (相手側は areaId * -1).
    /// </summary>
    public enum AreaType
    {
        Player = 1,
        Enemy = -1,
    }
}
