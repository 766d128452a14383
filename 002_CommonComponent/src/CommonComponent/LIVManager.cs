/*
 * Turns LIV mixed-reality capture on and off for the VR camera rig. Awake finds or creates the LIV
 * component, keeps it disabled, and starts a coroutine that checks a setup request every frame.
 * Turning MR on, or a rebuilt camera rig while MR is on, only raises that request. The coroutine
 * then disables LIV, waits one frame, and re-enables it against the current HMD camera and rig
 * root. Turning MR off, or disabling this component, disables LIV immediately.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LIV.SDK.Unity;

namespace CommonComponent
{
    public class LIVManager : MonoBehaviour
    {
        private static LIVManager livManager = null;
        /// <summary>
        /// Looks up an existing instance in the scene on first use. It never creates one; when none
        /// is found it logs an error and returns null.
        /// </summary>
        public static LIVManager instance
        {
            get
            {
                if (!livManager)
                {
                    livManager = FindObjectOfType(typeof(LIVManager)) as LIVManager;

                    if (!livManager)
                    {
                        Debug.LogError("There need to be one active LIVManager script on a GameObject in your scene.");
                    }
                }
                return livManager;
            }
        }

        [SerializeField]
        private GameObject livObject;
        private LIV.SDK.Unity.LIV livCore;

        private bool enableMR;
        private bool needSetupLIV;
        private bool AppQuit;

        private Coroutine coroutineSetupLIVCore = null;

        public bool EnableMR
        {
            get=> this.enableMR;
            // Enabling is deferred to the SetupLIVCore coroutine, while disabling happens at once.
            set
            {
                enableMR = value;
                if (value)
                {
                    this.needSetupLIV = true;
                }
                else
                {
                    this.DisableLIV();
                }
            }
        }


        void Awake()
        {
            // The LIV component is resolved in this order: first an instance of the assigned
            // prefab parented under this object, then a LIV component already on this object, then
            // a newly added one.
            if (this.livCore == null && this.livObject)
            {
                GameObject livInstance = Instantiate(this.livObject, this.transform);
                livCore = livInstance.GetComponent<LIV.SDK.Unity.LIV>();
            }

            if (this.livCore == null)
            {
                this.livCore = this.GetComponent<LIV.SDK.Unity.LIV>();
            }

            if (this.livCore == null)
            {
                this.livCore = this.gameObject.AddComponent<LIV.SDK.Unity.LIV>();
            }

            // LIV stays off until EnableLIV has given it a camera and a tracked-space origin.
            this.livCore.enabled = false;

            this.coroutineSetupLIVCore = StartCoroutine(this.SetupLIVCore());

            // Register CameraRigBuiltEvent event
            EventBus.StartListeningEvent<CameraRigBuiltEvent>(OnCameraRigBuilt);
        }

        void OnDestroy()
        {
            EventBus.StopListeningEvent<CameraRigBuiltEvent>(OnCameraRigBuilt);

            // Setting this flag ends the SetupLIVCore loop if it is still running.
            this.AppQuit = true;

            if (this.coroutineSetupLIVCore != null)
            {
                StopCoroutine(this.coroutineSetupLIVCore);
                this.coroutineSetupLIVCore = null;
            }
        }

        void OnDisable()
        {
            this.DisableLIV();
        }

        private void OnCameraRigBuilt(CameraRigBuiltEvent cameraRigBuiltEvent)
        {
            // A rebuilt rig triggers a fresh setup, so LIV is pointed at the new rig's camera and
            // root.
            if (this.enableMR)
            {
                this.needSetupLIV = true;
            }
        }

        private IEnumerator SetupLIVCore()
        {
            while (!this.AppQuit)
            {
                if (this.needSetupLIV)
                {
                    Debug.Log("[LIVManager:SetupLIVCore] needSetupLIV");
                    this.DisableLIV();
                    // This is the one-frame gap between disabling and enabling. enableMR is read
                    // again afterwards, so if MR is switched off during the wait, LIV stays
                    // disabled.
                    yield return null;

                    if (this.enableMR)
                    {
                        this.EnableLIV();
                    }
                    // The flag is cleared only after the wait, so a request raised during that
                    // frame is absorbed by this pass instead of causing another.
                    this.needSetupLIV = false;
                }

                yield return null;
            }
        }

        private void EnableLIV()
        {
            if (this.livCore == null)
            {
                Debug.LogErrorFormat("[LIVManager:EnableLIV] LIV core script not found");
                return;
            }

            if (VRSystem.instance == null)
            {
                Debug.LogErrorFormat("[LIVManager:EnableLIV] VRSystem not found");
                return;
            }

            Debug.Log("[LIVManager:EnableLIV]");
            // Both the HMD camera and the rig root must be found, otherwise LIV stays disabled.
            // HMDCamera may already be assigned when the missing rig root causes the early return.
            if(VRSystem.instance.HmdManager!=null && VRSystem.instance.HmdManager.CameraEyeObj!=null)
            {
                this.livCore.HMDCamera = VRSystem.instance.HmdManager.CameraEyeObj.GetComponent<Camera>();
            }
            if (this.livCore.HMDCamera==null)
            {
                Debug.LogError("[LIVManager:EnableLIV] livCore.HMDCamera == null, can't enable");
                return;
            }

            if (VRSystem.instance.CameraRigRoot)
            {
                this.livCore.TrackedSpaceOrigin = VRSystem.instance.CameraRigRoot.transform;
            }
            if (VRSystem.instance.CameraRigRoot == null)
            {
                Debug.LogError("[LIVManager:EnableLIV] VRSystem.instance.CameraRigRoot == null, can't enable");
                return;
            }

            this.livCore.enabled = true;
        }

        private void DisableLIV()
        {
            if (this.livCore == null)
            {
                Debug.LogErrorFormat("[LIVManager:DisableLIV] LIV core script not found");
                return;
            }

            Debug.Log("[LIVManager:DisableLIV]");
            this.livCore.enabled = false;
            this.livCore.HMDCamera = null;
            this.livCore.TrackedSpaceOrigin = null;
        }

        private void Update()
        {
            // F4 toggles MR through the property, so it follows the same rules: enabling is
            // deferred and disabling is immediate.
            if(Input.GetKeyDown(KeyCode.F4))
            {
                this.EnableMR = !this.EnableMR;
            }
        }
    }
}
