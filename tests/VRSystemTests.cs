using System;
using System.Collections.Generic;
using CommonComponent;
using UnityEngine;
using Valve.VR;
using Xunit;

public class VRSystemTests
{
    static readonly SteamVR_Input_Sources L = SteamVR_Input_Sources.LeftHand, R = SteamVR_Input_Sources.RightHand;

    /// <summary>The scene's VRSystem object; rigs built while it starts are counted.</summary>
    static VRSystem StartVRSystem(List<CameraRigBuiltEvent> built = null)
    {
        Action<CameraRigBuiltEvent> onBuilt = e => built?.Add(e);
        EventBus.StartListeningEvent(onBuilt);
        try { return new GameObject("VRSystem").AddComponent<VRSystem>(); }
        finally { EventBus.StopListeningEvent(onBuilt); }
    }

    static VRSystem StartWithHeadset(string model = "VIVE_Pro MV", string tracking = "lighthouse", string rightModel = "vr_controller_vive_1_5")
    {
        OpenVRRuntime.StartHeadset(model, tracking);
        OpenVRRuntime.ConnectController(ETrackedControllerRole.LeftHand, "vr_controller_vive_1_5", 0.8f);
        OpenVRRuntime.ConnectController(ETrackedControllerRole.RightHand, rightModel, float.NaN);
        return StartVRSystem();
    }

    static T Manager<T>(VRSystem vr, string name) { return vr.transform.Find(name).GetComponent<T>(); }

    static GameObject Rig(VRSystem vr, string path) { return vr.CameraRigRoot.transform.Find("HeightAdjuster/" + path).gameObject; }

    [Fact]
    public void J27_RigBuiltWithRuntimeHeadset()
    {
        EngineHost.Reset();
        OpenVRRuntime.StartHeadset("VIVE_Pro MV", "lighthouse");
        OpenVRRuntime.ConnectController(ETrackedControllerRole.LeftHand, "vr_controller_vive_1_5", 0.8f);
        OpenVRRuntime.ConnectController(ETrackedControllerRole.RightHand, "vive_cosmos_controller", 0.5f);
        var built = new List<CameraRigBuiltEvent>();
        VRSystem vr = StartVRSystem(built);

        Assert.Same(vr, VRSystem.instance);
        Assert.Single(built);
        Assert.True(vr.HasVRDevice);
        Assert.False(vr.IsNonVRMode);
        Assert.Equal(VRPlatform.SteamVR, vr.CurrentPlatform);
        Assert.Equal(VRHeadSetDevice.VivePro, vr.CurrentHeadSetDevice);
        Assert.Equal("[CameraRig]", vr.CameraRigRoot.name);
        Assert.Same(Rig(vr, "Camera"), vr.HmdManager.CameraHeadObj);
        Assert.Equal(new[] { Rig(vr, "Camera") }, vr.HmdManager.CameraEyeObjs);
        Assert.IsType<SteamVR2InputManager>(vr.GetComponent<IInputManager>());
        Assert.NotNull(Manager<SteamVR2ControllerManager>(vr, VRSystem.LeftControllerManagerObjectName));
        Assert.NotNull(Manager<SteamVR2ControllerManager>(vr, VRSystem.RightControllerManagerObjectName));
        Assert.NotNull(Rig(vr, "Controller (left)").GetComponent<DefaultTouchInteractor>());
        Assert.NotNull(Rig(vr, "Controller (right)").GetComponent<HorusTouchInteractor>());
    }

    [Fact]
    public void J27_NonVRModeWithoutRuntime()
    {
        EngineHost.Reset();
        var built = new List<CameraRigBuiltEvent>();
        VRSystem vr = StartVRSystem(built);

        Assert.Single(built);
        Assert.True(vr.IsNonVRMode);
        Assert.Equal(VRPlatform.PC, vr.CurrentPlatform);
        Assert.Equal(VRHeadSetDevice.NotDefined, vr.CurrentHeadSetDevice);
        Assert.Same(Rig(vr, "Camera"), vr.HmdManager.CameraHeadObj);
        Assert.IsType<PCInputManager>(vr.GetComponent<IInputManager>());
        Assert.NotNull(Manager<PCControllerManager>(vr, VRSystem.RightControllerManagerObjectName));
        Assert.NotNull(Rig(vr, "Controller (right)").GetComponent<DefaultTouchInteractor>());
        EngineHost.Frames(2);
        Assert.True(Rig(vr, "Camera").GetComponent<Camera>().enabled);
    }
}
