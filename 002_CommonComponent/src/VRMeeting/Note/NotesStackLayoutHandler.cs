/*
 * Manages a single speech-to-text note object. The note is instantiated from a prefab on the first
 * create request and reused after that. Closing it detaches it, records its offset from the camera
 * rig and moves it far outside the play space. While enabled, the class listens for the main menu
 * transform, which AlignNoteOnGenie needs before it can place the note next to that menu.
 */
using UnityEngine;
using CommonComponent;
using VRMeeting.Events.UI;
using VRMeeting.Events.Note;
using VRMeeting.Menu;

namespace VRMeeting.Note
{
    public class NotesStackLayoutHandler : MonoBehaviour
    {
        #region Properties

        public SpeechToTextNoteController NoteController
        {
            get
            {
                return noteController;
            }
        }

        #endregion

        #region private members
        /// <summary>
        /// The only note instance; CreateNewNoteObj sets it once and nothing here clears it, so
        /// CloseNote hides the same object that a later create request would reuse.
        /// </summary>
        private SpeechToTextNoteController noteController;

        /// <summary>
        /// Null until a RetrieveMainMenuEvent arrives; until then AlignNoteOnGenie logs an error
        /// and leaves the note where it is.
        /// </summary>
        private Transform genieMainMenuTrans;

        /// <summary>
        /// Local offset of 0.2 units along the menu's negative z axis, applied while the note is
        /// briefly parented to the menu.
        /// </summary>
        private Vector3 noteOnGeniePosOffset = new Vector3(0, 0, -0.2f);

        private Vector3 noteOnGenieRot = new Vector3(0, 0, 0);

        #endregion

        private void OnEnable()
        {
            Debug.Log("[NotesStackLayoutHandler][OnEnable][Enter]");
            EventBus.StartListeningEvent<RetrieveMainMenuEvent>(OnGetMainMenuTransform);
            Debug.Log("[NotesStackLayoutHandler][OnEnable][Leave]");
        }

        private void OnDisable()
        {
            Debug.Log("[NotesStackLayoutHandler][OnDisable][Enter]");
            EventBus.StopListeningEvent<RetrieveMainMenuEvent>(OnGetMainMenuTransform);
            Debug.Log("[NotesStackLayoutHandler][OnDisable][Leave]");
        }

        public void CreateNewNoteObj(CreateNoteMenuEvent inEvent)
        {
            Debug.Log("[NotesStackLayoutHandler][CreateNewNoteObj][Enter]");
            // A create request arriving while a note already exists does nothing, so there is
            // never more than one note object.
            if (null == noteController)
            {
                var noteObj = Instantiate(VRMeetingPrefabManager.instance.NotePrefabsCategory.textNotePrefab);
                if (null != noteObj)
                {
                    noteController = noteObj.GetComponent<SpeechToTextNoteController>();
                }
            }
            Debug.Log("[NotesStackLayoutHandler][CreateNewNoteObj][Leave]");
        }

        public void CloseNote(GameObject inGo)
        {
            Debug.Log("[NotesStackLayoutHandler][CloseNote]");
            if (null != noteController)
            {
                noteController.transform.SetParent(null);
                // store position
                noteController.offsetWithCameraRig = noteController.transform.position - VRSystem.instance.CameraRigRoot.transform.position;
                noteController.canFollowGenie = false;
                noteController.Close(null);
                // hide outside of play space
                noteController.transform.position = new Vector3(-10000f, -10000f, -10000f);
            } else {
                Debug.LogError("[NotesStackLayoutHandler][CloseNote] Note controller is null");
            }
            
        }

        public void NoteStopRecording(NoteStopRecordingEvent inData)
        {
            // stop recording
            if (null != noteController)
            {
                noteController.StopRecognizing();
            }
        }

        private void AlignNoteOnGenie()
        {
            if (null != noteController && null != genieMainMenuTrans)
            {
                // Parenting first lets the position, rotation and 0.7 scale be expressed relative
                // to the menu. SetParent(null) then keeps that world pose, so the note stays in
                // place when the menu moves later.
                noteController.transform.SetParent(genieMainMenuTrans);
                noteController.transform.localPosition = noteOnGeniePosOffset;
                noteController.transform.localRotation = Quaternion.Euler(noteOnGenieRot.x, noteOnGenieRot.y, noteOnGenieRot.z);
                noteController.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                noteController.transform.SetParent(null);
            } else {
                Debug.LogError("[NotesStackLayoutHandler][AlignNoteOnGenie] The note controller or genie ref are null");
            }
        }

        private void ShowNoteOnLastClosePosRelatedToCameraRig()
        {
            
        }

        private void OnGetMainMenuTransform(RetrieveMainMenuEvent inData)
        {
            if (null != inData)
            {
                // A null event is ignored, and a later event replaces the stored transform.
                genieMainMenuTrans = inData.mainMenuTrans;
            }
        }

        public int TotalNumSelfNotes()
        {
            return 0;
        }
    }
}
