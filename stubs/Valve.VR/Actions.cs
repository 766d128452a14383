// Stand-in for the SteamVR Unity plugin's input system (SteamVR_Action*, SteamVR_ActionSet,
// SteamVR_Input): actions and sets by path; each action keeps its state per input source, which the
// host sets, and reports it only while its set is active for that source.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valve.VR
{
    public enum SteamVR_Input_Sources { Any, LeftHand, RightHand }

    public interface ISteamVR_Action_In { }

    public interface ISteamVR_Action_Out { }

    public abstract partial class SteamVR_Action
    {
        internal class Source
        {
            public bool state;
            public int changedFrame = -1;
            public float axis;
            public Vector2 axis2;
            public float[] pulse;
        }

        /// <summary>What an action and all its copies share.</summary>
        internal class Core
        {
            public string path;
            public SteamVR_ActionSet set;
            public readonly Dictionary<SteamVR_Input_Sources, Source> sources = new Dictionary<SteamVR_Input_Sources, Source>();
        }

        internal Core core;

        public string fullPath { get { return core.path; } }

        public static T Create<T>(string path) where T : SteamVR_Action, new()
        {
            return new T { core = new Core { path = path } };
        }

        /// <summary>A new action object over the same state.</summary>
        public T GetCopy<T>() where T : SteamVR_Action, new()
        {
            return new T { core = core };
        }

        /// <summary>True while the action's set is active for the source.</summary>
        public bool GetActive(SteamVR_Input_Sources source)
        {
            return core.set != null && core.set.IsActive(source);
        }

        internal Source Data(SteamVR_Input_Sources source)
        {
            if (!core.sources.TryGetValue(source, out Source d)) core.sources[source] = d = new Source();
            return d;
        }

        /// <summary>The states a read sees: none while inactive, every source for Any.</summary>
        internal IEnumerable<Source> Read(SteamVR_Input_Sources source)
        {
            if (!GetActive(source)) return Enumerable.Empty<Source>();
            return source == SteamVR_Input_Sources.Any ? core.sources.Values.ToList() : new[] { Data(source) };
        }
    }

    public partial class SteamVR_Action_Boolean : SteamVR_Action, ISteamVR_Action_In
    {
        public bool GetState(SteamVR_Input_Sources source) { return Read(source).Any(d => d.state); }

        /// <summary>True during the frame in which the state turned on.</summary>
        public bool GetStateDown(SteamVR_Input_Sources source)
        {
            return Read(source).Any(d => d.state && d.changedFrame == Time.frameCount);
        }

        public bool GetStateUp(SteamVR_Input_Sources source)
        {
            return Read(source).Any(d => !d.state && d.changedFrame == Time.frameCount);
        }

        /// <summary>Host: sets the state; a change counts as down/up during the current (or next) frame.</summary>
        public void SetState(SteamVR_Input_Sources source, bool value)
        {
            Source d = Data(source);
            if (d.state == value) return;
            d.state = value;
            d.changedFrame = Time.frameCount;
        }
    }

    public partial class SteamVR_Action_Single : SteamVR_Action, ISteamVR_Action_In
    {
        public float GetAxis(SteamVR_Input_Sources source)
        {
            return Read(source).Select(d => d.axis).OrderByDescending(Mathf.Abs).FirstOrDefault();
        }

        public void SetAxis(SteamVR_Input_Sources source, float value) { Data(source).axis = value; }
    }

    public partial class SteamVR_Action_Vector2 : SteamVR_Action, ISteamVR_Action_In
    {
        public Vector2 GetAxis(SteamVR_Input_Sources source)
        {
            return Read(source).Select(d => d.axis2).OrderByDescending(v => v.magnitude).FirstOrDefault();
        }

        public void SetAxis(SteamVR_Input_Sources source, Vector2 value) { Data(source).axis2 = value; }
    }

    public partial class SteamVR_Action_Vector3 : SteamVR_Action, ISteamVR_Action_In { }

    public partial class SteamVR_Action_Pose : SteamVR_Action, ISteamVR_Action_In
    {
        public bool GetDeviceIsConnected(SteamVR_Input_Sources source) { return GetDeviceIndex(source) != OpenVR.k_unTrackedDeviceIndexInvalid; }

        /// <summary>The runtime's controller in the source's hand role, or k_unTrackedDeviceIndexInvalid with none (or while inactive).</summary>
        public uint GetDeviceIndex(SteamVR_Input_Sources source)
        {
            if (!GetActive(source) || OpenVR.System == null) return OpenVR.k_unTrackedDeviceIndexInvalid;
            return OpenVR.System.GetTrackedDeviceIndexForControllerRole(source == SteamVR_Input_Sources.LeftHand ? ETrackedControllerRole.LeftHand
                : source == SteamVR_Input_Sources.RightHand ? ETrackedControllerRole.RightHand : ETrackedControllerRole.Invalid);
        }
    }

    public partial class SteamVR_Action_Skeleton : SteamVR_Action, ISteamVR_Action_In { }

    public partial class SteamVR_Action_Vibration : SteamVR_Action, ISteamVR_Action_Out
    {
        /// <summary>Sends a pulse to the source's device; nothing while the set is inactive for it.</summary>
        public void Execute(float secondsFromNow, float durationSeconds, float frequency, float amplitude, SteamVR_Input_Sources source)
        {
            if (GetActive(source)) Data(source).pulse = new[] { secondsFromNow, durationSeconds, frequency, amplitude };
        }

        /// <summary>Host: the last pulse sent to the source {delay, duration, frequency, amplitude}, or null.</summary>
        public float[] GetLastPulse(SteamVR_Input_Sources source) { return Data(source).pulse; }
    }

    public partial class SteamVR_ActionSet
    {
        internal class Core
        {
            public string path;
            public readonly HashSet<SteamVR_Input_Sources> active = new HashSet<SteamVR_Input_Sources>();
        }

        internal Core core;

        public string fullPath { get { return core.path; } }

        public static T Create<T>(string path) where T : SteamVR_ActionSet, new()
        {
            return new T { core = new Core { path = path } };
        }

        public T GetCopy<T>() where T : SteamVR_ActionSet, new()
        {
            return new T { core = core };
        }

        /// <summary>Lets the set's actions report input for the source (Any: every source).</summary>
        public void Activate(SteamVR_Input_Sources source = SteamVR_Input_Sources.Any) { core.active.Add(source); }

        public bool IsActive(SteamVR_Input_Sources source = SteamVR_Input_Sources.Any)
        {
            return core.active.Contains(source) || core.active.Contains(SteamVR_Input_Sources.Any);
        }
    }

    public static partial class SteamVR_Input
    {
        public static SteamVR_ActionSet[] actionSets;
        public static SteamVR_Action[] actions;
        public static ISteamVR_Action_In[] actionsIn;
        public static ISteamVR_Action_Out[] actionsOut;
        public static SteamVR_Action_Vibration[] actionsVibration;
        public static SteamVR_Action_Pose[] actionsPose;
        public static SteamVR_Action_Boolean[] actionsBoolean;
        public static SteamVR_Action_Single[] actionsSingle;
        public static SteamVR_Action_Vector2[] actionsVector2;
        public static SteamVR_Action_Vector3[] actionsVector3;
        public static SteamVR_Action_Skeleton[] actionsSkeleton;
        public static ISteamVR_Action_In[] actionsNonPoseNonSkeletonIn;

        public static readonly Dictionary<string, SteamVR_ActionSet> actionSetsByPath = new Dictionary<string, SteamVR_ActionSet>(System.StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, SteamVR_Action> actionsByPath = new Dictionary<string, SteamVR_Action>(System.StringComparer.OrdinalIgnoreCase);

        static SteamVR_Input()
        {
            // Between tests: no input held, and only the first set active, as after start.
            EngineHost.OnReset += () =>
            {
                foreach (SteamVR_Action a in actionsByPath.Values) a.core.sources.Clear();
                foreach (SteamVR_ActionSet s in actionSetsByPath.Values) s.core.active.Clear();
                actionSets?.FirstOrDefault()?.Activate();
            };
        }

        public static void PreinitializeActionSetDictionaries()
        {
            actionSetsByPath.Clear();
            foreach (SteamVR_ActionSet set in actionSets) actionSetsByPath[set.fullPath] = set;
        }

        public static void PreinitializeActionDictionaries()
        {
            actionsByPath.Clear();
            foreach (SteamVR_Action action in actions) actionsByPath[action.fullPath] = action;
        }

        /// <summary>
        /// Ties each action to the set its path names (/actions/&lt;set&gt;/in|out/&lt;Name&gt;) and
        /// activates the first set for every source, as the plugin does on start.
        /// </summary>
        public static void PreinitializeFinishActionSets()
        {
            foreach (SteamVR_Action action in actions)
            {
                string path = action.fullPath;
                actionSetsByPath.TryGetValue(path.Substring(0, path.IndexOf('/', "/actions/".Length)), out action.core.set);
            }
            if (actionSets.Length > 0) actionSets[0].Activate();
        }
    }
}
