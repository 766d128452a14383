/*
 * Checks small shared pieces in isolation. These are EncryptUtility's pack/unpack and
 * password-derived keys, NetworkMessageIdUtil's id range predicates, and MainThreadActionManager's
 * hand-off to the frame loop. They also cover ManagerComponent's singleton lookup,
 * GameTaskManager's one-at-a-time queue and the generated SteamVR action tables. Each test starts
 * with EngineHost.Reset, so singletons and objects left by earlier tests are gone. Time advances
 * only through EngineHost frames.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonComponent;
using UnityEngine;
using Valve.VR;
using VRAvatar.Networking;
using Xunit;

public class BasicsTests
{
    /// <summary>
    /// An empty ManagerComponent subclass, so that Instance lookup can be observed with no other
    /// behaviour.
    /// </summary>
    public class Probe : ManagerComponent<Probe> { }

    /// <summary>
    /// Records each task when Unity enables it, so the order of Started shows which queued tasks
    /// the manager has started; the static list is cleared before use.
    /// </summary>
    public class RecordedTask : GameTaskBase
    {
        public static readonly List<GameTaskBase> Started = new List<GameTaskBase>();
        void OnEnable() { Started.Add(this); }
    }

    [Fact]
    public void PackUnpackAndPasswordKeys()
    {
        EngineHost.Reset();
        var util = new EncryptUtility();
        byte[] data = Encoding.UTF8.GetBytes("avatar model bytes");
        byte[] packed = util.AES_EncryptAndPackData(data);
        // Packed data round-trips, and changing byte 3 makes unpacking return null rather than
        // data.
        Assert.Equal(data, util.UnPackAndDecrypted(packed));
        packed[3] = 0x11;
        Assert.Null(util.UnPackAndDecrypted(packed));

        byte[] encrypted = util.AES_Encrypt(data, out byte[] key1, out byte[] iv1, eAESKeySize.KS256, "secret");
        util.AES_Encrypt(data, out byte[] key2, out byte[] iv2, eAESKeySize.KS256, "secret");
        // The same password yields the same key while each call draws a new IV, and decrypting
        // with that key and IV restores the input.
        Assert.Equal(key1, key2);
        Assert.NotEqual(iv1, iv2);
        Assert.Equal(data, util.AES_Decrypt(encrypted, key1, iv1));
    }

    [Fact]
    public void MessageIdClasses()
    {
        EngineHost.Reset();
        // Each predicate is probed just inside and just outside both ends of its range: 0 and 199
        // pass the unreliable filter; common multiplayer ids cover 201 to 300; common unreliable
        // ids cover 41 to 60; app ids cover 1001 to 2000.
        Assert.Equal(new[] { true, false, false, true },
            new[] { 0, 173, 200, 199 }.Select(NetworkMessageIdUtil.UnreliableMessageFilter));
        Assert.Equal(new[] { false, true, true, false },
            new[] { 200, 201, 300, 301 }.Select(NetworkMessageIdUtil.IsCommonMultiplayerMessage));
        Assert.Equal(new[] { false, true, true, false },
            new[] { 40, 41, 60, 61 }.Select(NetworkMessageIdUtil.IsCommonUnreliableMultiplayerMessage));
        Assert.Equal(new[] { false, true, true, false },
            new[] { 1000, 1001, 2000, 2001 }.Select(NetworkMessageIdUtil.IsAppMessage));
    }

    [Fact]
    public void ActionFromOtherThreadRunsInNextUpdate()
    {
        EngineHost.Reset();
        new GameObject("Main").AddComponent<MainThreadActionManager>();
        Thread ranOn = null;
        // The enqueue happens on a pool thread and Wait returns before any frame runs, so the
        // action has not run yet; the next frame runs it on the test thread.
        Task.Run(() => MainThreadActionManager.instance.Enqueue(() => ranOn = Thread.CurrentThread)).Wait();
        Assert.Null(ranOn);
        EngineHost.Frame();
        Assert.Same(Thread.CurrentThread, ranOn);
    }

    [Fact]
    public void ManagerFoundOnManagerObjectAddedOrCreated()
    {
        EngineHost.Reset();
        var manager = new GameObject("Managers") { tag = "Manager" };
        var child = new GameObject("Child");
        child.transform.SetParent(manager.transform);
        Probe existing = child.AddComponent<Probe>();
        // A Probe already under a Manager-tagged object is returned as it is.
        Assert.Same(existing, Probe.Instance);

        EngineHost.Reset();
        manager = new GameObject("Managers") { tag = "Manager" };
        // With a Manager-tagged object but no Probe, Instance adds one to that object.
        Assert.Same(manager, Probe.Instance.gameObject);

        EngineHost.Reset();
        // With no manager object at all, Instance creates a new object named after the type.
        Assert.Equal("Probe", Probe.Instance.gameObject.name);
        Assert.Same(Probe.Instance, Object.FindObjectOfType<Probe>());
    }

    [Fact]
    public void TasksRunOneAtATimeInOrder()
    {
        EngineHost.Reset();
        RecordedTask.Started.Clear();
        GameTaskManager tasks = GameTaskManager.Instance;
        var first = tasks.AddGameTask<RecordedTask>();
        var second = tasks.AddGameTask<RecordedTask>();
        var third = tasks.AddGameTask<RecordedTask>();
        EngineHost.Frames(3);
        // Three tasks are queued, but after three frames only the first has been enabled.
        Assert.Equal(new GameTaskBase[] { first }, RecordedTask.Started);

        first.InformTaskComplete();
        EngineHost.Frames(2);
        // Completing the first destroys it, which Unity's overloaded == reports as null, and
        // starts the second.
        Assert.True(first == null);
        Assert.Equal(new GameTaskBase[] { first, second }, RecordedTask.Started);

        // Force stop destroys the running task and marks the never-started third Complete with its
        // object inactive, so the started list stays at two.
        tasks.ForceStopAllGameTasks();
        EngineHost.Frames(3);
        Assert.True(second == null);
        Assert.Equal(2, RecordedTask.Started.Count);
        Assert.Equal(GameTaskState.Complete, third.m_State);
        Assert.False(third.gameObject.activeInHierarchy);
    }

    [Fact]
    public void PreInitializeFillsInputAndSetsHandOutTheirActions()
    {
        EngineHost.Reset();
        SteamVR_Actions.PreInitialize();
        // The counts are consistent: 30 inputs plus 2 outputs give 32 actions, and 30 inputs minus
        // 2 pose and 2 skeleton give 26.
        Assert.Equal(new[] { 32, 30, 2, 2, 2, 20, 3, 3, 0, 2, 26 }, new[] {
            SteamVR_Input.actions.Length, SteamVR_Input.actionsIn.Length, SteamVR_Input.actionsOut.Length,
            SteamVR_Input.actionsVibration.Length, SteamVR_Input.actionsPose.Length, SteamVR_Input.actionsBoolean.Length,
            SteamVR_Input.actionsSingle.Length, SteamVR_Input.actionsVector2.Length, SteamVR_Input.actionsVector3.Length,
            SteamVR_Input.actionsSkeleton.Length, SteamVR_Input.actionsNonPoseNonSkeletonIn.Length });
        Assert.Equal(new[] { "/actions/default", "/actions/platformer", "/actions/buggy", "/actions/mixedreality", "/actions/vrsystem" },
            SteamVR_Input.actionSets.Select(s => s.fullPath));

        SteamVR_Input_ActionSet_vrsystem vrsystem = SteamVR_Actions.vrsystem;
        Assert.Equal("/actions/vrsystem/in/Trigger", vrsystem.Trigger.fullPath);
        Assert.Equal("/actions/vrsystem/out/Haptic", vrsystem.Haptic.fullPath);

        // The set hands out the action registered under its path.
        ((SteamVR_Action_Boolean)SteamVR_Input.actionsByPath["/actions/vrsystem/in/Trigger"]).SetState(SteamVR_Input_Sources.RightHand, true);
        // The set is activated for every source before the right hand's state is read back through
        // the generated property.
        vrsystem.Activate(SteamVR_Input_Sources.Any);
        Assert.True(SteamVR_Actions.vrsystem.Trigger.GetStateDown(SteamVR_Input_Sources.RightHand));
    }
}
