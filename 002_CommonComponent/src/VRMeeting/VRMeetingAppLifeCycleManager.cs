/*
 * Collects quit callbacks in a dictionary sorted by priority, each slot holding one multicast
 * delegate. When Unity sends OnApplicationQuit, the slots are invoked in ascending priority order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRMeeting
{
    /// <summary>
    /// Slots of the application-quit callbacks; a lower value is called first.
    /// </summary>
    public enum VRMeetingAppLifeCyclePriority
    {
        NoteDevice
    }

    /// <summary>
    /// Calls the registered callbacks when the application quits, in priority order.
    /// </summary>
    public class VRMeetingAppLifeCycleManager : MonoBehaviour
    {
        static VRMeetingAppLifeCycleManager m_instance;
        /// <summary>
        /// Found in the scene on first use and cached; while none exists it returns null and
        /// searches again on the next call.
        /// </summary>
        public static VRMeetingAppLifeCycleManager instance
        {
            get
            {
                if (null == m_instance)
                {
                    m_instance = FindObjectOfType<VRMeetingAppLifeCycleManager>();
                }
                return m_instance;
            }
        }

        private readonly SortedDictionary<VRMeetingAppLifeCyclePriority, Action> m_quitCallbacks = new SortedDictionary<VRMeetingAppLifeCyclePriority, Action>();

        public void RegisterApplicationQuitCallback(VRMeetingAppLifeCyclePriority priority, Action callback)
        {
            // For a slot not yet present, TryGetValue leaves callbacks null and null + callback is
            // just callback, so the first registration creates the slot.
            m_quitCallbacks.TryGetValue(priority, out Action callbacks);
            m_quitCallbacks[priority] = callbacks + callback;
        }

        public void UnregisterApplicationQuitCallback(VRMeetingAppLifeCyclePriority priority, Action callback)
        {
            if (m_quitCallbacks.TryGetValue(priority, out Action callbacks))
            {
                // Removing the last handler leaves the slot holding null rather than deleting it,
                // which is why the quit loop invokes with ?. .
                m_quitCallbacks[priority] = callbacks - callback;
            }
        }

        private void OnApplicationQuit()
        {
            Debug.Log("[VRMeetingAppLifeCycleManager::OnApplicationQuit]");
            // The values are copied first, so a callback that registers or unregisters during the
            // loop doesn't change the dictionary being enumerated. Handlers within one slot run in
            // the order they were added.
            foreach (Action callbacks in new List<Action>(m_quitCallbacks.Values))
            {
                callbacks?.Invoke();
            }
        }
    }
}
