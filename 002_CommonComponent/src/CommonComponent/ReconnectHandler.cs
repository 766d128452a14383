/*
 * Retries a connection on a timer until a maximum count is reached. StartReconnect starts a
 * periodic System.Threading.Timer that calls DoReconnect every retryInterval milliseconds. Each
 * tick increments the retry count, reports it, and calls Reconnect on the IReconnect instance. The
 * public methods and DoReconnect are synchronized on this object because the timer fires on
 * thread-pool threads.
 */
using System.Runtime.CompilerServices;
using System.Threading;


namespace CommonComponent
{
    public class ReconnectHandler
    {
        Timer timer;
        IReconnect connectionInstance;
        int currentRetryCount;

        public int retryInterval;
        public int maxRetryCount;

        public ReconnectHandler(IReconnect connectionInstance, int maxRetryCount, int retryInterval)
        {
            this.connectionInstance = connectionInstance;
            this.maxRetryCount = maxRetryCount;
            this.retryInterval = retryInterval;
            this.currentRetryCount = 0;
            this.timer = null;
        }

        /// <summary>
        /// Stop reconnect timer
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void StopReconnect()
        {
            currentRetryCount = 0;
            StopTimer();
        }

        /// <summary>
        /// Start reconnect timer
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void StartReconnect()
        {
            // Restarting while the timer runs goes through StopReconnect, which also resets the
            // retry count to zero.
            if (IsTimerStart())
                StopReconnect();

            // When DoReconnect stops the timer on reaching the limit, it does not reset the count.
            // Further calls therefore return here until StopReconnect is called.
            if (currentRetryCount >= maxRetryCount)
            {
                UnityEngine.Debug.Log("[ReconnectHandler][StartReconnect] Reach max retry count. Stop reconnecting. Current: " + currentRetryCount + ", max: " + maxRetryCount);
                return;
            }
                
            StartTimer();
        }

        /// <summary>
        /// Do reconnect function
        /// </summary>
        /// <param name="obj"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DoReconnect(object obj)
        {
            // With maxRetryCount 3, ticks one to three each attempt a reconnect, and the fourth
            // tick disposes the timer.
            if (currentRetryCount >= maxRetryCount)
            {
                UnityEngine.Debug.Log("[ReconnectHandler][DoReconnect] Reach max retry count. Stop reconnecting. Current: " + currentRetryCount + ", max: " + maxRetryCount);
                StopTimer();
                return;
            }

            // The count advances even when there is no connection instance to call.
            currentRetryCount++;
            if (connectionInstance != null)
            {
                UnityEngine.Debug.Log("[ReconnectHandler][DoReconnect] Start reconnecting, count = " + currentRetryCount);
                connectionInstance.NotifyReconnectProgress(currentRetryCount);
                connectionInstance.Reconnect();
            }
        }

        /// <summary>
        /// Check if timer is start or not
        /// </summary>
        private bool IsTimerStart()
        {
            return timer != null;
        }

        /// <summary>
        /// Stop the timer
        /// </summary>
        private void StopTimer()
        {
            if(timer!=null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Start the timer
        /// </summary>
        private void StartTimer()
        {
            timer = new Timer(DoReconnect);
            // Both the first delay and the period are retryInterval milliseconds, so the first
            // attempt comes one full interval after starting.
            timer.Change(retryInterval, retryInterval);
        }
    }
}
