// Stand-in for SteamVR's compositor side (openvr_api's CVRCompositor and CVROverlay, and the
// SteamVR plugin's SteamVR_Skybox, SteamVR_Render, SteamVR_Overlay and the LoadingFadeIn event):
// the grid fade, the skybox override, paused rendering and the overlays are state the host reads.
// Like OpenVR.System, the compositor and overlay interfaces are null while no runtime runs.
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR
{
    public enum EVROverlayError { None, UnknownOverlay, InvalidHandle, KeyInUse }

    public partial class OpenVR
    {
        public static CVRCompositor Compositor { get { return OpenVRRuntime.IsRunning ? CVRCompositor.Runtime : null; } }
        public static CVROverlay Overlay { get { return OpenVRRuntime.IsRunning ? CVROverlay.Runtime : null; } }
    }

    public class CVRCompositor
    {
        internal static readonly CVRCompositor Runtime = new CVRCompositor();

        static CVRCompositor()
        {
            EngineHost.OnReset += () =>
            {
                Runtime.GridFadedIn = false;
                CVROverlay.Runtime.overlays.Clear();
                SteamVR_Skybox.ClearOverride();
                SteamVR_Render.pauseRendering = false;
            };
        }

        /// <summary>True while the compositor shows its grid instead of the application.</summary>
        public bool GridFadedIn { get; private set; }

        public void FadeGrid(float fSeconds, bool bFadeIn)
        {
            // fSeconds is ignored and GridFadedIn changes at once, whereas the real compositor
            // fades the grid in or out over that many seconds.
            GridFadedIn = bFadeIn;
        }
    }

    public class CVROverlay
    {
        internal static readonly CVROverlay Runtime = new CVROverlay();

        internal class Entry { public string key; public bool visible; }

        internal readonly List<Entry> overlays = new List<Entry>();

        /// <summary>
        /// Handles here are list positions plus one, so 0 never names an overlay; the real
        /// runtime's overlay handles are opaque values.
        /// </summary>
        private Entry At(ulong handle) { return handle > 0 && handle <= (ulong)overlays.Count ? overlays[(int)handle - 1] : null; }

        public EVROverlayError FindOverlay(string pchOverlayKey, ref ulong pOverlayHandle)
        {
            int i = overlays.FindIndex(o => o.key == pchOverlayKey);
            if (i < 0) return EVROverlayError.UnknownOverlay;
            pOverlayHandle = (ulong)i + 1;
            return EVROverlayError.None;
        }

        public EVROverlayError CreateOverlay(string pchOverlayKey, string pchOverlayName, ref ulong pOverlayHandle)
        {
            if (overlays.Exists(o => o.key == pchOverlayKey)) return EVROverlayError.KeyInUse;
            // pchOverlayName is not stored, unlike the real overlay interface, which keeps it as
            // the overlay's user-visible name.
            overlays.Add(new Entry { key = pchOverlayKey });
            pOverlayHandle = (ulong)overlays.Count;
            return EVROverlayError.None;
        }

        public EVROverlayError ShowOverlay(ulong ulOverlayHandle) { return SetVisible(ulOverlayHandle, true); }

        public EVROverlayError HideOverlay(ulong ulOverlayHandle) { return SetVisible(ulOverlayHandle, false); }

        public bool IsOverlayVisible(ulong ulOverlayHandle) { return At(ulOverlayHandle)?.visible == true; }

        private EVROverlayError SetVisible(ulong handle, bool visible)
        {
            Entry e = At(handle);
            if (e == null) return EVROverlayError.InvalidHandle;
            e.visible = visible;
            return EVROverlayError.None;
        }
    }

    public static class SteamVR_Skybox
    {
        /// <summary>The six faces shown while the application does not render; null when cleared.</summary>
        public static Texture[] Override { get; private set; }

        public static void SetOverride(Texture front, Texture back, Texture left, Texture right, Texture top, Texture bottom)
        {
            Override = new[] { front, back, left, right, top, bottom };
        }

        public static void ClearOverride() { Override = null; }
    }

    public static class SteamVR_Render
    {
        public static bool pauseRendering;
    }

    public static class SteamVR_Overlay
    {
        public static string key { get { return Application.productName; } }
    }

    public static partial class SteamVR_Events
    {
        public static Event<float> LoadingFadeIn = new Event<float>();
    }
}
