/*
 * Turns screen captures into saved notes and forwards note menu and recording events to the layout
 * handler. On a capture event, SetTextureAsync reads the render texture back from the GPU, mirrors
 * each pixel row in selfie mode with a Burst parallel job, and encodes PNG bytes on a worker
 * thread. CheckStorageEnough then asks the web service for the used and allowed storage. If the
 * image fits, or the size query has failed five times, a ScreenCaptureNoteSaveEvent is raised at
 * this object's pose. Otherwise an over-limit dialog is shown instead.
 */
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Experimental.Rendering;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;
using Newtonsoft.Json;
using CommonComponent;
using VRMeeting.Events;
using VRMeeting.Events.Multiplayer;
using VRMeeting.Events.RoomDataEvents;
using VRMeeting.Events.ScreenCapture;
using VRMeeting.Events.SpeechToText;
using VRMeeting.Events.UI;
using VRMeeting.Events.Note;
using VRMeeting.Multiplayer;
using VRMeeting.Users;
using VRMeeting.Dialog;
using VRMeeting.ScreenCapture;

namespace VRMeeting.Note
{
    public class NoteDevice : MonoBehaviour
    {
        #region Singleton

        /// <summary>
        /// Cached lookup; if no NoteDevice is in the scene the getter returns null and searches
        /// again on every access.
        /// </summary>
        static NoteDevice instance;
        public static NoteDevice Instance
        {
            get
            {
                if(null == instance)
                {
                    instance = FindObjectOfType<NoteDevice>();
                }
                return instance;
            }
        }
        #endregion
        /// <summary>
        /// Can be set in the inspector; Awake adds one to this GameObject only when it is left
        /// empty.
        /// </summary>
        public NotesStackLayoutHandler LayoutHandler;

        private byte[] pngDataForUpload;
        private int pngWidth;
        private int pngHeight;
        /// <summary>
        /// Counts failed storage queries for the retry limit; it lives in this field, so failures
        /// from earlier captures count toward the same limit.
        /// </summary>
        private int getStorageInfoFailedCount;

        Transform genieMainMenuTrans;

        private string noteContent = string.Empty;

        void Awake()
        {
            // NoteUploadHelper is added as a sibling component every time this object wakes.
            gameObject.AddComponent<NoteUploadHelper>();
            if(null == LayoutHandler)
            {
                LayoutHandler = gameObject.AddComponent<NotesStackLayoutHandler>();
            }
        }

        void OnEnable()
        {
            // Event Handlers.
            EventBus.StartListeningEvent<ScreenCaptureEvent>(OnScreenShotCapture);
            EventBus.StartListeningEvent<CreateNoteMenuEvent>(OnCreateNoteMenuTriggered);
            EventBus.StartListeningEvent<CloseNoteMenuEvent>(OnCloseNoteMenuTriggered);
            EventBus.StartListeningEvent<CloseCurrentNoteEvent>(OnCloseCurrentNoteTriggered);
            EventBus.StartListeningEvent<CloseMainMenuEvent>(OnCloseMainMenuTriggered);
            EventBus.StartListeningEvent<UpdatePublicNoteEvent>(OnUpdatePublicNoteDataTriggered);

            EventBus.StartListeningEvent<VRMeetingMultiplayerPublicNoteEvent>(OnBeingRequestedToUpdatePublicNotes);

            EventBus.StartListeningEvent<NoteStartRecordingEvent>(OnOneNoteStartRecordingEvent);
            EventBus.StartListeningEvent<NoteStopRecordingEvent>(OnOneNoteStopRecordingEvent);

            EventBus.StartListeningEvent<SpecificNoteBeSelectedEvent>(OnSpecificNoteBeSelectedEvent);

            // The app-quit callback registered here must be removed with the same priority and
            // delegate in OnDisable.
            VRMeetingAppLifeCycleManager.instance.RegisterApplicationQuitCallback(VRMeetingAppLifeCyclePriority.NoteDevice, OnNoteDeviceDestroyed);
        }

