/*
 * Covers the view through the OpenVR compositor during loading. FadeOutToCompositor loads a black
 * background and a logo texture from Resources the first time, sets them as the SteamVR skybox
 * override, shows a named overlay, fades the compositor grid in and then pauses SteamVR rendering;
 * FadeInFromCompositor reverses these steps and hides the overlay handle the fade-out stored.
 * isFading is true from the start of a fade-out until a fade-in finishes, and both coroutines
 * return at once when no VR device is present.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

namespace VRMeeting
{
    // Control the compositor,  such as FadeToBackground， FadeFromBackground, ShowOverlay and HideOverlay
    public class VRMeetingSteamVRCompositorController
    {
        /// <summary>
        /// Paths are relative to a Resources folder; each texture is loaded once and kept for later
        /// fades.
        /// </summary>
        private readonly string BackgroundResourcePath = "LoadingSkybox/LoadingSkyboxBlack";
        private readonly string LoadingScreenResourcePath = "LoadingSkybox/LoadingScreen";

        private readonly string OverlayHandleName = "loadingScreen";

        /// <summary>
        /// Single instance created on first access; it is a plain class, so its coroutines need a
        /// MonoBehaviour to run them.
        /// </summary>
        private static VRMeetingSteamVRCompositorController steamVRCompositorController = null;
        public static VRMeetingSteamVRCompositorController instance
        {
            get
            {
                if(steamVRCompositorController == null)
                {
                    steamVRCompositorController = new VRMeetingSteamVRCompositorController();
                }

                return steamVRCompositorController;
            }
        }

        private Texture background;
        private Texture loadingScreen;

        /// <summary>
        /// Zero until GetOverlayHandle finds or creates the overlay, and stays zero if that fails.
        /// </summary>
        private ulong loadingScreenOverlayHandle = 0;

        private bool isFading = false;
        public bool IsFading => isFading;

        /// <summary>
        /// FadeToBlack when call this function
        /// </summary>
        public IEnumerator FadeOutToCompositor(float fadeOutTime = 0.5f, bool showLogo = true )
        {
            if (!CommonComponent.VRSystem.instance.HasVRDevice)
            {
                yield break;
            }

            isFading = true;

            CVROverlay overlay = OpenVR.Overlay;
            CVRCompositor compositor = OpenVR.Compositor;

            if (background == null)
            {
                var resourceRequest_background = Resources.LoadAsync(BackgroundResourcePath, typeof(Texture));
                yield return resourceRequest_background;

                background = resourceRequest_background.asset as Texture;
            }

            if (loadingScreen == null)
            {
                var resourceRequest_screen = Resources.LoadAsync(LoadingScreenResourcePath, typeof(Texture));
                yield return resourceRequest_screen;

                loadingScreen = resourceRequest_screen.asset as Texture;
            }

            // The handle is kept so the fade-in can hide the same overlay.
            loadingScreenOverlayHandle = GetOverlayHandle(OverlayHandleName);

            if (showLogo)
            {   
                // With the logo, the first two skybox faces show the loading texture and the other
                // four stay black.
                SteamVR_Skybox.SetOverride(loadingScreen, loadingScreen, background, background, background, background);
            }
            else
            {
                SteamVR_Skybox.SetOverride(background, background, background, background, background, background);
            }

            // The grid fades in over fadeOutTime, and rendering is paused only after that wait, so
            // the scene stays drawn while the fade runs.
            compositor.FadeGrid(fadeOutTime, true);

            yield return new WaitForSeconds(fadeOutTime);

            SteamVR_Render.pauseRendering = true;
        }

        /// <summary>
        /// Fade back from loading screen when call this function
        /// </summary>
        public IEnumerator FadeInFromCompositor(float fadeInTime = 3f)
        {
            if (!CommonComponent.VRSystem.instance.HasVRDevice )
            {
                yield break;
            }

            // Rendering resumes first so the scene is drawn again while the grid fades out.
            SteamVR_Render.pauseRendering = false;

            // Tells SteamVR listeners that a loading fade-in has started and how long it lasts.
            SteamVR_Events.LoadingFadeIn.Send(fadeInTime);
            OpenVR.Compositor.FadeGrid(fadeInTime, false);

            yield return new WaitForSeconds(fadeInTime);

            // The override is cleared only after the fade, so the loading skybox stays until the
            // grid is gone.
            SteamVR_Skybox.ClearOverride();

            OpenVR.Overlay.HideOverlay(loadingScreenOverlayHandle);

            isFading = false;
        }

        /// <summary>
        /// Reuses the overlay whose key is SteamVR_Overlay.key plus "." plus the name, or creates
        /// one; returns 0 when the overlay interface is unavailable, and shows the overlay when
        /// lookup or creation succeeded.
        /// </summary>
        private ulong GetOverlayHandle(string overlayName)
        {
            ulong handle = 0;

            CVROverlay overlay = OpenVR.Overlay;
            if (overlay == null)
            {
                return handle;
            }

            var key = SteamVR_Overlay.key + "." + overlayName;
            var error = overlay.FindOverlay(key, ref handle);
            if (error != EVROverlayError.None)
            {
                error = overlay.CreateOverlay(key, overlayName, ref handle);
            }

            if (error == EVROverlayError.None)
            {
                overlay.ShowOverlay(handle);
            }

            return handle;
        }

    }
}
