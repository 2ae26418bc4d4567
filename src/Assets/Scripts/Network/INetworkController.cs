namespace Network
{
    /// <summary>
    /// NetworkManager がまとめて止める通信
    /// </summary>
    public interface INetworkController
    {
        void End();
    }
}