        void OnDisable()
        {
            // Event Handlers.
            EventBus.StopListeningEvent<ScreenCaptureEvent>(OnScreenShotCapture);
            EventBus.StopListeningEvent<CreateNoteMenuEvent>(OnCreateNoteMenuTriggered);
            EventBus.StopListeningEvent<CloseNoteMenuEvent>(OnCloseNoteMenuTriggered);
            EventBus.StopListeningEvent<CloseCurrentNoteEvent>(OnCloseCurrentNoteTriggered);
            EventBus.StopListeningEvent<CloseMainMenuEvent>(OnCloseMainMenuTriggered);
            EventBus.StopListeningEvent<UpdatePublicNoteEvent>(OnUpdatePublicNoteDataTriggered);

            EventBus.StopListeningEvent<VRMeetingMultiplayerPublicNoteEvent>(OnBeingRequestedToUpdatePublicNotes);

            EventBus.StopListeningEvent<NoteStartRecordingEvent>(OnOneNoteStartRecordingEvent);
            EventBus.StopListeningEvent<NoteStopRecordingEvent>(OnOneNoteStopRecordingEvent);

            EventBus.StopListeningEvent<SpecificNoteBeSelectedEvent>(OnSpecificNoteBeSelectedEvent);

            VRMeetingAppLifeCycleManager.instance.UnregisterApplicationQuitCallback(VRMeetingAppLifeCyclePriority.NoteDevice, OnNoteDeviceDestroyed);
        }

        private async void OnScreenShotCapture(ScreenCaptureEvent screenCaptureEvent)
        {
            Debug.Log("[NoteDevice::OnScreenShotCapture]");
            // Awaited first because SetTextureAsync assigns pngDataForUpload, pngWidth and
            // pngHeight only at its end.
            await SetTextureAsync(screenCaptureEvent.renderTexture, screenCaptureEvent.screenCaptureMode);
            CheckStorageEnough(pngDataForUpload, pngWidth, pngHeight);
        }

        private void OnLocalSpeechToTextCaptured(LocalSpeechToTextCaptureEvent speechToTextCaptureEvent)
        {
        }

        #region screenshot methods

        // source code: https://discussions.unity.com/t/applying-colors-to-textures-using-jobs-in-unity-5/757359/4
        JobHandle StartFlipJob(int width, int height, NativeArray<Color32> pixelsData)
        {
            FlipJob job = new FlipJob
            {
                width = width,
                height = height,
                colors = pixelsData
            };
            // Schedules one Execute per row index, so the rows 0 to height-1 are processed in
            // batches of four rows per worker unit.
            return job.Schedule(height, 4);
        }

        async Task<byte[]> EncodeToPNGAsync(NativeArray<Color32> array, GraphicsFormat format, uint width, uint height)
        {
            return await Task.Run(() =>
            {
                // The encoder returns a native byte array; ToArray copies it into a managed byte
                // array that outlives the job.
                return ImageConversion.EncodeNativeArrayToPNG(array, format, width, height).ToArray();
            });
        }

        public async Task SetTextureAsync(RenderTexture renderTexture, ScreenCaptureMode currentScreenCaptureMode)
        {
            Debug.Log("[NoteDevice::SetTextureAsync] Enter");
            int width        = renderTexture.width;
            int height       = renderTexture.height;
            var graphicsFormat = renderTexture.graphicsFormat;

            // Persistent allocation is needed because the buffer lives across several awaits and
            // frames; it is freed by the Dispose call after encoding.
            NativeArray<Color32> pixelsData = new NativeArray<Color32>(width * height, Allocator.Persistent);
            // The readback writes straight into pixelsData, and done is polled once per frame
            // instead of blocking the main thread.
            AsyncGPUReadbackRequest req = AsyncGPUReadback.RequestIntoNativeArray(ref pixelsData, renderTexture, 0);
            while (!req.done)
            {
                await Task.Yield();
            }

            // Only selfie captures are mirrored; other modes are encoded in the order the GPU
            // returned them.
            if ( currentScreenCaptureMode == ScreenCaptureMode.SelfieMode )
            {
                JobHandle flipJobHandle = StartFlipJob( width, height, pixelsData);
                // IsCompleted is polled to spread the wait across frames; Complete() then releases
                // the job's safety handle before the array is used again.
                while (!flipJobHandle.IsCompleted)
                {
                    await Task.Yield();
                }
                flipJobHandle.Complete();
            }
            Debug.Log("[NoteDevice::SetTextureAsync] Processing");
            // A later capture overwrites these fields, so the quota check and upload are handed this
            // capture's PNG as parameters.
            pngDataForUpload = await EncodeToPNGAsync(pixelsData, graphicsFormat, (uint)width, (uint)height);
            pngWidth = width;
            pngHeight = height;
            pixelsData.Dispose();
            Debug.Log("[NoteDevice::SetTextureAsync] Exit");
        }

