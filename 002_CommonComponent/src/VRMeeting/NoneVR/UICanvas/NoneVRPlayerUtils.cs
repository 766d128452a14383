using System;
using UnityEngine;

namespace VRMeeting.NoneVR.UICanvas
{
    /// <summary>
    /// How the player was started: the desktop PC mode or a phone/tablet player, both without a
    /// headset.
    /// </summary>
    public static class NoneVRPlayerUtils
    {
        /// <summary>
        /// PC mode: the player was started with -pcmode.
        /// </summary>
        public static bool IsPcMode()
        {
            return Array.IndexOf(Environment.GetCommandLineArgs(), "-pcmode") >= 0;
        }

        /// <summary>
        /// Non-VR mobile mode: a player on a mobile platform.
        /// </summary>
        public static bool IsNonVrMobileMode()
        {
            return Application.isMobilePlatform;
        }
    }

    /// <summary>
    /// The common message dialog on the desktop canvas; its kinds travel in the open and close
    /// events.
    /// </summary>
    public class CommonMessageDlgCanvasController : MonoBehaviour
    {
        public enum DlgType
        {
            OnlyConfirm,
            ConfirmCancel
        }

        public enum DlgGoal
        {
            None
        }
    }
}
