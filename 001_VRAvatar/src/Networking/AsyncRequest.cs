using System;
using System.Threading;

namespace VRAvatar.Networking
{
    /// <summary>
    /// Work that a coroutine polls until it is done.
    /// </summary>
    public abstract class AsyncRequest
    {
        private volatile bool _isDone;
        private volatile bool _isError;

        public bool IsDone { get { return _isDone; } protected set { _isDone = value; } }
        public bool IsError { get { return _isError; } protected set { _isError = value; } }
        public string ErrorMessage { get; protected set; }
        /// <summary>
        /// What the request is doing, for its error message.
        /// </summary>
        public string State { get; set; }
    }

    /// <summary>
    /// Runs its function on a worker thread; Result holds what it returned.
    /// </summary>
    public class AsyncRequestThreaded<T> : AsyncRequest
    {
        public T Result { get; private set; }

        public AsyncRequestThreaded(Func<T> function, string threadName, bool isBackground)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    Result = function();
                }
                catch (Exception e)
                {
                    ErrorMessage = $"[{State}] {e.Message}";
                    IsError = true;
                }
                IsDone = true;
            });
            thread.Name = threadName;
            thread.IsBackground = isBackground;
            thread.Start();
        }
    }
}
