/*
 * Picks the next app state after leaving a room, using the login manager's sign-out flag and the
 * room-to-room manager's data. Signing out from one's own personal office clears the session and
 * logs out. It then waits until OnLogoutUserComplete sets bIsSignOutComplete, which UpdateState
 * polls before requesting the user-login redirect. Room-to-room travel goes either to ChangePlace,
 * for another user's personal office, or to the personal-office-to-meeting-room transition, with a
 * room user role turned on for scenes named with "ARPersonal". Any other case returns to the
 * user's own personal office through ChangePlace.
 */
using UnityEngine;
using CommonComponent;
using CommonComponent.Networking;
using VRMeeting.Events.Multiplayer;
using VRMeeting.Events.AppEvents;
using VRMeeting.Multiplayer;

namespace VRMeeting.States.AppStates
{
    public class VRMeetingDetermineNextRoomState : IState
    {
        /// <summary>
        /// Set by the logout completion, which may arrive from a later callback such as the cookie
        /// clear; UpdateState reads it.
        /// </summary>
        private bool bIsSignOutComplete = false;
        /// <summary>
        /// Once set by ExitState, it stops UpdateState from raising the login-redirect event again.
        /// </summary>
        private bool bIsStateExiting = false;

        /// <summary>
        /// Both flags are reset on entry so that values from an earlier run of this state cannot
        /// trigger an immediate redirect.
        /// </summary>
        public override void EnterState()
        {
            bIsSignOutComplete = false;
            bIsStateExiting = false;

            Debug.Log($"[VRMeetingDetermineNextRoomState][EnterState][Enter] SignOutFromSelfPersonalOffice : {VRMeetingUserLoginManager.instance.SignOutFromSelfPersonalOffice.ToString()}" +
                        $", IsRoomToRoom : {ManagerComponent<VRMeetingRoomToRoomManager>.Instance.IsRoomToRoom.ToString()}" +
                        $", IsDirectlyPersonalOffice : {VRMeetingAppFlowSupportingData.IsDirectlyPersonalOffice.ToString()}");

            if (VRMeetingUserLoginManager.instance.SignOutFromSelfPersonalOffice)
            {
                Debug.Log("[VRMeetingDetermineNextRoomState][EnterState] SignOutFromSelfPersonalOffice");

                // Consumed here so that the next entry does not repeat the logout.
                VRMeetingUserLoginManager.instance.SignOutFromSelfPersonalOffice = false;

                VRMeetingDataManager.instance.SessionData.ClearSessionData();

                // Assigned before LogoutUser so the completion has a target even if LogoutUser
                // invokes it right away.
                VRMeetingUserLoginManager.instance.ConfirmedLogoutCallback = OnLogoutUserComplete;
                VRMeetingUserLoginManager.instance.LogoutUser();

            }
            else if (ManagerComponent<VRMeetingRoomToRoomManager>.Instance.IsRoomToRoom)
            {
                if (VRMeetingAppFlowSupportingData.IsDirectlyPersonalOffice)
                {
                    Debug.Log("[VRMeetingDetermineNextRoomState][EnterState] RoomToRoom + IsDirectlyPersonalOffice = To other user's personal office");
                    // If no next room data is set, the session keeps whatever file room data it
                    // already holds before the scene reloads.
                    if (ManagerComponent<VRMeetingRoomToRoomManager>.Instance.NextFileRoomData != null)
                    {
                        Debug.Log($"[VRMeetingDetermineNextRoomState][EnterState] next room : {ManagerComponent<VRMeetingRoomToRoomManager>.Instance.NextFileRoomData.customScene}");
                        VRMeetingDataManager.instance.SessionData.SetFileRoomData(ManagerComponent<VRMeetingRoomToRoomManager>.Instance.NextFileRoomData);
                    }

                    GotoReloadLobbySceneState();
                }
                else if (ManagerComponent<VRMeetingRoomToRoomManager>.Instance.NextFileRoomData != null && ManagerComponent<VRMeetingRoomToRoomManager>.Instance.NextFileRoomData.customScene.Contains("ARPersonal"))
                {
                    Debug.Log("[VRMeetingDetermineNextRoomState][EnterState] To AR room");
                    VRMeetingMultiplayerManager.instance.EnableRoomUserRole = true;
                    GotoFromPersonalOfficeToNormalMeetingRoomState();
                    // Cleared after the transition is requested, and only on this AR branch; the
                    // normal meeting-room branch leaves NextFileRoomData as it is.
                    ManagerComponent<VRMeetingRoomToRoomManager>.Instance.NextFileRoomData = null;
                }
                else
                {
                    Debug.Log("[VRMeetingDetermineNextRoomState][EnterState] To normal meeting room");
                    VRMeetingMultiplayerManager.instance.EnableRoomUserRole = false;
                    GotoFromPersonalOfficeToNormalMeetingRoomState();
                }
            }
            else
            {
                Debug.Log("[VRMeetingDetermineNextRoomState][EnterState] Back to self personal office");

                // As above, a null value leaves the existing session room data in place.
                if (ManagerComponent<VRMeetingRoomToRoomManager>.Instance.SelfPersonalOfficeFileRoomData != null)
                {
                    VRMeetingDataManager.instance.SessionData.SetFileRoomData(ManagerComponent<VRMeetingRoomToRoomManager>.Instance.SelfPersonalOfficeFileRoomData);
                }

                GotoReloadLobbySceneState();
            }

            Debug.Log("[VRMeetingDetermineNextRoomState][EnterState][Leave]");
        }

