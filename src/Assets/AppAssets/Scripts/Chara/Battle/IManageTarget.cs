namespace Chara
{
    /// <summary>
    /// UnitController が種類ごとに持つスケジューラの操作
    /// </summary>
    public interface IManageTarget
    {
        Scheduler.SchedulerType Type { set; }

        void Begin();

        void Pause();

        void Resume();
    }
}
