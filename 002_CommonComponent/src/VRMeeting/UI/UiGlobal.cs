/*
 * Static placement values for the lobby's common menu: position (0, 1.5, 2.5) with no rotation.
 */
using UnityEngine;

namespace VRMeeting.UI
{
    /// <summary>
    /// Shared UI placement values.
    /// </summary>
    public static class UiGlobal
    {
        public static readonly Vector3 LobbyCommonMenuPos = new Vector3(0f, 1.5f, 2.5f);
        public static readonly Vector3 LobbyCommonMenuEulerAngle = Vector3.zero;
    }
}
