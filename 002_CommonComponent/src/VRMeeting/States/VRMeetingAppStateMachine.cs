using System;
using System.Collections;
using UnityEngine;
using CommonComponent;
using VRMeeting.Events.AppEvents;

namespace VRMeeting.States
{
    /// <summary>
    /// Holds one state object per eAppState and changes state on StateToChangeEvent. It starts in
    /// startState; a value with no state object here is only logged.
    /// </summary>
    public class VRMeetingAppStateMachine : MonoBehaviour
    {
        [Serializable]
        public class StateEntry
        {
            public eAppState appState;
            public IState state;
        }

        [SerializeField] private eAppState startState = eAppState.VRMeeting_CheckFacialTracking;
        [SerializeField] private StateEntry[] states = new StateEntry[0];

        private IState currentState;

        void OnEnable()
        {
            EventBus.StartListeningEvent<StateToChangeEvent>(OnStateToChange);
        }

        void OnDisable()
        {
            EventBus.StopListeningEvent<StateToChangeEvent>(OnStateToChange);
        }

        /// <summary>
        /// The first state starts once the start-up (Init) prefabs that the prefab manager loads
        /// are there, since the first states open menus made from them.
        /// </summary>
        IEnumerator Start()
        {
            while (!VRMeetingPrefabManager.instance.IsLoaded(PrefabSourceType.InitPrefab))
            {
                yield return null;
            }
            OnStateToChange(new StateToChangeEvent(startState));
        }

        void Update()
        {
            if (currentState != null)
            {
                currentState.UpdateState();
            }
        }

        private void OnStateToChange(StateToChangeEvent stateToChangeEvent)
        {
            Debug.Log($"[VRMeetingAppStateMachine::OnStateToChange] {stateToChangeEvent.nextState}");

            IState previousState = currentState;
            currentState = null;
            if (previousState != null)
            {
                previousState.ExitState();
            }

            StateEntry entry = Array.Find(states, s => s.appState == stateToChangeEvent.nextState);
            if (entry == null || entry.state == null)
            {
                Debug.Log($"[VRMeetingAppStateMachine::OnStateToChange] {stateToChangeEvent.nextState} has no state in this program.");
                return;
            }

            currentState = entry.state;
            currentState.EnterState();
        }
    }
}
