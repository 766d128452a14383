namespace CommonComponent
{
    /// <summary>
    /// A connection that ReconnectHandler retries. Both calls come from a timer thread.
    /// </summary>
    public interface IReconnect
    {
        void NotifyReconnectProgress(int retryCount);
        void Reconnect();
    }
}