        public override void ExitState()
        {
            bIsStateExiting = true;
        }

        /// <summary>
        /// Polls for logout completion. It raises the redirect event on each update until ExitState
        /// sets bIsStateExiting.
        /// </summary>
        public override void UpdateState()
        {
            if (bIsStateExiting)
            {
                return;
            }

            if (bIsSignOutComplete)
            {
                GotoLoadUserLoginSceneState();
            }
        }

        /// <summary>
        /// Logout completion handler. It unhooks itself from the login manager before finishing the
        /// sign-out.
        /// </summary>
        private void OnLogoutUserComplete()
        {
            Debug.Log($"[VRMeetingDetermineNextRoomState][OnLogoutUserComplete]");
            VRMeetingUserLoginManager.instance.ConfirmedLogoutCallback = null;

            // To clear MS sign-in cookie, we need to open a new browser to clear the cookie. The previous browser, which is used to get a token in the log-in flow, caches the cookie.
            // Therefore, the new browser cannot clear the cookie unless we close the previous one
            if (SocialManager.instance.GetLoggedType() == eLoginType.byLocalFile)
            {
                // For the byLocalFile login type, completion waits for the cookie clear callback
                // before setting the flag.
                VRMeetingUserLoginManager.instance.ClearMSSignInCookie(() => {
                    Debug.Log($"[VRMeetingDetermineNextRoomState][OnLogoutUserComplete] MS cookie clear complete.");
                    bIsSignOutComplete = true;
                });
            }
            else
            {
                // For other login types, sign-out counts as complete at once, and the next
                // UpdateState redirects.
                bIsSignOutComplete = true;
            }
        }

        private void GotoLoadUserLoginSceneState()
        {
            Debug.Log($"[VRMeetingDetermineNextRoomState][GotoLoadUserLoginSceneState]");
            EventBus.TriggerEvent(new StateToChangeEvent(eAppState.RedirectSceneToUserLogin));
        }

        private void GotoReloadLobbySceneState()
        {
            EventBus.TriggerEvent(new StateToChangeEvent(eAppState.ChangePlace));
        }

        private void GotoFromPersonalOfficeToNormalMeetingRoomState()
        {
            EventBus.TriggerEvent(new StateToChangeEvent(eAppState.FromPersonalOfficeToNormalMeetingRoom));
        }

        private void GotoFromPersonalOfficeToPersonalOfficeState()
        {
            EventBus.TriggerEvent(new StateToChangeEvent(eAppState.FromPersonalOfficeToPersonalOffice));
        }
    }
}
