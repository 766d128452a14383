namespace CommonComponent
{
    public enum ButtonId
    {
        TRIGGER,
        GRIP,
        TOUCH_PAD,
        APPLICATION_MENU,
        SYSTEM,
        A,
        Bumper,
        Menu
    }

    public enum TouchPadDirection
    {
        NONE,
        UP,
        DOWN,
        LEFT,
        RIGHT
    }

    /// <summary>
    /// NotDefined means not yet detected.
    /// </summary>
    public enum VRHeadSetDevice
    {
        NotDefined,
        Vive,
        VivePro,
        VivePro2,
        Horus,
        Index,
        Oculus,
        OculusQuest,
        Focus,
        Sunrise,
        Sunrise15,
        Eyra
    }

    /// <summary>
    /// PC is the non-VR mode: no headset, the mouse acts as the right controller.
    /// </summary>
    public enum VRPlatform
    {
        PC,
        SteamVR
    }

    public enum ControllerTrackingType
    {
        None,
        Tracking6Dof
    }

    public enum VRControllerRenderModelType
    {
        Unknown,
        Vive,
        Horus,
        Index,
        Oculus
    }

    public class CallbackDefs
    {
        public delegate void VoidDelegate();
    }

    /// <summary>
    /// Raised by VRSystem each time the camera rig is (re)built.
    /// </summary>
    public class CameraRigBuiltEvent
    {
    }
}
