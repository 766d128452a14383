/*
 * Tests UiManager and the screen fading. UI prefabs are shown once per name under a root and then
 * closed, and the prefab loader policy loads and unloads each source's settings from Resources or
 * addressables. The screen-fader manager counts nested fade requests, shows a logo cube, follows a
 * camera-rig rebuild and fades to and from the SteamVR compositor. The UI tests delete the prefab
 * files they wrote when disposed, and each fade test starts from a reset engine with or without a
 * headset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using CommonComponent;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using Valve.VR;
using VRMeeting;
using VRMeeting.CommonPrefabs;
using VRMeeting.InitPrefabs;
using VRMeeting.InMeetingPrefabs;
using VRMeeting.LobbyPrefabs;
using VRMeeting.ScreenFader3D;
using Xunit;

public class UiPrefabFadeTests : LogCapture
{
    /// <summary>
    /// Prefab files this test wrote, deleted on Dispose.
    /// </summary>
    private readonly List<string> files = new List<string>();

    public override void Dispose()
    {
        base.Dispose();
        // The log hook is removed first, and then each written file is deleted.
        foreach (string f in files) File.Delete(f);
    }

    /// <summary>A UI prefab file, placed off the origin so the reset to its root shows.</summary>
    private void WritePanel(string dir, string name)
    {
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, name + ".prefab");
        // Position (1,2,3) and scale 2 show whether the shown UI is reset to position 0 and scale
        // 1 under its root.
        File.WriteAllText(file, "{\"name\":\"" + name + "\",\"position\":[1,2,3],\"scale\":[2,2,2]}");
        files.Add(file);
    }

    [Fact]
    public void UiWindowsOpenOncePerNameAndClose()
    {
        EngineHost.Reset();
        WritePanel(Path.Combine(Application.streamingAssetsPath, "uiassets"), "TestPanel");
        // The two panels are written to different folders: the streaming-assets uiassets folder
        // and Resources/UI next to the test binaries.
        WritePanel(Path.Combine(AppContext.BaseDirectory, "Resources", "UI"), "TestBoard");
        Kit.Spawn("Managers/UiManager");
        UiManager ui = UiManager.Instance;
        ui.LoadUiAssetBundle();

        Transform panel = ui.ShowUiOnGenericLocation<Transform>("TestPanel");
        Assert.Equal("GenericUiRoot", panel.parent.name);
        Assert.Equal((0f, 0f, 0f), (panel.localPosition.x, panel.localPosition.y, panel.localPosition.z));
        Assert.Equal((1f, 1f, 1f), (panel.localScale.x, panel.localScale.y, panel.localScale.z));
        // Asking for a name that is already open returns the same instance, even for another
        // location.
        Assert.Same(panel, ui.ShowUiOnVrKeyboardLocation<Transform>("TestPanel"));

        Transform board = ui.ShowUiOnVrKeyboardLocation<Transform>("TestBoard", false);
        Assert.Equal("VrKeyboardUiRoot", board.parent.name);
        ui.CloseUi("TestBoard");
        EngineHost.Frame();
        // The closed board compares equal to null once the frame has destroyed it.
        Assert.True(board == null);
        Transform other = new GameObject("Other").transform;
        board = ui.ShowUiOnOther<Transform>(other, "TestBoard", false);
        Assert.Same(other, board.parent);
        // Destroying the board directly, not through CloseUi, still lets its name be shown again.
        UnityEngine.Object.Destroy(board.gameObject);
        EngineHost.Frame();
        Assert.NotNull(ui.ShowUiOnOther<Transform>(other, "TestBoard", false));

        ui.CloseUi(panel.gameObject);
        EngineHost.Frame();
        Assert.True(panel == null);
        // A missing name gives null; the default call logs both the find and the instantiate
        // failure, while the call with false logs only the second.
        Assert.Null(ui.ShowUiOnGenericLocation<Transform>("Missing"));
        Assert.Null(ui.ShowUiOnGenericLocation<Transform>("Missing", false));
        ui.CloseUi("TestPanel");
        // The last expected line comes from closing TestPanel a second time.
        Assert.Equal(new[] { "Unable to find ui prefab : Missing in asset bundle", "Unable to instantiate ui prefab : Missing",
            "Unable to instantiate ui prefab : Missing", "Unable to find and close UI : TestPanel" }, Log.Where(l => l.StartsWith("Unable")));
    }

    private static PrefabObjectInfo Info(PrefabSourceType type, bool addressable, string path)
    {
        // One source's settings entry: the same path serves as the Resources path and as the
        // addressable address, and the flag chooses which of them is used.
        return new PrefabObjectInfo
        {
            sourceType = type,
            loadingSetting = addressable ? PrefabComponentLoading.FromAddressableAssets : PrefabComponentLoading.FromResources,
            prefabComponentsResourcePath = path,
            prefabComponentAssets = (AssetReference)AssetFiles.Convert(JsonDocument.Parse("{\"address\": \"" + path + "\"}").RootElement, typeof(AssetReference), null),
        };
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SettingsLoadedAndUnloadedPerSource(bool addressable)
    {
        EngineHost.Reset();
        var host = new GameObject("Host").AddComponent<VRMeetingPrefabManager>();
        var types = new[] { typeof(InitPrefabSettings), typeof(CommonPrefabSettings), typeof(LobbyPrefabSettings), typeof(InMeetingPrefabSettings) };
        // Source type i gets settings type i, so the type list must follow the enum order.
        var policy = new VRMeetingPrefabLoaderPolicy(types.Select((t, i) =>
            Info((PrefabSourceType)i, addressable, "VRMeeting/PrefabSettings/" + t.Name)).ToArray());
        for (int i = 0; i < 4; i++) host.StartCoroutine(policy.LoadPrefabSourceCoroutine((PrefabSourceType)i));
        // Right after starting, Resources loading already has InMeeting but not Init, while
        // addressable loading has neither.
        Assert.Equal(!addressable, policy.isLoaded(PrefabSourceType.InMeetingPrefab));
        Assert.False(policy.isLoaded(PrefabSourceType.InitPrefab));
        Assert.True(EngineHost.RunUntil(() => Enumerable.Range(0, 4).All(i => policy.isLoaded((PrefabSourceType)i)), 5));
        for (int i = 0; i < 4; i++) Assert.IsType(types[i], policy.GetPrefabAssets((PrefabSourceType)i));

        object init = policy.GetPrefabAssets(PrefabSourceType.InitPrefab);
        // Loading a source that is already loaded ends at its first step and keeps the same asset.
        Assert.False(policy.LoadPrefabSourceCoroutine(PrefabSourceType.InitPrefab).MoveNext());
        Assert.Same(init, policy.GetPrefabAssets(PrefabSourceType.InitPrefab));
        policy.UnloadPrefabSource(PrefabSourceType.InitPrefab);
        Assert.False(policy.isLoaded(PrefabSourceType.InitPrefab));
        Assert.Null(policy.GetPrefabAssets(PrefabSourceType.InitPrefab));
        // Resources.Load now gives an object other than the unloaded one, and the reload below
        // likewise yields a new asset.
        Assert.NotSame(init, Resources.Load("VRMeeting/PrefabSettings/InitPrefabSettings"));
        host.StartCoroutine(policy.LoadPrefabSourceCoroutine(PrefabSourceType.InitPrefab));
        Assert.True(EngineHost.RunUntil(() => policy.isLoaded(PrefabSourceType.InitPrefab), 5));
        Assert.NotSame(init, policy.GetPrefabAssets(PrefabSourceType.InitPrefab));
    }

    [Fact]
    public void SceneManagerHandsOutCategories()
    {
        EngineHost.Reset();
        var manager = Kit.Spawn("Managers/VRMeetingPrefabManager").GetComponent<VRMeetingPrefabManager>();
        // The spawned manager loads all four sources by itself.
        Assert.True(EngineHost.RunUntil(() => Enumerable.Range(0, 4).All(i => manager.IsLoaded((PrefabSourceType)i)), 5));
        Assert.NotNull(manager.InitPrefab.MenuPrefabsCategory);
        Assert.NotNull(manager.InitPrefab.DynamicBoardCategory);
        Assert.NotNull(manager.NotePrefabsCategory);
    }

    [Fact]
    public void MissingAssetAndUnlistedSource()
    {
        EngineHost.Reset();
        var policy = new VRMeetingPrefabLoaderPolicy(new[] { Info(PrefabSourceType.InMeetingPrefab, false, "No/Such/Settings") });
        // A path with no asset finishes at once yet counts as loaded, with null settings.
        Assert.False(policy.LoadPrefabSourceCoroutine(PrefabSourceType.InMeetingPrefab).MoveNext());
        Assert.True(policy.isLoaded(PrefabSourceType.InMeetingPrefab));
        Assert.Null(policy.GetPrefabAssets(PrefabSourceType.InMeetingPrefab));
        // A source not listed in the policy throws InvalidOperationException when its load starts.
        Assert.Throws<InvalidOperationException>(() => policy.LoadPrefabSourceCoroutine(PrefabSourceType.LobbyPrefab).MoveNext());
    }
}

public class ScreenFadeTests
{
    private VRMeetingScreenFaderManager StartScene(bool headset)
    {
        EngineHost.Reset();
        if (headset) OpenVRRuntime.StartHeadset("VIVE_Pro MV", "lighthouse");
        new GameObject("VRSystem").AddComponent<VRSystem>();
        return Kit.Spawn("Managers/VRMeetingScreenFaderManager").GetComponent<VRMeetingScreenFaderManager>();
    }

    /// <summary>
    /// Read on each access, so after a rig rebuild these are the new eye cameras.
    /// </summary>
    private static GameObject[] Eyes { get { return VRSystem.instance.HmdManager.CameraEyeObjs; } }

    /// <summary>The fade ratio each eye camera showed in the last frame (1 = dark).</summary>
    private static float[] Shown()
    {
        // An eye that did not draw through a blit material counts as 0, not faded.
        return Eyes.Select(e => e.GetComponent<Camera>().renderedFrame.blitMaterial?.GetFloat("_FadeRatio") ?? 0f).ToArray();
    }

    private static bool LogoShown(VRMeetingScreenFaderManager fm)
    {
        return fm.transform.Find("LogoCubeBox(Clone)/CubeBox").gameObject.activeInHierarchy;
    }

    [Fact]
    public void NestedFadesStayDarkUntilTheLastRelease()
    {
        var fm = StartScene(false);
        int added = 0;
        // Both requests run their callback at once, so added is 2, and the screen is kept from
        // sleeping.
        fm.AddScreenFader(fm, 0.1f, 0.1f, false, () => added++);
        fm.AddScreenFader(fm, 0.1f, 0.1f, false, () => added++);
        Assert.Equal((2, SleepTimeout.NeverSleep), (added, Screen.sleepTimeout));
        EngineHost.Frames(10);
        Assert.All(Shown(), r => Assert.Equal(1f, r));

        // The first release leaves one request, so both eyes stay dark; the second fades back to 0
        // and restores the system sleep setting.
        fm.FadeFromTextureToScreen(fm);
        EngineHost.Frames(20);
        Assert.All(Shown(), r => Assert.Equal(1f, r));
        fm.FadeFromTextureToScreen(fm);
        Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
        EngineHost.Frames(10);
        Assert.All(Shown(), r => Assert.Equal(0f, r));
        EngineHost.Frames(70);
        // After the fade back, the ScreenFader components are removed from the eye cameras.
        Assert.All(Eyes, e => Assert.Null(e.GetComponent<ScreenFader>()));
    }

    [Fact]
    public void LogoRequestsShowAndHideTheCube()
    {
        var fm = StartScene(false);
        // The logo cube shows as soon as the coroutine runs its first step.
        fm.StartCoroutine(fm.AddScreenFaderCoroutine(fm, 0.1f, 0.1f, true));
        Assert.True(LogoShown(fm));
        fm.AddScreenFader(fm, 0.1f, 0.1f);
        EngineHost.Frames(10);
        Assert.All(Shown(), r => Assert.Equal(1f, r));
        // The logo cube is placed at the head camera.
        Assert.Equal(VRSystem.instance.HmdManager.CameraHeadObj.transform.position, fm.GetComponentInChildren<ScreenFaderCubeBox>().transform.position);

        fm.FadeFromTextureToScreen(fm);
        EngineHost.Frames(10);
        Assert.All(Shown(), r => Assert.Equal(0f, r));
        // The screen has faded back, but the logo stays until the last request is released, which
        // brings the count to 0.
        Assert.True(LogoShown(fm));
        fm.FadeFromTextureToScreen(fm);
        Assert.False(LogoShown(fm));
        Assert.Equal(0, fm.ScreenFaderCount);

        fm.AddScreenFader(fm, 0.1f, 0.1f);
        // A logo request made after a plain one still shows the cube.
        fm.AddScreenFader(fm, 0.1f, 0.1f, true);
        Assert.True(LogoShown(fm));
    }

    [Fact]
    public void ExtraReleaseResetsTheCounts()
    {
        var fm = StartScene(false);
        using (var log = new LogCapture())
        {
            fm.FadeFromTextureToScreen(fm);
            // A release with no request logs the count -1 and resets it to 0, so a later request
            // counts from 1.
            Assert.True(log.Logged("screenFaderCount number is incorrect: -1"));
        }
        Assert.Equal(0, fm.ScreenFaderCount);
        // With a fade-out time of 0, the eyes are dark after one frame.
        fm.AddScreenFader(fm, 0f, 0.1f);
        EngineHost.Frame();
        Assert.Equal(1, fm.ScreenFaderCount);
        Assert.All(Shown(), r => Assert.Equal(1f, r));
    }

    [Fact]
    public void RigRebuiltWhileDarkGetsNewFaders()
    {
        var fm = StartScene(true);
        fm.AddScreenFader(fm, 0.1f, 0.1f);
        EngineHost.Frames(10);
        GameObject[] before = Eyes;
        // Rebuilding the rig while dark destroys the old eye cameras, and the new ones are dark
        // from the next frame.
        VRSystem.instance.BuildCameraRig();
        EngineHost.Frame();
        Assert.True(before.All(e => e == null) && Eyes.All(e => e != null));
        Assert.All(Shown(), r => Assert.Equal(1f, r));

        // A request still waiting for its eye cameras is answered on the rebuilt rig.
        fm = StartScene(true);
        // With one eye camera gone, a new request waits, and its callback runs only once the
        // rebuilt rig has eye cameras.
        UnityEngine.Object.Destroy(Eyes[0]);
        EngineHost.Frame();
        bool added = false;
        fm.AddScreenFader(fm, 0.1f, 0.1f, false, () => added = true);
        EngineHost.Frame();
        Assert.False(added);
        VRSystem.instance.BuildCameraRig();
        EngineHost.Frame();
        Assert.True(added);
    }

    [Fact]
    public void CompositorFadeOutAndIn()
    {
        var vr = StartScene(true);
        var ctl = VRMeetingSteamVRCompositorController.instance;
        float fadeIn = -1f;
        UnityAction<float> onFadeIn = s => fadeIn = s;
        // Records the duration LoadingFadeIn is raised with; it is removed in finally so it does
        // not outlive the test.
        SteamVR_Events.LoadingFadeIn.Listen(onFadeIn);
        try
        {
            vr.StartCoroutine(ctl.FadeOutToCompositor(0.5f, true));
            Assert.True(EngineHost.RunUntil(() => SteamVR_Skybox.Override != null, 10));
            // With the loading screen, two skybox faces show it and four are black.
            Assert.Equal("LoadingScreen LoadingScreen LoadingSkyboxBlack LoadingSkyboxBlack LoadingSkyboxBlack LoadingSkyboxBlack",
                string.Join(" ", SteamVR_Skybox.Override.Select(t => t.name)));
            ulong handle = 0;
            Assert.Equal(EVROverlayError.None, OpenVR.Overlay.FindOverlay(SteamVR_Overlay.key + ".loadingScreen", ref handle));
            // During the fade, the loading overlay is visible and the compositor grid is faded in.
            Assert.True(OpenVR.Overlay.IsOverlayVisible(handle) && OpenVR.Compositor.GridFadedIn && ctl.IsFading);
            Assert.False(SteamVR_Render.pauseRendering);
            // Rendering is paused only after 31 frames of the 0.5 s fade-out, not at its start.
            EngineHost.Frames(31);
            Assert.True(SteamVR_Render.pauseRendering);

            vr.StartCoroutine(ctl.FadeInFromCompositor(1f));
            // Fade-in resumes rendering and clears the grid at once, raising LoadingFadeIn with
            // its duration of 1.
            Assert.False(SteamVR_Render.pauseRendering || OpenVR.Compositor.GridFadedIn);
            Assert.Equal(1f, fadeIn);
            EngineHost.Frames(61);
            Assert.Null(SteamVR_Skybox.Override);
            Assert.False(OpenVR.Overlay.IsOverlayVisible(handle) || ctl.IsFading);

            // Without the loading screen all six faces are black, and the loading overlay shows
            // again once rendering pauses.
            vr.StartCoroutine(ctl.FadeOutToCompositor(0.1f, false));
            Assert.All(SteamVR_Skybox.Override, t => Assert.Equal("LoadingSkyboxBlack", t.name));
            EngineHost.Frames(7);
            Assert.True(SteamVR_Render.pauseRendering && OpenVR.Overlay.IsOverlayVisible(handle));
        }
        finally { SteamVR_Events.LoadingFadeIn.Remove(onFadeIn); }
    }

    [Fact]
    public void NoVRDeviceReturnsAtOnce()
    {
        StartScene(false);
        var ctl = VRMeetingSteamVRCompositorController.instance;
        bool fading = ctl.IsFading;
        // Without a headset both coroutines end on the first MoveNext, leaving the fading flag and
        // the skybox as they were.
        Assert.False(ctl.FadeOutToCompositor().MoveNext());
        Assert.False(ctl.FadeInFromCompositor().MoveNext());
        Assert.Equal(fading, ctl.IsFading);
        Assert.Null(SteamVR_Skybox.Override);
    }
}
