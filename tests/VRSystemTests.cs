/*
 * Runs VRSystem end to end against a scripted OpenVR runtime and engine host. Every test first
 * resets the host, may start a headset with two controllers, and creates the VRSystem component.
 * It then checks the camera rig that VRSystem builds, the per-hand controller and input managers,
 * the touch interactors, the front camera and the screen fader. Helpers find rig objects under the
 * rig's HeightAdjuster child and find controller managers by their child object names. Static
 * state changed here (IInputManager.IsDisableInput, ScreenFader.TextureOffset, the shader table)
 * is put back in finally blocks or at the end of the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommonComponent;
using UnityEngine;
using Valve.VR;
using Xunit;

public class VRSystemTests
{
    /// <summary>
    /// Short names for the left and right hand sources used to set and read SteamVR action states.
    /// </summary>
    const SteamVR_Input_Sources L = SteamVR_Input_Sources.LeftHand, R = SteamVR_Input_Sources.RightHand;
    /// <summary>
    /// Counts CameraRigBuiltEvent raised while StartVRSystem runs. It is an instance field, and
    /// xUnit creates a new class instance per test, so each test starts at zero.
    /// </summary>
    int rigsBuilt;

    VRSystem StartVRSystem()
    {
        // The listener is attached only around AddComponent, so it counts just the rig built while
        // the component is created.
        Action<CameraRigBuiltEvent> onBuilt = e => rigsBuilt++;
        EventBus.StartListeningEvent(onBuilt);
        // The finally removes the listener even if creation throws. Later rebuilds, such as
        // BuildCameraRig in the F4 test, are then not counted, and the lambda does not outlive
        // this call.
        try { return new GameObject("VRSystem").AddComponent<VRSystem>(); }
        finally { EventBus.StopListeningEvent(onBuilt); }
    }

    /// <summary>
    /// The runtime must be started before StartVRSystem because the platform is chosen when the
    /// component is created. The defaults give VivePro. The left controller reports battery 0.8 and
    /// the right reports NaN, which SteamVRControllers expects to read back as -1.
    /// </summary>
    VRSystem StartWithHeadset(string model = "VIVE_Pro MV", string tracking = "lighthouse", string rightModel = "vive_cosmos_controller")
    {
        OpenVRRuntime.StartHeadset(model, tracking);
        OpenVRRuntime.ConnectController(ETrackedControllerRole.LeftHand, "vr_controller_vive_1_5", 0.8f);
        OpenVRRuntime.ConnectController(ETrackedControllerRole.RightHand, rightModel, float.NaN);
        return StartVRSystem();
    }

    static T Manager<T>(VRSystem vr, Hand hand)
    {
        // The hand picks which named VRSystem child to search. T may be a concrete manager type or
        // IControllerManager.
        return vr.transform.Find(hand == Hand.LEFT ? VRSystem.LeftControllerManagerObjectName : VRSystem.RightControllerManagerObjectName).GetComponent<T>();
    }

    /// <summary>
    /// Paths are relative to HeightAdjuster under the rig root. A missing path makes Find return
    /// null, so reading .gameObject throws and fails the test.
    /// </summary>
    static GameObject Rig(VRSystem vr, string path) { return vr.CameraRigRoot.transform.Find("HeightAdjuster/" + path).gameObject; }

    static SteamVR2ExtCamController ExtCam(VRSystem vr) { return Rig(vr, "ExternalCamera").GetComponent<SteamVR2ExtCamController>(); }

    [Fact]
    public void RigBuiltWithRuntimeHeadset()
    {
        EngineHost.Reset();
        VRSystem vr = StartWithHeadset();
        Assert.Same(vr, VRSystem.instance);
        // Exactly one rig is built during startup.
        Assert.Equal(1, rigsBuilt);
        Assert.True(vr.HasVRDevice && vr.CurrentPlatform == VRPlatform.SteamVR);
        Assert.Equal(VRHeadSetDevice.VivePro, vr.CurrentHeadSetDevice);
        Assert.Equal("[CameraRig]", vr.CameraRigRoot.name);
        Assert.Same(Rig(vr, "Camera"), vr.HmdManager.CameraHeadObj);
        // With this headset the eye list holds just the head camera object.
        Assert.Equal(new[] { Rig(vr, "Camera") }, vr.HmdManager.CameraEyeObjs);
        Assert.IsType<SteamVR2InputManager>(vr.GetComponent<IInputManager>());
        Assert.NotNull(Manager<SteamVR2ControllerManager>(vr, Hand.LEFT));
        Assert.NotNull(Rig(vr, "Controller (left)").GetComponent<DefaultTouchInteractor>());
        // The left controller gets the default interactor, while the right one, reported as
        // vive_cosmos_controller, gets the Horus interactor.
        Assert.NotNull(Rig(vr, "Controller (right)").GetComponent<HorusTouchInteractor>());
    }

    [Fact]
    public void NonVRModeWithoutRuntime()
    {
        EngineHost.Reset();
        // No headset was started, so VRSystem falls back to PC mode with PC input and controller
        // managers.
        VRSystem vr = StartVRSystem();
        Assert.Equal(1, rigsBuilt);
        Assert.True(vr.IsNonVRMode && vr.CurrentPlatform == VRPlatform.PC);
        Assert.Equal(VRHeadSetDevice.NotDefined, vr.CurrentHeadSetDevice);
        Assert.Same(Rig(vr, "Camera"), vr.HmdManager.CameraHeadObj);
        Assert.IsType<PCInputManager>(vr.GetComponent<IInputManager>());
        Assert.NotNull(Manager<PCControllerManager>(vr, Hand.RIGHT));
        Assert.NotNull(Rig(vr, "Controller (right)").GetComponent<DefaultTouchInteractor>());
        // The head camera is checked only after two frames have run.
        EngineHost.Frames(2);
        Assert.True(Rig(vr, "Camera").GetComponent<Camera>().enabled);
    }

    [Fact]
    public void HeadsetTypesFromModelAndTracking()
    {
        // Each row is model string, tracking system and expected headset type. The last row is a
        // model not matched by name, which under lighthouse still reads as Vive.
        foreach (var (model, tracking, expected) in new[] {
            ("Vive Pro 2", "lighthouse", VRHeadSetDevice.VivePro2), ("VIVE MV", "lighthouse", VRHeadSetDevice.Vive),
            ("Oculus Rift S", "oculus", VRHeadSetDevice.Oculus), ("Vive_Cosmos", "vive_eyes", VRHeadSetDevice.Horus),
            ("Index", "lighthouse", VRHeadSetDevice.Index), ("VIVE VBStreaming", "vbs", VRHeadSetDevice.Sunrise),
            ("Pimax 5K", "lighthouse", VRHeadSetDevice.Vive) })
        {
            EngineHost.Reset();
            Assert.Equal(expected, StartWithHeadset(model, tracking).CurrentHeadSetDevice);
        }

        // An empty model stays undetected and is read again; a detected one is kept.
        EngineHost.Reset();
        VRSystem vr = StartWithHeadset("", "lighthouse");
        Assert.Equal(VRHeadSetDevice.NotDefined, vr.CurrentHeadSetDevice);
        // Because the type is still NotDefined, the new model number is read on the next access.
        OpenVRRuntime.Devices[0].ModelNumber = "Vive_Pro";
        Assert.Equal(VRHeadSetDevice.VivePro, vr.CurrentHeadSetDevice);
        // Index maps to its own type in the table above, yet the VivePro already detected stays.
        OpenVRRuntime.Devices[0].ModelNumber = "Index";
        Assert.Equal(VRHeadSetDevice.VivePro, vr.CurrentHeadSetDevice);
    }

    [Fact]
    public void StandbyWornAndFrontCamera()
    {
        EngineHost.Reset();
        VRSystem vr = StartWithHeadset();
        IHMDManager hmd = vr.HmdManager;
        Camera head = hmd.CameraHeadObj.GetComponent<Camera>();
        // One frame runs before the standby events are sent.
        EngineHost.Frame();
        // Standby from device index 1 leaves the head camera on. Only the HMD index switches it
        // off at 108.
        OpenVRRuntime.SendEvent(EVREventType.VREvent_EnterStandbyMode, 1);
        Assert.True(head.enabled);
        OpenVRRuntime.SendEvent(EVREventType.VREvent_EnterStandbyMode, OpenVR.k_unTrackedDeviceIndex_Hmd);
        Assert.False(head.enabled);
        OpenVRRuntime.SendEvent(EVREventType.VREvent_LeaveStandbyMode, OpenVR.k_unTrackedDeviceIndex_Hmd);
        Assert.True(head.enabled);
        Assert.True(hmd.IsWearingHeadset());
        // IsWearingHeadset follows the HMD activity level at the moment of the call, with no frame
        // in between.
        OpenVRRuntime.Devices[0].ActivityLevel = EDeviceActivityLevel.k_EDeviceActivityLevel_Standby;
        Assert.False(hmd.IsWearingHeadset());

        var frame = new Texture2D(4, 2);
        // The runtime's tracked camera now serves this 4x2 texture as its frame.
        OpenVRRuntime.Camera = new TrackedCameraState { Frame = frame };
        GameObject extCam = Rig(vr, "ExternalCamera");
        hmd.EnableFrontCamera();
        EngineHost.Frame();
        Assert.True(extCam.activeInHierarchy);
        Assert.Same(frame, hmd.GetFrontCamRenderTexture());
        Transform fadeQuad = extCam.transform.Find("FadeOutQuad");
        Material fadeMaterial = fadeQuad.GetComponent<MeshRenderer>().material;
        int called = 0;
        // Starting the fade hides the live Quad and hands the current frame to the FadeOutQuad
        // material.
        hmd.FadeoutFrontCameraRenderer(() => called++);
        Assert.False(extCam.transform.Find("Quad").gameObject.activeInHierarchy);
        Assert.Same(frame, fadeMaterial.mainTexture);
        // After 20 frames the callback has not run. After 12 more (32 in all) it has run exactly
        // once, leaving the fade quad at scale 5 with tint alpha 0.5.
        EngineHost.Frames(20);
        Assert.Equal(0, called);
        EngineHost.Frames(12);
        Assert.Equal(1, called);
        Assert.Equal((new Vector3(5, 5, 5), new Color(1, 1, 1, 0.5f)), (fadeQuad.localScale, fadeMaterial.GetColor("_TintColor")));
        // Once the fade has finished, no front camera texture is returned.
        Assert.Null(hmd.GetFrontCamRenderTexture());
        hmd.DisableFrontCamera();
        Assert.False(extCam.activeInHierarchy);
        // Enabled again, the live quad shows and the fade quad is hidden at its own size.
        hmd.EnableFrontCamera();
        Assert.True(extCam.transform.Find("Quad").gameObject.activeInHierarchy && !fadeQuad.gameObject.activeInHierarchy);
        // The fade quad's scale goes back from 5 to one.
        Assert.Equal(Vector3.one, fadeQuad.localScale);
    }

    [Fact]
    public void SteamVRControllers()
    {
        EngineHost.Reset();
        VRSystem vr = StartWithHeadset();
        var left = Manager<SteamVR2ControllerManager>(vr, Hand.LEFT);
        var right = Manager<SteamVR2ControllerManager>(vr, Hand.RIGHT);
        // One frame runs before readiness is checked.
        EngineHost.Frame();
        Assert.True(left.IsReady() && right.IsReady());
        // Left passes its 0.8 battery level through. Right reports NaN, which reads as -1.
        Assert.Equal((0.8f, -1f), (left.GetBatteryStatus(), right.GetBatteryStatus()));
        // The left controller counts as moving at its starting activity level and stops counting
        // once set to Idle.
        Assert.True(left.IsControllerMoving());
        OpenVRRuntime.Devices[1].ActivityLevel = EDeviceActivityLevel.k_EDeviceActivityLevel_Idle;
        Assert.False(left.IsControllerMoving());

        // In each recorded pulse, the second value is the duration passed and the last is the
        // amplitude. The amplitude defaults to 1 when omitted (0.5 for the right call), and the
        // other two values are 0 and 60 for both hands.
        left.HapticPulse(0.2f);
        right.HapticPulse(0.1f, 0.5f);
        Assert.Equal(new[] { 0f, 0.2f, 60f, 1f, 0f, 0.1f, 60f, 0.5f }, SteamVR_Actions._default.Haptic.GetLastPulse(L).Concat(SteamVR_Actions._default.Haptic.GetLastPulse(R)));

        // The left model vr_controller_vive_1_5 gives the Vive render model type.
        Assert.Equal(VRControllerRenderModelType.Vive, left.GetRenderModelType());
        OpenVRRuntime.Devices[2].RenderModelName = "";
        Assert.Equal(VRControllerRenderModelType.Horus, right.GetRenderModelType());

        MeshRenderer body = Rig(vr, "Controller (left)/Model/body").GetComponent<MeshRenderer>();
        // The call returns true and disables the MeshRenderer of the Model/body child.
        Assert.True(left.SetModelVisible(false));
        Assert.False(body.enabled);

        // A controller the runtime no longer has is not ready and has no battery level.
        OpenVRRuntime.Devices[1] = null;
        Assert.False(left.IsReady());
        Assert.Equal(-1f, left.GetBatteryStatus());
    }

    [Fact]
    public void SteamVRInputPerHand()
    {
        EngineHost.Reset();
        VRSystem vr = StartWithHeadset();
        IInputManager input = vr.GetComponent<IInputManager>();
        SteamVR_Input_ActionSet_vrsystem set = SteamVR_Actions.vrsystem;
        // States are set per hand source, so the right trigger press does not show on the left at
        // 186.
        set.Trigger.SetState(R, true);
        set.TriggerTouch.SetState(L, true);
        set.TriggerValue.SetAxis(L, 0.7f);
        Assert.True(input.GetPressDown(ButtonId.TRIGGER, Hand.RIGHT) && input.GetTouchDown(ButtonId.TRIGGER, Hand.LEFT));
        Assert.False(input.GetPressDown(ButtonId.TRIGGER, Hand.LEFT));
        Assert.Equal(0.7f, input.GetTriggerValue(Hand.LEFT));
        // After one frame, press-down is no longer reported for the held trigger, but the press
        // is. Releasing it gives press-up without another frame.
        EngineHost.Frame();
        Assert.False(input.GetPressDown(ButtonId.TRIGGER, Hand.RIGHT));
        Assert.True(input.GetPress(ButtonId.TRIGGER, Hand.RIGHT));
        set.Trigger.SetState(R, false);
        Assert.True(input.GetPressUp(ButtonId.TRIGGER, Hand.RIGHT));

        // The pad position (0.6, 0.3) lies right of centre with x larger than y. It reads NONE
        // until the pad is pressed and RIGHT afterwards.
        set.TrackPadPos.SetAxis(L, new Vector2(0.6f, 0.3f));
        Assert.Equal(TouchPadDirection.NONE, input.GetTouchPadDirection(Hand.LEFT));
        set.TrackPad.SetState(L, true);
        Assert.Equal(TouchPadDirection.RIGHT, input.GetTouchPadDirection(Hand.LEFT));

        // Buttons without a touch action read as not touched.
        Assert.False(input.GetTouch(ButtonId.GRIP, Hand.RIGHT) || input.GetTouchDown(ButtonId.GRIP, Hand.LEFT) || input.GetTouchUp(ButtonId.A, Hand.RIGHT));

        // Input off blocks a ready controller only; disabled input blocks all.
        Manager<IControllerManager>(vr, Hand.LEFT).InputEnabled = false;
        // With InputEnabled off, the left trigger value reads 0 and the pad press set earlier
        // reads false.
        Assert.Equal(0f, input.GetTriggerValue(Hand.LEFT));
        Assert.False(input.GetPress(ButtonId.TOUCH_PAD, Hand.LEFT));
        // Once the device is gone the left controller is not ready, so InputEnabled off no longer
        // blocks, and the pad press reads true again.
        OpenVRRuntime.Devices[1] = null;
        Assert.True(input.GetPress(ButtonId.TOUCH_PAD, Hand.LEFT));
        // IsDisableInput is static. The finally clears it so other tests see normal input.
        IInputManager.IsDisableInput = true;
        try { Assert.False(input.GetPress(ButtonId.TRIGGER, Hand.RIGHT) || input.GetTouch(ButtonId.TRIGGER, Hand.RIGHT)); }
        finally { IInputManager.IsDisableInput = false; }
    }

    [Fact]
    public void MouseActsAsRightController()
    {
        EngineHost.Reset();
        VRSystem vr = StartVRSystem();
        var input = (PCInputManager)vr.GetComponent<IInputManager>();
        // Mouse button 0 is the right trigger. Press-down is not seen on the first frame after the
        // button goes down, only on the second.
        EngineHost.SetMouseButton(0, true);
        EngineHost.Frame();
        Assert.False(input.GetPressDown(ButtonId.TRIGGER, Hand.RIGHT));
        EngineHost.Frame();
        Assert.True(input.GetPressDown(ButtonId.TRIGGER, Hand.RIGHT) && input.GetPress(ButtonId.TRIGGER, Hand.RIGHT));
        Assert.False(input.GetPress(ButtonId.TRIGGER, Hand.LEFT));

        EngineHost.SetMouseButton(1, true);
        EngineHost.Frame();
        // Button 1 held for a frame still does not read as the application menu until that button
        // is made available. After that it reads at once, with no further frame.
        Assert.False(input.GetPress(ButtonId.APPLICATION_MENU, Hand.RIGHT));
        input.UpdateAvailableButton(ButtonId.APPLICATION_MENU, true);
        Assert.True(input.GetPress(ButtonId.APPLICATION_MENU, Hand.RIGHT));

        // A scroll of -1 reads as touchpad DOWN and also counts as a touchpad touch on the right
        // hand.
        Input.mouseScrollDelta = new Vector2(0, -1);
        Assert.Equal(TouchPadDirection.DOWN, input.GetTouchPadDirection(Hand.RIGHT));
        Assert.True(input.GetTouch(ButtonId.TOUCH_PAD, Hand.RIGHT));
        Manager<IControllerManager>(vr, Hand.RIGHT).InputEnabled = false;
        Assert.False(input.GetTouch(ButtonId.TOUCH_PAD, Hand.RIGHT));
        Assert.Equal(TouchPadDirection.NONE, input.GetTouchPadDirection(Hand.RIGHT));
        Manager<IControllerManager>(vr, Hand.RIGHT).InputEnabled = true;
        // Global disable blocks the scroll direction even with the controller's input enabled
        // again.
        IInputManager.IsDisableInput = true;
        try { Assert.Equal(TouchPadDirection.NONE, input.GetTouchPadDirection(Hand.RIGHT)); }
        finally { IInputManager.IsDisableInput = false; }
    }

    [Fact]
    public void TouchInteractorColliders()
    {
        EngineHost.Reset();
        // A vive_focus3_controller on the right still gets the Horus collider checked at 253.
        VRSystem vr = StartWithHeadset(rightModel: "vive_focus3_controller");
        GameObject left = Rig(vr, "Controller (left)");
        SphereCollider sphere = left.GetComponent<SphereCollider>();
        // The default interactor adds a trigger sphere of radius 0.03, offset 0.03 along z, and
        // puts the controller on layer 2.
        Assert.Equal((true, new Vector3(0, 0, 0.03f), 0.03f, 2), (sphere.isTrigger, sphere.center, sphere.radius, left.layer));
        SphereCollider horus = Rig(vr, "Controller (right)").GetComponent<SphereCollider>();
        Assert.Equal((new Vector3(0.015f, -0.02f, -0.015f), 0.045f), (horus.center, horus.radius));

        // Disabling the interactor removes its collider by the next frame. Re-enabling adds it
        // back with the same radius without a frame.
        left.GetComponent<DefaultTouchInteractor>().enabled = false;
        EngineHost.Frame();
        Assert.Null(left.GetComponent<SphereCollider>());
        left.GetComponent<DefaultTouchInteractor>().enabled = true;
        Assert.Equal(0.03f, left.GetComponent<SphereCollider>().radius);
    }

    [Fact]
    public void F4TogglesLIVAndRigRebuildSetsItUpAgain()
    {
        EngineHost.Reset();
        VRSystem vr = StartWithHeadset();
        // LIVManager brings in the LIV component, which is still disabled after the first frame.
        var liv = new GameObject("LIVManager").AddComponent<LIVManager>().GetComponent<LIV.SDK.Unity.LIV>();
        EngineHost.Frame();
        Assert.False(liv.enabled);
        // F4 starts capturing within three frames and wires LIV to the eye camera and the rig
        // root.
        EngineHost.PressKey(KeyCode.F4);
        EngineHost.Frames(3);
        Assert.True(liv.IsCapturing);
        Assert.Same(vr.HmdManager.CameraEyeObj.GetComponent<Camera>(), liv.HMDCamera);
        Assert.Same(vr.CameraRigRoot.transform, liv.TrackedSpaceOrigin);

        GameObject oldRig = vr.CameraRigRoot;
        // Rebuilding destroys the old rig, which then compares equal to null through Unity's
        // overloaded ==. Within three frames LIV is pointed at the new rig's root and camera.
        vr.BuildCameraRig();
        EngineHost.Frames(3);
        Assert.True(oldRig == null && liv.IsCapturing);
        Assert.Same(vr.CameraRigRoot.transform, liv.TrackedSpaceOrigin);
        Assert.Same(Rig(vr, "Camera").GetComponent<Camera>(), liv.HMDCamera);

        // A second F4 disables LIV and clears both references.
        EngineHost.PressKey(KeyCode.F4);
        EngineHost.Frame();
        Assert.False(liv.enabled);
        Assert.True(liv.HMDCamera == null && liv.TrackedSpaceOrigin == null);
    }

    [Fact]
    public void ScreenFadeOverDurationsWithHeadsetOffset()
    {
        EngineHost.Reset();
        // The static offset is cleared first so the value checked at 303 comes from this headset.
        ScreenFader.TextureOffset = 0;
        Camera eye = StartWithHeadset("VIVE VBStreaming", "vbs").HmdManager.CameraEyeObj.GetComponent<Camera>();
        var fader = eye.gameObject.AddComponent<ScreenFader>();
        fader.fadeOutDuration = 1f;
        fader.fadeInDuration = 0.5f;
        fader.fadeColor = Color.black;
        fader.fadeTexture = new Texture2D(2, 2);
        int done = 0;
        fader.fadeToTextureCompleteFunc = () => done++;
        EngineHost.Frame();
        Assert.Equal(0.195f, ScreenFader.TextureOffset);
        fader.BeginFadeFromScreenToTexture();
        // Thirty frames into the one-second fade-out, the ratio is about 0.5 to one decimal place.
        EngineHost.Frames(30);
        Material material = eye.renderedFrame.blitMaterial;
        Assert.Equal(0.5f, material.GetFloat("_FadeRatio"), 1);
        Assert.Equal((Color.black, fader.fadeTexture), (material.GetColor("_FadeColor"), material.GetTexture("_FadeTex")));
        // The fade texture offset keeps magnitude 0.195 and flips sign from one frame to the next.
        float offset = material.GetTextureOffset("_FadeTex").x;
        Assert.Equal(0.195f, Math.Abs(offset));
        EngineHost.Frame();
        Assert.Equal(-offset, material.GetTextureOffset("_FadeTex").x);
        // Thirty-one further frames finish the fade-out and run the completion callback once.
        EngineHost.Frames(31);
        Assert.Equal(1, done);

        fader.BeginFadeFromTextureToScreen();
        // Sixteen frames into the half-second fade-in, the ratio is again about 0.5.
        EngineHost.Frames(16);
        Assert.Equal(0.5f, material.GetFloat("_FadeRatio"), 1);
        // Restores the static offset the headset set, so later tests start from zero.
        ScreenFader.TextureOffset = 0;
    }

    [Fact]
    public void WithoutTheShaderFramesPassUnchanged()
    {
        EngineHost.Reset();
        // As in a build without the shader.
        FieldInfo shaders = typeof(Shader).GetField("shaders", BindingFlags.NonPublic | BindingFlags.Static);
        shaders.SetValue(null, new Dictionary<string, Shader>());
        try
        {
            // Log output is captured until the end of the try block.
            using var log = new LogCapture();
            Camera eye = StartVRSystem().HmdManager.CameraEyeObj.GetComponent<Camera>();
            eye.gameObject.AddComponent<ScreenFader>().BeginFadeFromScreenToTexture();
            eye.hostFrame = new RenderTexture(2, 2, 0);
            // The first pixel of the host frame is red. With no blit material it is still red in
            // the rendered frame.
            eye.hostFrame.SetPixels32(new[] { new Color32(255, 0, 0, 255), default, default, default });
            EngineHost.Frames(2);
            Assert.Contains("[ScreenFader::Start] The ScreenFade shader is not assigned", log.Log);
            Assert.Null(eye.renderedFrame.blitMaterial);
            Assert.Equal(255, eye.renderedFrame.GetPixels32()[0].r);
        }
        finally { shaders.SetValue(null, null); }
    }

    [Fact]
    public void ExternalCameraFeedOnQuad()
    {
        EngineHost.Reset();
        VRSystem vr = StartWithHeadset("VIVE MV", "lighthouse");
        var frame = new Texture2D(4, 2);
        // The camera position is later copied to the target quad's local position.
        OpenVRRuntime.Camera = new TrackedCameraState { Frame = frame, Position = new Vector3(0, 1, 0.5f) };
        vr.HmdManager.EnableFrontCamera();
        EngineHost.Frame();
        var extCam = ExtCam(vr);
        Assert.Same(frame, extCam.material.mainTexture);
        Assert.Same(extCam.material, extCam.target.GetComponent<MeshRenderer>().sharedMaterial);
        // For this 4x2 frame the target's local scale is (1, 0.5, 1).
        Assert.Equal((new Vector3(1, 0.5f, 1), new Vector3(0, 1, 0.5f)), (extCam.target.localScale, extCam.target.localPosition));
        vr.HmdManager.DisableFrontCamera();
        // Disabling clears the texture from the material.
        Assert.Null(extCam.material.mainTexture);

        // Without a camera the controller switches itself off.
        OpenVRRuntime.Camera = null;
        vr.HmdManager.EnableFrontCamera();
        Assert.False(extCam.enabled);

        // A Horus headset shows the HVR camera.
        EngineHost.Reset();
        vr = StartWithHeadset("Vive_Cosmos", "vive_eyes");
        OpenVRRuntime.Camera = new TrackedCameraState { Frame = new Texture2D(4, 2) };
        // The HVR path is set up with its own 8x4 frame and tracking, next to the OpenVR frame
        // from 368.
        HVR.HVRClass.RuntimeInstalled = true;
        HVR.HVR_TrackedCamera.Frame = new Texture2D(8, 4);
        HVR.HVR_TrackedCamera.HasTracking = true;
        HVR.HVR_TrackedCamera.Pose.pos = new Vector3(0, 0, 1);
        vr.HmdManager.EnableFrontCamera();
        EngineHost.Frame();
        extCam = ExtCam(vr);
        // The HVR frame, not the OpenVR one, goes on the material, with texture scale (0.5, -1)
        // and offset (0.5, 0).
        Assert.Same(HVR.HVR_TrackedCamera.Frame, extCam.material.mainTexture);
        Assert.Equal((new Vector2(0.5f, -1), new Vector2(0.5f, 0)), (extCam.material.mainTextureScale, extCam.material.mainTextureOffset));
        // The HVR camera pose position becomes the target's local position.
        Assert.Equal(new Vector3(0, 0, 1), extCam.target.localPosition);
    }
}
