namespace Menu
{
    /// <summary>
    /// AnimationHandler からのアニメーションイベントを受け取る.
    /// </summary>
    public interface IAnimationController
    {
        void OnEvent(AnimationHandler sender, string param);
    }
}
