/*
 * Builds the objects a NoteDevice works with in the meeting scene, wired to an in-process server,
 * and offers helpers that raise a capture event from raw pixels and decode uploaded PNG bytes.
 */
using CommonComponent;
using UnityEngine;
using VRMeeting;
using VRMeeting.Dialog;
using VRMeeting.Events.ScreenCapture;
using VRMeeting.Note;
using VRMeeting.ScreenCapture;
using Xunit;

/// <summary>The meeting scene's objects around NoteDevice, against an in-process stand-in server.</summary>
internal sealed class NoteScene : ServerScene
{
    public readonly NoteDevice Device;
    public readonly VRSystem VR;

    public NoteScene()
    {
        NetworkTests.Client();
        VR = new GameObject("VRSystem").AddComponent<VRSystem>();
        var device = new GameObject("NoteDevice");
        // Kept inactive while the managers are added, so the device's components do not wake until
        // it is reactivated below.
        device.SetActive(false);
        device.transform.position = new Vector3(1f, 1.5f, 2f);
        Device = device.AddComponent<NoteDevice>();
        device.AddComponent<NoteDeviceControllerModelHelper>();
        Kit.Spawn("Managers/UiManager").GetComponent<UiManager>().LoadUiAssetBundle();
        Kit.Spawn("Managers/VRMeetingPrefabManager");
        Managers(typeof(VRMeetingAppLifeCycleManager), typeof(VRMeetingDialogManager), typeof(VRMeetingControllerModelManager));
        device.SetActive(true);
        EngineHost.Frame();
    }

    /// <summary>A capture of the given pixels (row 0 at the bottom), as the capture camera raises it.</summary>
    public static void Capture(Color32[] pixels, int width, ScreenCaptureMode mode)
    {
        // Height is pixels.Length / width: the six test pixels give 3×2 at width 3 and 2×3 at
        // width 2.
        var rt = new RenderTexture(width, pixels.Length / width, 24);
        rt.SetPixels32(pixels);
        EventBus.TriggerEvent(new ScreenCaptureEvent(rt, mode));
    }

    public static Color32[] Decode(byte[] png)
    {
        // LoadImage resizes the 2×2 texture to the PNG's size, and a false result fails the test.
        var tex = new Texture2D(2, 2);
        Assert.True(tex.LoadImage(png));
        return tex.GetPixels32();
    }
}
