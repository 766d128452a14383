/*
 * Tests the note feature end to end against the in-process server. Captures become uploaded PNG
 * notes, and a full storage opens a dialog for each plan tier. A failing storage query is retried
 * before the note is uploaded, and the speech-to-text note window is reused and parked on close.
 * Note buttons switch the controller models into a note mode that reacts to hover.
 */
using System;
using System.Linq;
using CommonComponent;
using UnityEngine;
using VRMeeting;
using VRMeeting.Dialog;
using VRMeeting.Events.Annotation;
using VRMeeting.Events.Multiplayer;
using VRMeeting.Events.Note;
using VRMeeting.Events.UI;
using VRMeeting.Multiplayer;
using VRMeeting.Note;
using VRMeeting.ScreenCapture;
using Xunit;
using static Kit;
using static NoteScene;
using static ServerScene;
using Object = UnityEngine.Object;

public class NoteTests
{
    /// <summary>
    /// Six pixels with distinct channels, so any reordering shows; at width 3 they form two rows,
    /// and index 4 is (160, 251, 28, 204).
    /// </summary>
    static readonly Color32[] Pixels = Enumerable.Range(0, 6).Select(i => new Color32((byte)(40 * i), (byte)(255 - i), (byte)(i * 7), (byte)(200 + i))).ToArray();

    [Fact]
    public void CaptureBecomesPngNoteThatIsUploaded_SelfieMirrored()
    {
        EngineHost.Reset();
        using var s = new NoteScene();
        s.SignIn();
        Capture(Pixels, 3, ScreenCaptureMode.NormalMode);
        // The upload goes through the network, so frames are pumped until the server holds the
        // note.
        Assert.True(Pump(() => s.Server.Notes.Count == 1));
        Servers.MeetingNote note = s.Server.Notes[0];
        Assert.Equal(Pixels, Decode(note.Png));
        Assert.True(note.Width == 3 && note.Height == 2 && !note.IsPublic);

        Capture(Pixels, 3, ScreenCaptureMode.SelfieMode);
        Assert.True(Pump(() => s.Server.Notes.Count == 2));
        Color32[] mirrored = Decode(s.Server.Notes[1].Png);
        // Selfie captures are mirrored within each row: index i reads source i / 3 * 3 + 2 - i %
        // 3, so pixel 0 holds source 2 and pixel 3 holds source 5.
        for (int i = 0; i < 6; i++) Assert.Equal(Pixels[i / 3 * 3 + 2 - i % 3], mirrored[i]);
        Assert.True(s.Logged("[NoteUploadHelper::OnScreenCaptureNoteSave] Uploaded"));

        Capture(Pixels, 3, ScreenCaptureMode.NormalMode);
        Capture(Pixels, 2, ScreenCaptureMode.NormalMode);
        Assert.True(Pump(() => s.Server.Notes.Count == 4));
        // The two back-to-back uploads are compared by sorted width, so the order in which they
        // arrive does not matter.
        Assert.Equal(new[] { 2, 3 }, s.Server.Notes.Skip(2).Select(n => n.Width).OrderBy(w => w));
    }

    [Fact]
    public void NoteOverTheLimitOpensTheStorageDialogOfTheTier()
    {
        EngineHost.Reset();
        using var s = new NoteScene();
        s.SignIn();
        foreach (var (limit, tier) in new[] { (1000L, "Lite"), (1L << 30, "Pro"), (5L << 30, "Enterprise") })
        {
            s.Server.MeetingSizeLimit = limit;
            // Ten bytes under the limit, so the capture's PNG goes over it; for the Lite tier that
            // is 990 of 1000.
            s.Server.UploadedSizes[Email] = limit - 10;
            Capture(Pixels, 3, ScreenCaptureMode.NormalMode);
            VRMeetingDialog dialog = null;
            Assert.True(Pump(() => (dialog = Object.FindObjectOfType<VRMeetingDialog>()) != null));
            Assert.Contains("[VRMeetingDialogManager::OpenDialog] DialogOptionOk Error AltatroConfirm", s.Log);
            Assert.Contains("[VRMeetingDialog::Init] Storage full: The note was not saved: the storage of your " + tier + " plan is full. [OK]", s.Log);
            // Confirming closes the dialog before the next tier is tried, and each confirmation is
            // counted in the log at the end.
            dialog.OnConfirmButton();
            EngineHost.Frame();
            Assert.Null(Object.FindObjectOfType<VRMeetingDialog>());
        }
        Assert.Equal(3, s.Log.Count(l => l == "[NoteDevice::OnErrorDialogConfirmed]"));
        Assert.Empty(s.Server.Notes);
    }