        #region ShowPicture

        /// <summary>
        /// A new web service helper is created per query, and the PNG and its size travel through
        /// the callbacks as parameters.
        /// </summary>
        private void CheckStorageEnough(byte[] pngData, int width, int height)
        {
            VrMeetingWebServiceHelper webServiceHelper = new VrMeetingWebServiceHelper();
            webServiceHelper.GetUploadedSize(inData => OnGetUploadedSizeSucceed(inData, pngData, width, height), errorMessage => OnGetUploadedSizeFailed(errorMessage, pngData, width, height));
        }

        private void OnGetUploadedSizeSucceed(GetUploadedSizeResponseData inData, byte[] pngData, int width, int height)
        {
            Debug.Log("[NoteDevice::OnGetUploadedSizeSucceed] UploadedSize: " + inData.UploadedSize + " Bytes = " + (inData.UploadedSize/1024f/1024f) + " MB");
            Debug.Log("[NoteDevice::OnGetUploadedSizeSucceed] SizeLimit: " + inData.SizeLimit + " Bytes = " + (inData.SizeLimit/1024f/1024f) + " MB");
            Debug.Log("[NoteDevice::OnGetUploadedSizeSucceed] pngDataForUpload.Length: " + pngData.Length + " Bytes = " + (pngData.Length/1024f/1024f) + " MB" );

            // Example: 900 MB used plus a 3 MB PNG against a 1024 MB limit gives 903 MB, so the
            // image is uploaded; with 1023 MB used the sum exceeds the limit and the dialog opens.
            if (inData.UploadedSize + pngData.Length > inData.SizeLimit)
            {
                Debug.Log("[NoteDevice::OnGetUploadedSizeSucceed] Storage not enough.");

                string tempMsgL10nKey = "STRING_MessageMenu_Message_exceed_storage_limitation_Lite";

                // 1073741824 is 1024 cubed bytes, one GiB; a limit below that keeps the first
                // message key.
                if( inData.SizeLimit >= 1073741824L )
                {
                    tempMsgL10nKey = "STRING_MessageMenu_Message_exceed_storage_limitation_Pro";
                }

                // 5368709120 is five GiB; this check runs after the previous one, so a 6 GiB limit
                // ends on the Enterprise key and a 2 GiB limit stays on the Pro key.
                if( inData.SizeLimit >= 5368709120L )
                {
                    tempMsgL10nKey = "STRING_MessageMenu_Message_exceed_storage_limitation_Enterprise";
                }
                
                Debug.Log("[OnGetUploadedSizeSucceed] tempMsgL10nKey : " + tempMsgL10nKey);
                // The confirm callback only logs, so closing the dialog drops this capture.
                VRMeetingDialogManager.instance.OpenDialog(
                    "DialogOptionOk",
                    VRMeetingDialogManager.DialogPriority.Error,
                    VRMeetingDialogManager.DialogType.AltatroConfirm,
                    "STRING_MessageMenu_Title_exceed_storage_limitation",
                    tempMsgL10nKey,
                    "STRING_MessageMenu_Btn_OK",
                    "",
                    () =>
                    {
                        Debug.Log("[NoteDevice::OnErrorDialogConfirmed]");
                    });
            }
            else
            {
                UploadImageToServer(pngData, width, height);
            }
        }
        
        private void OnGetUploadedSizeFailed(string errorMessage, byte[] pngData, int width, int height)
        {
            Debug.LogError("[NoteDevice::OnGetUploadedSizeFailed]");
            // Example: failures one to four each retry; on the fifth failure the count reaches 5
            // and the upload goes ahead without a size check.
            getStorageInfoFailedCount++;
            if (getStorageInfoFailedCount < 5)
            {
                Debug.LogError("[NoteDevice::OnGetUploadedSizeFailed] Retry count: " + getStorageInfoFailedCount);
                CheckStorageEnough(pngData, width, height);
            }
            else
            {
                Debug.LogError("[NoteDevice::OnGetUploadedSizeFailed] Give up! Directly try uploading.");
                UploadImageToServer(pngData, width, height);
            }
        }

