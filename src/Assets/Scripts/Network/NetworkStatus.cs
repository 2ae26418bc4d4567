namespace Network
{
    /// <summary>
    /// 通信の状態
    /// </summary>
    public enum NetworkStatus
    {
        None,
        Connecting,
        Succeeded,
        Faild,
    }
}
