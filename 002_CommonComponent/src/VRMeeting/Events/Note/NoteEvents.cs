/*
 * Marker events for note menus, recording and selection carry no data. CloseNoteMenuEvent alone
 * carries a GameObject, passed through unchanged.
 */
using UnityEngine;

namespace VRMeeting.Events.Note
{
    public class CreateNoteMenuEvent
    {
    }

    public class CloseNoteMenuEvent
    {
        public GameObject targetGo;

        public CloseNoteMenuEvent(GameObject targetGo)
        {
            this.targetGo = targetGo;
        }
    }

    public class CloseCurrentNoteEvent
    {
    }

    public class UpdatePublicNoteEvent
    {
    }

    public class NoteStartRecordingEvent
    {
    }

    public class NoteStopRecordingEvent
    {
    }

    public class SpecificNoteBeSelectedEvent
    {
    }
}