    [Fact]
    public void FailingStorageServiceIsAskedFiveTimesThenTheNoteIsUploaded()
    {
        EngineHost.Reset();
        using var s = new NoteScene();
        s.SignIn();
        s.Server.MeetingStorageFails = true;
        Capture(Pixels, 3, ScreenCaptureMode.NormalMode);
        Assert.True(Pump(() => s.Server.Notes.Count == 1));
        // While the storage query keeps failing it is made five times, and then the upload goes
        // ahead without the size check.
        Assert.Equal(5, s.Server.Requests.Count(r => r == "GET /meeting/storage"));
        Assert.True(s.Logged("[NoteDevice::OnGetUploadedSizeFailed] Give up! Directly try uploading."));
    }

    [Fact]
    public void OneNoteWindow_CloseParksItKeepingTheRigOffset_StopRecording()
    {
        EngineHost.Reset();
        using var s = new NoteScene();
        EventBus.TriggerEvent(new CreateNoteMenuEvent());
        // The second create must reuse the open window: only one controller exists, and it is the
        // layout handler's.
        EventBus.TriggerEvent(new CreateNoteMenuEvent());
        SpeechToTextNoteController note = Assert.Single(Object.FindObjectsOfType<SpeechToTextNoteController>());
        Assert.Same(note, s.Device.LayoutHandler.NoteController);
        Assert.True(note.IsOpen && note.IsRecognizing);

        EventBus.TriggerEvent(new NoteStopRecordingEvent());
        Assert.False(note.IsRecognizing);

        s.VR.CameraRigRoot.transform.position = new Vector3(2f, 0f, 1f);
        note.transform.position = new Vector3(3f, 1f, 1f);
        // A close event with null data only logs a line and leaves the note open.
        EventBus.TriggerEvent(new CloseNoteMenuEvent(null));
        Assert.True(s.Logged("Input data is null, no note will be closed.") && note.IsOpen);
        EventBus.TriggerEvent(new CloseCurrentNoteEvent());
        Assert.Equal(new Vector3(-10000f, -10000f, -10000f), note.transform.position);
        // The rig offset is kept from before parking: (3,1,1) − (2,0,1) = (1,1,0), while the note
        // itself moves to −10000 on each axis.
        Assert.Equal(new Vector3(1f, 1f, 0f), note.offsetWithCameraRig);
        Assert.False(note.IsOpen || note.canFollowGenie);
        EventBus.TriggerEvent(new CreateNoteMenuEvent());
        // Creating again brings back the parked window instead of adding another one.
        Assert.Same(note, Assert.Single(Object.FindObjectsOfType<SpeechToTextNoteController>()));
    }

    static void Press(string button, BtnState state) { EventBus.TriggerEvent(new GeneiButtonPressEvent(button, state)); }

    /// <summary>
    /// published defaults to false; a published hover is expected to be ignored.
    /// </summary>
    static void Hover(Hand hand, bool enter, bool published = false) { EventBus.TriggerEvent(new AnnotationHoverEvent(hand, enter, published)); }

    [Fact]
    public void NoteModeWhileANoteButtonIsHeld_HoverOnlyInNoteModeAndNotPublished()
    {
        EngineHost.Reset();
        using var s = new NoteScene();
        Press("BtnMenu", BtnState.Clicked);
        Hover(Hand.RIGHT, true);
        // BtnMenu is not a note button, so no controller model exists yet and the hover does
        // nothing.
        Assert.Empty(Object.FindObjectsOfType<ControllerModel>());

        Press("BtnPersonalNote", BtnState.Clicked);
        Transform rig = s.VR.CameraRigRoot.transform;
        ControllerModel left = rig.Find("HeightAdjuster/Controller (left)").GetComponent<ControllerModel>();
        ControllerModel right = rig.Find("HeightAdjuster/Controller (right)").GetComponent<ControllerModel>();
        Assert.True(left.CurrentMode == ControllerModel.Mode.Note && right.CurrentMode == ControllerModel.Mode.Note);
        Hover(Hand.RIGHT, true);
        Assert.True(right.IsHovered && !left.IsHovered);
        Hover(Hand.RIGHT, true, true);
        Assert.False(right.IsHovered);
        Hover(Hand.LEFT, true);
        Hover(Hand.LEFT, false);
        Assert.False(left.IsHovered);

        Press("BtnTeamNote", BtnState.Clicked);
        // Releasing one note button while the other is held keeps note mode; releasing the last
        // one returns both models to Default and clears hover.
        Press("BtnPersonalNote", BtnState.Up);
        Assert.Equal(ControllerModel.Mode.Note, left.CurrentMode);
        Press("BtnTeamNote", BtnState.Up);
        Assert.True(left.CurrentMode == ControllerModel.Mode.Default && right.CurrentMode == ControllerModel.Mode.Default && !right.IsHovered);

        // A hover that starts in note mode and ends after leaving it must not leave the left model
        // hovered when note mode comes back.
        Press("BtnPersonalNote", BtnState.Clicked);
        Hover(Hand.LEFT, true);
        Press("BtnPersonalNote", BtnState.Up);
        Hover(Hand.LEFT, false);
        Press("BtnPersonalNote", BtnState.Clicked);
        Hover(Hand.LEFT, true);
        Hover(Hand.LEFT, false);
        Assert.False(left.IsHovered);
    }
}
