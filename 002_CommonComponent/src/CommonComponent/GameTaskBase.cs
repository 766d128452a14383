using UnityEngine;

namespace CommonComponent
{
    public enum GameTaskState
    {
        Running,
        Complete
    }

    /// <summary>
    /// A task queued on GameTaskManager. It does its work once its object is activated (Awake,
    /// OnEnable, Start, Update) and calls InformTaskComplete when done.
    /// </summary>
    public class GameTaskBase : MonoBehaviour
    {
        public GameTaskState m_State = GameTaskState.Running;

        public void InformTaskComplete()
        {
            m_State = GameTaskState.Complete;
        }
    }
}
