// Stand-in for the ViveSR anipal SDK (eye and lip tracking frameworks): a framework started on a
// component reports STOP until the tracker device answers, then WORKING or ERROR; an absent eye
// tracker answers NOT_SUPPORT, an absent lip tracker ERROR (the lip status has no NOT_SUPPORT).
// The device is state the host sets (AnipalDevice).
using System.Collections;
using UnityEngine;

namespace ViveSR.anipal
{
    /// <summary>The host's facial tracking device: whether each tracker is there and works.</summary>
    public static class AnipalDevice
    {
        public enum State { Absent, Ready, Failing }

        public static State Eye;
        public static State Lip;

        static AnipalDevice()
        {
            EngineHost.OnReset += Clear;
            Clear();
        }

        private static void Clear()
        {
            Eye = State.Absent;
            Lip = State.Absent;
        }
    }

    /// <summary>Shared start-up of a tracking framework; status 0 is STOP, then 1 WORKING, 2 ERROR or, when absent, AbsentStatus.</summary>
    public abstract class AnipalFramework : MonoBehaviour
    {
        protected int status;
        private bool starting;

        protected abstract AnipalDevice.State Device { get; }
        protected abstract int AbsentStatus { get; }

        public void StartFramework()
        {
            if (starting || status != 0) return;
            starting = true;
            StartCoroutine(Starting());
        }

        private IEnumerator Starting()
        {
            // The tracker answers after a second.
            yield return new WaitForSeconds(1f);
            AnipalDevice.State device = Device;
            status = device == AnipalDevice.State.Ready ? 1 : device == AnipalDevice.State.Failing ? 2 : AbsentStatus;
            starting = false;
        }
    }
}

namespace ViveSR.anipal.Eye
{
    public class SRanipal_Eye_Framework : AnipalFramework
    {
        public enum FrameworkStatus { STOP, WORKING, ERROR, NOT_SUPPORT }

        public FrameworkStatus Status { get { return (FrameworkStatus)status; } }

        protected override AnipalDevice.State Device { get { return AnipalDevice.Eye; } }
        protected override int AbsentStatus { get { return (int)FrameworkStatus.NOT_SUPPORT; } }
    }
}

namespace ViveSR.anipal.Lip
{
    public class SRanipal_Lip_Framework : AnipalFramework
    {
        public enum FrameworkStatus { STOP, WORKING, ERROR }

        public FrameworkStatus Status { get { return (FrameworkStatus)status; } }

        protected override AnipalDevice.State Device { get { return AnipalDevice.Lip; } }
        protected override int AbsentStatus { get { return (int)FrameworkStatus.ERROR; } }
    }
}
