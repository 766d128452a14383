using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonComponent;
using UnityEngine;
using UnityEngine.AddressableAssets;
using VRMeeting;
using VRMeeting.CommonPrefabs;
using VRMeeting.InitPrefabs;
using VRMeeting.InMeetingPrefabs;
using VRMeeting.LobbyPrefabs;
using Xunit;
using Object = UnityEngine.Object;

public class UiPrefabFadeTests : IDisposable
{
    private readonly List<string> log = new List<string>();
    private readonly List<string> files = new List<string>();

    public UiPrefabFadeTests() { Application.logMessageReceived += OnLog; }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        foreach (string f in files) File.Delete(f);
    }

    private void OnLog(string message, string stack, LogType type) { log.Add(message); }

    private static T Spawn<T>(string prefab) where T : Component
    {
        return Object.Instantiate(Resources.Load<GameObject>(prefab)).GetComponent<T>();
    }

    /// <summary>A UI prefab file, placed off the origin so the reset to its root shows.</summary>
    private void WritePanel(string dir, string name)
    {
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, name + ".prefab");
        File.WriteAllText(file, "{\"name\":\"" + name + "\",\"position\":[1,2,3],\"scale\":[2,2,2]}");
        files.Add(file);
    }

    [Fact]
    public void J19_UiWindowsOpenOncePerNameAndClose()
    {
        EngineHost.Reset();
        WritePanel(Path.Combine(Application.streamingAssetsPath, "uiassets"), "TestPanel");
        WritePanel(Path.Combine(AppContext.BaseDirectory, "Resources", "UI"), "TestBoard");
        Spawn<UiManager>("Managers/UiManager");
        UiManager ui = UiManager.Instance;
        ui.LoadUiAssetBundle();

        Transform panel = ui.ShowUiOnGenericLocation<Transform>("TestPanel");
        Assert.Equal("GenericUiRoot", panel.parent.name);
        Assert.True(panel.localPosition == Vector3.zero && panel.localScale == Vector3.one);
        Assert.Same(panel, ui.ShowUiOnVrKeyboardLocation<Transform>("TestPanel"));

        Transform board = ui.ShowUiOnVrKeyboardLocation<Transform>("TestBoard", false);
        Assert.Equal("VrKeyboardUiRoot", board.parent.name);
        ui.CloseUi("TestBoard");
        EngineHost.Frame();
        Assert.True(board == null);
        Transform other = new GameObject("Other").transform;
        Assert.Same(other, ui.ShowUiOnOther<Transform>(other, "TestBoard", false).parent);

        ui.CloseUi(panel.gameObject);
        EngineHost.Frame();
        Assert.True(panel == null);
        Assert.Null(ui.ShowUiOnGenericLocation<Transform>("Missing"));
        Assert.Null(ui.ShowUiOnGenericLocation<Transform>("Missing", false));
        ui.CloseUi("TestPanel");
        Assert.Equal(new[] { "Unable to find ui prefab : Missing in asset bundle", "Unable to instantiate ui prefab : Missing",
            "Unable to instantiate ui prefab : Missing", "Unable to find and close UI : TestPanel" }, log.Where(l => l.StartsWith("Unable")));
    }

    private static PrefabObjectInfo Info(PrefabSourceType type, bool addressable, string path)
    {
        return new PrefabObjectInfo
        {
            sourceType = type,
            loadingSetting = addressable ? PrefabComponentLoading.FromAddressableAssets : PrefabComponentLoading.FromResources,
            prefabComponentsResourcePath = path,
            prefabComponentAssets = new AssetReference(path),
        };
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J40_SettingsLoadedAndUnloadedPerSource(bool addressable)
    {
        EngineHost.Reset();
        var host = new GameObject("Host").AddComponent<VRMeetingPrefabManager>();
        var types = new[] { typeof(InitPrefabSettings), typeof(CommonPrefabSettings), typeof(LobbyPrefabSettings), typeof(InMeetingPrefabSettings) };
        var policy = new VRMeetingPrefabLoaderPolicy(types.Select((t, i) =>
            Info((PrefabSourceType)i, addressable, "VRMeeting/PrefabSettings/" + t.Name)).ToArray());
        for (int i = 0; i < 4; i++) host.StartCoroutine(policy.LoadPrefabSourceCoroutine((PrefabSourceType)i));
        Assert.Equal(!addressable, policy.isLoaded(PrefabSourceType.InMeetingPrefab));
        Assert.False(policy.isLoaded(PrefabSourceType.InitPrefab));
        Assert.True(EngineHost.RunUntil(() => Enumerable.Range(0, 4).All(i => policy.isLoaded((PrefabSourceType)i)), 5));
        for (int i = 0; i < 4; i++) Assert.IsType(types[i], policy.GetPrefabAssets((PrefabSourceType)i));

        object init = policy.GetPrefabAssets(PrefabSourceType.InitPrefab);
        Assert.False(policy.LoadPrefabSourceCoroutine(PrefabSourceType.InitPrefab).MoveNext());
        Assert.Same(init, policy.GetPrefabAssets(PrefabSourceType.InitPrefab));
        policy.UnloadPrefabSource(PrefabSourceType.InitPrefab);
        Assert.False(policy.isLoaded(PrefabSourceType.InitPrefab));
        Assert.Null(policy.GetPrefabAssets(PrefabSourceType.InitPrefab));
        Assert.NotSame(init, Resources.Load("VRMeeting/PrefabSettings/InitPrefabSettings"));
    }

    [Fact]
    public void J40_SceneManagerHandsOutCategories()
    {
        EngineHost.Reset();
        var manager = Spawn<VRMeetingPrefabManager>("Managers/VRMeetingPrefabManager");
        Assert.Same(manager, VRMeetingPrefabManager.instance);
        EngineHost.Frame();
        Assert.True(manager.IsLoaded(PrefabSourceType.InMeetingPrefab) && !manager.IsLoaded(PrefabSourceType.InitPrefab));
        Assert.True(EngineHost.RunUntil(() => Enumerable.Range(0, 4).All(i => manager.IsLoaded((PrefabSourceType)i)), 5));
        Assert.NotNull(manager.InitPrefab.MenuPrefabsCategory);
        Assert.NotNull(manager.InitPrefab.DynamicBoardCategory);
        Assert.NotNull(manager.NotePrefabsCategory);
        manager.UnloadPrefabSource(PrefabSourceType.InitPrefab);
        Assert.Null(manager.InitPrefab);
    }

    [Fact]
    public void J40_MissingAssetAndUnlistedSource()
    {
        EngineHost.Reset();
        var policy = new VRMeetingPrefabLoaderPolicy(new[] { Info(PrefabSourceType.InMeetingPrefab, false, "No/Such/Settings") });
        Assert.False(policy.LoadPrefabSourceCoroutine(PrefabSourceType.InMeetingPrefab).MoveNext());
        Assert.True(policy.isLoaded(PrefabSourceType.InMeetingPrefab));
        Assert.Null(policy.GetPrefabAssets(PrefabSourceType.InMeetingPrefab));
        Assert.Throws<InvalidOperationException>(() => policy.LoadPrefabSourceCoroutine(PrefabSourceType.LobbyPrefab).MoveNext());
    }
}
