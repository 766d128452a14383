/*
 * Samples the round-trip time reported by NetworkManager into a bounded queue, one sample per
 * interval. Each sample is either written to the performance log at once or the whole queue is
 * dumped to the Unity log on a timer. Start schedules sampling when rttStatistic is set and
 * schedules dumping when dumpImmediately is off, both through InvokeRepeating by method name, and
 * OnDestroy cancels both. The queue exists only once sampling has started.
 */
using System;
using System.Collections.Generic;
using CommonComponent.LogManager;
using UnityEngine;

namespace CommonComponent
{
    public class NetworkStatisticManager : MonoBehaviour
    {
        private const string performanceTag = "[PerfLog][Network]";
        private const string performanceRttTag = "[Photon_Rtt]";
        private const string rttKey = "rtt";
        [SerializeField]
        protected bool dumpImmediately = true;
        [SerializeField]
        protected int dumpInterval = 120;

        [SerializeField]
        protected bool rttStatistic = true;
        private float queryMultiplayerServerRttInterval = 1f;
        /// <summary>
        /// With the one-second interval, 120 entries hold the last two minutes of samples.
        /// </summary>
        private int queueMultiplayerServerRttNum = 120;
        private Queue<int> multiplayerServerRttData;
        private static NetworkStatisticManager networkStatisticManager;

        public static NetworkStatisticManager instance
        {
            get
            {
                if (!networkStatisticManager)
                {
                    networkStatisticManager = FindObjectOfType(typeof(NetworkStatisticManager)) as NetworkStatisticManager;

                    if (!networkStatisticManager)
                    {
                        Debug.LogWarning("[NetworkStatisticManager] There need to be one active NetworkStatisticManager script on a GameObject in your scene.");
                    }
                }

                return networkStatisticManager;
            }
        }

        protected virtual void Start()
        {
            if (rttStatistic)
            {
                StartMultiplayerServerRttStatistics();
            }

            // Periodic dumping and per-sample logging are alternatives chosen by one flag, so only
            // one of the two paths writes samples.
            if (!dumpImmediately)
            {
                StartDumpPeriodically();
            }

            Debug.Log("[NetworkStatisticManager][Start] Start to monitor. " + DateTime.Now.ToString());
        }

        protected virtual void OnDestroy()
        {
            if (!dumpImmediately)
            {
                StopDumpPeriodically();
            }

            // This runs even when sampling never started. The null check inside covers a queue
            // that was never created, and cancelling an invoke that is not pending does nothing.
            StopMultiplayerServerRttStatistics();
        }

        /// <summary>
        /// Schedule to record photon network rtt continuously.
        /// Also, if the rtt data reaches the limitation, the oldest recorded data will be removed. 
        /// </summary>
        private void StartMultiplayerServerRttStatistics()
        {
            multiplayerServerRttData = new Queue<int>();
            InvokeRepeating("GetMultiplayerServerRttAndSave", 0, queryMultiplayerServerRttInterval);
        }

        private void StopMultiplayerServerRttStatistics()
        {
            if (multiplayerServerRttData != null)
            {
                multiplayerServerRttData.Clear();
            }
            CancelInvoke("GetMultiplayerServerRttAndSave");
        }

        private void GetMultiplayerServerRttAndSave()
        {
            int rtt = GetMultiplayerServerRtt();
            // The oldest sample is dropped before the new one is added, so the count never exceeds
            // 120. At 120 entries, the 121st sample evicts the first.
            if (multiplayerServerRttData.Count >= queueMultiplayerServerRttNum)
            {
                multiplayerServerRttData.Dequeue();
            }

            multiplayerServerRttData.Enqueue(rtt);

            if (dumpImmediately && LogManager.LogManager.instance != null)
            {
                // The sample follows the tags as a one-field JSON object; an rtt of 45 gives
                // {"rtt":45}.
                LogManager.LogManager.instance.PerformanceLog(performanceTag + performanceRttTag + " {\"" + rttKey + "\":" + rtt + "}");
            }
        }

        public int GetMultiplayerServerRtt()
        {
            // Returns -1 when there is no NetworkManager or it is not connected, so the queue can
            // hold -1 entries among real times.
            if (NetworkManager.instance != null && NetworkManager.instance.IsConnected())
            {
                return NetworkManager.instance.GetRoundTripTime();
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the live queue itself, so callers see later samples and the Clear from
        /// OnDestroy. It is null if sampling never started.
        /// </summary>
        public Queue<int> GetMultiplayerServerRttData()
        {
            return multiplayerServerRttData;
        }

        private void StartDumpPeriodically()
        {
            // The first dump happens at once, then one follows every dumpInterval seconds.
            InvokeRepeating("DumpNetworkStatisticsPeriodically", 0, dumpInterval);
        }

        private void StopDumpPeriodically()
        {
            CancelInvoke("DumpNetworkStatisticsPeriodically");
        }

        public virtual void DumpNetworkStatisticsPeriodically()
        {
            string logMessage = "";

            logMessage = logMessage + "[NetworkStatisticManager] Network statistics. " + "Time stamp: " + DateTime.Now.ToString() + "\r\n";
            if (rttStatistic)
            {
                logMessage = logMessage + "RTT per " + queryMultiplayerServerRttInterval.ToString() + " second:" + "\r\n";
                if (multiplayerServerRttData != null)
                {
                    // Queue enumeration runs oldest first, giving a line such as " 45 47 -1".
                    foreach (int number in multiplayerServerRttData)
                    {
                        logMessage = logMessage + " " + number.ToString();
                    }
                    logMessage = logMessage + "\r\n";
                }
            }

            Debug.Log(logMessage);
        }
    }
}