        private void UploadImageToServer(byte[] pngData, int width, int height)
        {
            Debug.Log("[NoteDevice::UploadImageToServer]");
            bool isPublicNote = false;
            // Adding 180 degrees of yaw makes the saved note face back toward this device's front
            // rather than away from it.
            var noteRot = this.transform.rotation.eulerAngles + new Vector3(0, 180f, 0);
            // Notes from screen captures are always saved as private, since isPublicNote is fixed
            // to false.
            EventBus.TriggerEvent( new ScreenCaptureNoteSaveEvent(pngData, width, height, isPublicNote, this.transform.position, Quaternion.Euler(noteRot) ) );
        }
        #endregion
        #endregion

        #region Notes management

        void OnCreateNoteMenuTriggered(CreateNoteMenuEvent inData)
        {
            LayoutHandler.CreateNewNoteObj(inData);
        }

        void GetPersonalNoteDataRequestError(string inStr)
        {
            Debug.LogError("[NoteDevice][GetPersonalNoteDataRequestError] Error : " + inStr);
        }
        #region Event Handlers.

        void OnCloseNoteMenuTriggered(CloseNoteMenuEvent inData)
        {
            // Both the event and its target object are required; a missing one is logged and
            // nothing is closed.
            if( inData == null || inData.targetGo == null )
            {
                Debug.LogError("Input data is null, no note will be closed.");
                return;
            }
            LayoutHandler.CloseNote( inData.targetGo );
        }

        void OnCloseCurrentNoteTriggered(CloseCurrentNoteEvent inData)
        {
            // Unlike the close-menu handler, no target object is supplied here.
            LayoutHandler.CloseNote( null );
        }

        void OnCloseMainMenuTriggered(CloseMainMenuEvent inData)
        {
        }

        void OnUpdatePublicNoteDataTriggered(UpdatePublicNoteEvent inData)
        {
        }

        void OnSavePublicNoteStateComplete()
        {
            VRMeetingMultiplayerManager.instance.SendPublicNoteMessage();
        }

        void OnBeingRequestedToUpdatePublicNotes(VRMeetingMultiplayerPublicNoteEvent inData)
        {
            // The sender lookup is used only to log the sender's name; senders who are not online
            // are ignored.
            User onlineUserOfSender = VRMeetingDataManager.instance.UsersData.GetOnlineUser(inData.senderPlayerId);
            if(onlineUserOfSender != null)
            {
                var onlineUserProfileOfSender = onlineUserOfSender.Profile;
                Debug.Log("[NoteDevice::OnBeingRequestedToUpdatePublicNotes] Public notes of " + onlineUserProfileOfSender.playerName + " changed.");
            }
        }

        void OnGetNoteStateResult(RequestRoomDataEvent inData)
        {
        }

        void OnGetNoteStateResultError(string inData)
        {
            Debug.LogError("[OnGetNoteStateResultError] ret: " + inData);
        }
        #endregion
        #endregion

        #region Note Recording method

        void OnOneNoteStartRecordingEvent(NoteStartRecordingEvent inData)
        {
            
        }

        void OnOneNoteStopRecordingEvent(NoteStopRecordingEvent inData)
        {
            // Stopping a recording is passed on to the layout handler, while the start event is
            // accepted and not acted on.
            LayoutHandler.NoteStopRecording(inData);
        }

        void OnSpecificNoteBeSelectedEvent(SpecificNoteBeSelectedEvent inData)
        {
            
        }

        void OnNoteDeviceDestroyed()
        {
        }
        #endregion

        void OnGetMainMenuTransform(RetrieveMainMenuEvent inData)
        {
            if(inData != null)
            {
                // A null event leaves any earlier stored transform in place.
                genieMainMenuTrans = inData.mainMenuTrans;
            }
        }

        [BurstCompile]
        private struct FlipJob : IJobParallelFor
        {
            /// <summary>
            /// Needed because Execute writes to many indices in its row, not only at its own index;
            /// rows never overlap, so parallel calls touch separate elements.
            /// </summary>
            [NativeDisableParallelForRestriction]
            public NativeArray<Color32> colors;
            public int width;
            public int height;

            public void Execute(int row)
            {
                // Pixels are stored row after row, so a row starts at row times width.
                int rowStart = row * width;
                // Swaps from both ends toward the middle; with width 5 it swaps pairs (0,4) and
                // (1,3) and leaves index 2 in place, which mirrors the row horizontally.
                for (int left = 0, right = width - 1; left < right; left++, right--)
                {
                    int leftIndex = rowStart + left;
                    int rightIndex = rowStart + right;
                    Color32 temp = colors[leftIndex];
                    colors[leftIndex] = colors[rightIndex];
                    colors[rightIndex] = temp;
                }
            }
        }
    }
}
