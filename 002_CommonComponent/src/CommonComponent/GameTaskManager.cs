/*
 * Runs game tasks one at a time, in the order they were added. AddGameTask creates each task as an
 * inactive child GameObject and queues it. Update activates the head of the queue when nothing is
 * running, and destroys the running task once its state reads Complete. Starting a task and
 * checking its completion happen in separate Update calls, so a started task always stays live for
 * at least one more Update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CommonComponent
{
    public class GameTaskManager : ManagerComponent<GameTaskManager>
    {
        // Pending steps
        private Queue<GameTaskBase> m_tasks = new Queue<GameTaskBase>();

        // Current executing step
        private GameTaskBase m_currentTask;

        /// <summary>
        /// Returns the new task so the caller can configure it before it is activated. Returns null
        /// if the component could not be added.
        /// </summary>
        public T AddGameTask<T>() where T : GameTaskBase
        {
            GameObject go = new GameObject(typeof(T).ToString());
            if (null != go)
            {
                go.transform.SetParent(transform);
                go.SetActive(false);
                T task = go.AddComponent<T>();

                if (null != task)
                {
                    m_tasks.Enqueue(task);
                    return task;
                }
            }

            return null;
        }

        private void Update()
        {
            if (null == m_tasks)
            {
                return;
            }

            if (null == m_currentTask)
            {
                if (m_tasks.Count > 0)
                {
                    // Current game task is empty, get task from queues
                    m_currentTask = m_tasks.Dequeue();
                    m_currentTask.gameObject.SetActive(true);
                }

                return;
            }

            if (GameTaskState.Complete == m_currentTask.m_State)
            {                
                // Destroy current guide task
                Destroy(m_currentTask.gameObject);
                // Clearing the field lets the next Update start the following queued task, so
                // there is a one-frame gap between tasks.
                m_currentTask = null;
            }
        }

        /// <summary>
        /// Informs the running task and every queued task, and leaves the queue empty. The running
        /// task stays referenced, and the next Update destroys it if its state is then Complete.
        /// </summary>
        public void ForceStopAllGameTasks()
        {
            if(null != m_currentTask)
            {
                m_currentTask.InformTaskComplete();
            }

            while(m_tasks.Count > 0)
            {
                GameTaskBase task = m_tasks.Dequeue();

                if (null != task)
                {
                    task.InformTaskComplete();
                }
            }
        }

        public void ForceStopCurrentTask()
        {
            if (null != m_currentTask)
            {
                m_currentTask.InformTaskComplete();
            }
        }
    }
}
