/*
 * Lets any thread hand work to Unity's main thread. Enqueue adds actions to a static queue under a
 * lock, and Update runs every pending action in order each frame. The instance is registered only
 * in Awake, so instance is null before Awake and after destruction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CommonComponent
{
    public class MainThreadActionManager : MonoBehaviour
    {
        private static MainThreadActionManager mainThreadActionMgr = null;
        public static MainThreadActionManager instance
        {
            get
            {
                if (!mainThreadActionMgr)
                {
                    Debug.LogError("There need to be one active MainThreadActionManager script on a GameObject in your scene.");
                }

                return mainThreadActionMgr;
            }
        }

        private static readonly Queue<Action> actionQueue = new Queue<Action>();

        void Awake()
        {
            mainThreadActionMgr = this;
        }

        void OnDestroy()
        {
            mainThreadActionMgr = null;
        }

        public void Enqueue(Action action)
        {
            lock (actionQueue)
            {
                actionQueue.Enqueue(action);
            }
        }

        void Update()
        {
            lock (actionQueue)
            {
                while (actionQueue.Count > 0)
                {
                    // Actions run while the lock is held, so other threads calling Enqueue wait
                    // until the queue is drained. An action that enqueues more work from this
                    // thread has that work run in the same pass.
                    actionQueue.Dequeue()();
                }
            }
        }
    }
}
