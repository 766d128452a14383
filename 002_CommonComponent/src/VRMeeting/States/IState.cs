using UnityEngine;

namespace VRMeeting.States
{
    /// <summary>
    /// One app state; the app state machine enters it, updates it every frame while current and
    /// exits it.
    /// </summary>
    public abstract class IState : MonoBehaviour
    {
        public abstract void EnterState();

        public abstract void ExitState();

        public abstract void UpdateState();
    }
}
