/*
 * Reference-counts requests to cover the view and shows one of two coverings: a black fade made of
 * ScreenFader components added to each eye camera, or a logo cube box that follows the camera rig.
 * AddScreenFader and FadeFromTextureToScreen work in pairs: each add pushes its showLogo flag onto
 * showLogoStack and each remove pops one, so removes close requests in reverse order. A covering
 * is started when its count goes from zero to one and taken down when it returns to zero. Eye
 * cameras may not exist yet, so faders are attached by a coroutine that waits for them, and
 * removals arriving meanwhile wait for it. A CameraRigBuiltEvent re-attaches faders to the new
 * cameras and moves the cube box to the rig.
 */
using CommonComponent;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VRMeeting.ScreenFader3D;

namespace VRMeeting
{
    public class VRMeetingScreenFaderManager : MonoBehaviour
    {
        /// <summary>
        /// Finds the manager in the scene on first use and caches it; logs an error and returns
        /// null when none is active.
        /// </summary>
        public static VRMeetingScreenFaderManager instance
        {
            get
            {
                if (!screenFaderManager)
                {
                    screenFaderManager = FindObjectOfType(typeof(VRMeetingScreenFaderManager)) as VRMeetingScreenFaderManager;

                    if (!screenFaderManager)
                    {
                        Debug.LogError("There need to be one active VRMeetingScreenFaderManager script on a GameObject in your scene.");
                    }
                }
                return screenFaderManager;
            }
        }

        private static VRMeetingScreenFaderManager screenFaderManager;

        [SerializeField] private GameObject logoCubeboxPrefab;
        [SerializeField] private GameObject blackCubeboxPrefab;

        /// <summary>
        /// Created from logoCubeboxPrefab the first time the logo is shown, parented to this
        /// manager, and reused after that.
        /// </summary>
        private GameObject screenFaderCubeboxObject;
        private ScreenFaderCubeBox screenFaderCubeBox;

        /// <summary>
        /// ScreenFader components currently on the eye cameras; emptied once they are told to fade
        /// back or are destroyed.
        /// </summary>
        private List<ScreenFader> faders = new List<ScreenFader>();
        /// <summary>
        /// showLogo flag of each open request, newest on top, so a remove knows which counter to
        /// decrement.
        /// </summary>
        private Stack<bool> showLogoStack = new Stack<bool>();
        /// <summary>
        /// Total open requests; stays equal to cameraScreenFaderCount plus cubeBoxScreenFaderCount
        /// because every add and remove changes both sides together.
        /// </summary>
        private int screenFaderCount;
        public int ScreenFaderCount => screenFaderCount;

        /// <summary>
        /// Last fade-in duration passed to AddScreenFader, reused when faders are rebuilt after a
        /// camera rig change.
        /// </summary>
        private float fadeInDuration;
        /// <summary>
        /// Non-null while the attach coroutine runs; the coroutine sets it back to null when it
        /// finishes.
        /// </summary>
        private IEnumerator addScreenFaderCoroutine;
        private IEnumerator removeScreenFaderCoroutine;
        /// <summary>
        /// Callbacks of requests that arrived while the attach coroutine was still waiting; all
        /// fire together when it finishes.
        /// </summary>
        private Action onScreenFaderAddedCallbacks;
        private int cameraScreenFaderCount;
        private int cubeBoxScreenFaderCount;

        public bool IsPortalCalledFader = false;

        void Awake()
        {
            blackCubeboxPrefab = null;
        }

        void OnEnable()
        {
            EventBus.StartListeningEvent<CameraRigBuiltEvent>(OnCameraRigBuilt);
        }

        void OnDisable()
        {
            EventBus.StopListeningEvent<CameraRigBuiltEvent>(OnCameraRigBuilt);
        }

        /// <summary>
        /// Moves the cube box after this frame's Update calls so it keeps up with the camera rig.
        /// </summary>
        private void LateUpdate()
        {
            if (screenFaderCubeBox != null)
            {
                screenFaderCubeBox.UpdateToFollowCameraRig();
            }
        }

        private void ShowLogoCube()
        {
            Debug.Log("[VRMeetingScreenFaderManager::ShowLogoCube]");
            if (screenFaderCubeboxObject == null)
            {
                screenFaderCubeboxObject = Instantiate(logoCubeboxPrefab);
                screenFaderCubeboxObject.transform.SetParent(transform);

                screenFaderCubeBox = screenFaderCubeboxObject.GetComponent<ScreenFaderCubeBox>();
            }

            if (screenFaderCubeBox != null)
            {
                screenFaderCubeBox.Show();
            }
        }

        private void HideLogoCube()
        {
            Debug.Log("[VRMeetingScreenFaderManager::HideLogoCube]");
            if (screenFaderCubeBox != null)
            {
                screenFaderCubeBox.Hide();
            }
        }

        /// <summary>
        /// True once every eye camera slot is filled; with zero slots the loop never runs and the
        /// result is true.
        /// </summary>
        private bool CheckAllCamerasCreated()
        {
            for (int i = 0; i < VRSystem.instance.HmdManager.CameraEyeObjs.Length; i++)
            {
                if (VRSystem.instance.HmdManager.CameraEyeObjs[i] == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The fade-out or logo cube is started only by the first open request of its kind; later
        /// requests just bump the counters and keep the device awake.
        /// </summary>
        public void AddScreenFader(UnityEngine.Object caller, float fadeOutDuration, float fadeInDuration, bool showLogo = false, System.Action onScreenFaderAddedCallback = null)
        {
            // Counters rise before any branch, so even a request that returns early must be
            // matched by one FadeFromTextureToScreen call.
            screenFaderCount++;
            showLogoStack.Push(showLogo);
            if (showLogo)
            {
                cubeBoxScreenFaderCount++;
            }
            else
            {
                cameraScreenFaderCount++;
            }

            Debug.Log("[VRMeetingScreenFaderManager::AddScreenFader] screenFaderCount: " + screenFaderCount.ToString() + ", cubeBoxScreenFaderCount: " + cubeBoxScreenFaderCount.ToString() + ", cameraScreenFaderCount: " + cameraScreenFaderCount.ToString() + ", caller: " + caller);
            this.fadeInDuration = fadeInDuration;

            // Example: one camera request is open (total 1, camera 1); a logo request makes total
            // 2 and cube 1, so the cube is shown and the method returns. A second camera request
            // (camera 2) also returns, only queuing or firing its callback.
            if (screenFaderCount > 1)
            {
                Debug.Log("[VRMeetingScreenFaderManager::AddScreenFader] make the screen sleep to NeverSleep");
                Screen.sleepTimeout = SleepTimeout.NeverSleep;

                // The first logo request beside open camera requests shows the cube box; the first
                // camera request beside open logo requests goes on below to add its faders.
                if (showLogo && cubeBoxScreenFaderCount == 1)
                {
                    ShowLogoCube();
                }
                if (showLogo || cameraScreenFaderCount > 1)
                {
                    // While the attach coroutine is still waiting, the callback is queued to fire
                    // with the others; otherwise the covering is already up and the callback fires
                    // now.
                    if (addScreenFaderCoroutine != null)
                    {
                        onScreenFaderAddedCallbacks += onScreenFaderAddedCallback;
                    }
                    else
                    {
                        onScreenFaderAddedCallback?.Invoke();
                    }
                    
                    return;
                }
            }
            else if (screenFaderCount < 1)
            {
                Debug.Log("[VRMeetingScreenFaderManager::AddScreenFader] make the screen sleep to SystemSetting");
                Screen.sleepTimeout = SleepTimeout.SystemSetting;

                Debug.LogError("[VRMeetingScreenFaderManager::AddScreenFader] screenFaderCount number is incorrect: " + screenFaderCount.ToString() + ", caller: " + caller);
                return; 
            }

            // Reached by the first request overall, or the first camera request while logo
            // requests are open. A running attach is stopped and its queued callbacks move into
            // the new one, and a pending deferred removal is cancelled so it cannot take down this
            // new covering.
            if (addScreenFaderCoroutine != null)
            {
                onScreenFaderAddedCallback += onScreenFaderAddedCallbacks;
                StopCoroutine(addScreenFaderCoroutine);
            }
            if (removeScreenFaderCoroutine != null)
            {
                StopCoroutine(removeScreenFaderCoroutine);
            }

            addScreenFaderCoroutine = WaitCamerasAndAddScreenFaderCoroutine(fadeOutDuration, fadeInDuration, showLogo, onScreenFaderAddedCallback);
            StartCoroutine(addScreenFaderCoroutine);
        }

        /// <summary>
        /// Lets a coroutine wait for the covering. Camera requests go through AddScreenFader and
        /// yield each frame until its callback fires; logo requests do their own counting and show
        /// the cube at once, without changing the sleep timeout or the attach coroutine.
        /// </summary>
        public IEnumerator AddScreenFaderCoroutine(UnityEngine.Object caller, float fadeOutDuration, float fadeInDuration, bool showLogo = false)
        {
            if (!showLogo)
            {
                bool isScreenFaderAdded = false;

                AddScreenFader(caller, fadeOutDuration, fadeInDuration, showLogo, () =>
                {
                    isScreenFaderAdded = true;
                });

                while(!isScreenFaderAdded)
                {
                    yield return null;
                }
            }
            else
            {
                screenFaderCount++;
                showLogoStack.Push(showLogo);
                if (showLogo)
                {
                    cubeBoxScreenFaderCount++;
                }
                else
                {
                    cameraScreenFaderCount++;
                }

                Debug.Log("[VRMeetingScreenFaderManager::AddScreenFaderCoroutine] screenFaderCount: " + screenFaderCount.ToString() + ", cubeBoxScreenFaderCount: " + cubeBoxScreenFaderCount.ToString() + ", cameraScreenFaderCount: " + cameraScreenFaderCount.ToString() + ", caller: " + caller);

                ShowLogoCube();

                yield break;
            }
        }

        /// <summary>
        /// Replaces any queued callbacks with the argument, so callers must merge the old ones into
        /// it first, as AddScreenFader and OnCameraRigBuilt do.
        /// </summary>
        private IEnumerator WaitCamerasAndAddScreenFaderCoroutine(float fadeOutDuration, float fadeInDuration, bool showLogo = false, System.Action onScreenFaderAddedCallback = null)
        {
            onScreenFaderAddedCallbacks = onScreenFaderAddedCallback;

            if (!showLogo)
            {
                // Old faders are destroyed first so a rebuilt rig or a restarted attach leaves
                // none behind.
                if (faders.Count > 0)
                {
                    ClearFaders();
                }

                while (!CheckAllCamerasCreated())
                {
                    Debug.Log("[VRMeetingScreenFaderManager::WaitCamerasAndAddScreenFaderCoroutine] While wait");
                    yield return null;
                }

                for (int i = 0; i < VRSystem.instance.HmdManager.CameraEyeObjs.Length; i++)
                {
                    Debug.Log("[VRMeetingScreenFaderManager::WaitCamerasAndAddScreenFaderCoroutine] Add ScreenFader " + VRSystem.instance.HmdManager.CameraEyeObjs[i].name);
                    var fader = VRSystem.instance.HmdManager.CameraEyeObjs[i].AddComponent<ScreenFader>();

                    if (showLogo)
                    {
                        fader.fadeTexture = Resources.Load("LoadingSkybox/LoadingScreen") as Texture2D;
                        fader.fadeColor = Color.white;
                    }
                    else
                    {
                        fader.fadeColor = Color.black;
                    }
                    fader.fadeOutDuration = fadeOutDuration;
                    fader.fadeInDuration = fadeInDuration;

                    // Starts fading each camera from the scene to its color over fadeOutDuration;
                    // OnCameraRigBuilt passes 0 for that duration.
                    fader.BeginFadeFromScreenToTexture();

                    faders.Add(fader);
                }
            }
            else
            {
                ShowLogoCube();
            }
            
            // Clearing the field after the callbacks tells RemoveScreenFaderCoroutine, which polls
            // it, that attaching is done.
            onScreenFaderAddedCallbacks?.Invoke();

            addScreenFaderCoroutine = null;

            yield break;
        }

        /// <summary>
        /// Closes the newest open request. Example: camera then logo open (camera 1, cube 1); the
        /// first call pops true, cube drops to 0 while camera stays 1, so the cube is hidden; the
        /// second call pops false, camera drops to 0, and the cameras fade back in.
        /// </summary>
        public void FadeFromTextureToScreen(UnityEngine.Object caller)
        {
            screenFaderCount--;

            Debug.Log("[VRMeetingScreenFaderManager::FadeFromTextureToScreen] screenFaderCount: " + screenFaderCount.ToString() + ", caller: " + caller);

            if (screenFaderCount <= 0)
            {
                Debug.Log("[VRMeetingScreenFaderManager::FadeFromTextureToScreen] make the screen sleep to SystemSetting");
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
            }

            // Extra removes are clamped: all counters and the stack reset so the next add starts
            // from zero.
            if (screenFaderCount < 0)
            {
                Debug.LogError("[VRMeetingScreenFaderManager::FadeFromTextureToScreen] screenFaderCount number is incorrect: " + screenFaderCount.ToString() + ", caller: " + caller + ", force number to 0.");
                screenFaderCount = 0;

                cameraScreenFaderCount = 0;
                cubeBoxScreenFaderCount = 0;
                
                showLogoStack.Clear();

                return;
            }

            var showLogo = showLogoStack.Pop();
            if (showLogo)
            {
                cubeBoxScreenFaderCount--;
            }
            else
            {
                cameraScreenFaderCount--;
            }
            Debug.Log("[VRMeetingScreenFaderManager::FadeFromTextureToScreen] cubeBoxScreenFaderCount: " + cubeBoxScreenFaderCount.ToString() + ", cameraScreenFaderCount: " + cameraScreenFaderCount.ToString());

            // Neither count reached zero, so both coverings stay.
            if (cubeBoxScreenFaderCount > 0 && cameraScreenFaderCount > 0)
            {
                return;
            }
            else if( cameraScreenFaderCount == 0 && !showLogo)
            {
                // While faders are still being attached, removal waits for that coroutine so it
                // does not run before those faders exist.
                if ( addScreenFaderCoroutine != null )
                {
                    removeScreenFaderCoroutine = RemoveScreenFaderCoroutine(showLogo);
                    StartCoroutine(removeScreenFaderCoroutine);
                }
                else
                {
                    FadeFromTextureToScreenImmediate();
                }
            }
            else if (cubeBoxScreenFaderCount == 0 && showLogo)
            {
                HideLogoCube();
            }
        }

        /// <summary>
        /// Polls each frame until the attach coroutine clears its field, then takes down the
        /// covering of the given kind.
        /// </summary>
        private IEnumerator RemoveScreenFaderCoroutine(bool showLogo)
        {
            while (addScreenFaderCoroutine != null)
            {
                yield return null;
            }

            if (!showLogo)
            {
                FadeFromTextureToScreenImmediate();
            }
            else
            {
                HideLogoCube();
            }

            removeScreenFaderCoroutine = null;
        }

        /// <summary>
        /// Each fader fades back to the scene and, on completion, stops and is destroyed
        /// fadeInDuration + 1 seconds later; the list is emptied at once, so the next add builds
        /// fresh faders instead of reusing these.
        /// </summary>
        private void FadeFromTextureToScreenImmediate()
        {
            if (addScreenFaderCoroutine != null)
            {
                StopCoroutine(addScreenFaderCoroutine);
                addScreenFaderCoroutine = null;
            }

            if (faders != null)
            {
                foreach (var fader in faders)
                {
                    if (fader != null)
                    {
                        fader.fadeToScreenCompleteFunc += () =>
                        {
                            fader.StopFadeFromTextureToScreen();
                            Destroy(fader, fader.fadeInDuration + 1f);
                        };
                        fader.BeginFadeFromTextureToScreen();
                    }
                }
                faders.Clear();
            }
        }

        /// <summary>
        /// Destroys the faders at once, with no fade back.
        /// </summary>
        public void ClearFaders()
        {
            foreach (var fader in faders)
            {
                Destroy(fader);
            }
            faders.Clear();
        }

        private void OnCameraRigBuilt(CameraRigBuiltEvent eventArg)
        {
            // Any open camera request means faders must be rebuilt on the new cameras.
            bool isFaderRemaining = false;
            foreach (bool showLogo in showLogoStack)
            {
                if (!showLogo)
                {
                    isFaderRemaining = true;
                }
            }
            if (isFaderRemaining && screenFaderCount > 0)
            {
                // The restarted coroutine takes over the callbacks still waiting for cameras.
                System.Action tempWaitingCallbacks = null;
                if (addScreenFaderCoroutine != null)
                {
                    tempWaitingCallbacks = onScreenFaderAddedCallbacks;
                    StopCoroutine(addScreenFaderCoroutine);
                }

                addScreenFaderCoroutine = WaitCamerasAndAddScreenFaderCoroutine(0, fadeInDuration, false, tempWaitingCallbacks);
                StartCoroutine(addScreenFaderCoroutine);
            }

            // Snaps the cube box to the new rig root's pose; LateUpdate then calls its follow
            // update every frame.
            if (screenFaderCubeboxObject != null)
            {
                screenFaderCubeboxObject.transform.position = VRSystem.instance.CameraRigRoot.transform.position;
                screenFaderCubeboxObject.transform.rotation = VRSystem.instance.CameraRigRoot.transform.rotation;
            }
        }
    }
}
