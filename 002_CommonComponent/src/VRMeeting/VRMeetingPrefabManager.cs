/*
 * Builds a loader policy from the serialized stage list, then starts one load coroutine per listed
 * stage, so the stages load side by side. IsLoaded lets callers poll a stage, as the app state
 * machine does for InitPrefab before its first state. The two prefab properties cast the policy's
 * asset for a stage to that stage's settings type.
 */
using System.Collections;
using UnityEngine;
using VRMeeting.InitPrefabs;
using VRMeeting.InMeetingPrefabs;

namespace VRMeeting
{
    /// <summary>
    /// Loads the prefab settings of every listed stage through VRMeetingPrefabLoaderPolicy on
    /// start, and hands out their prefab categories.
    /// </summary>
    public class VRMeetingPrefabManager : MonoBehaviour
    {
        /// <summary>
        /// Found in the scene on first use and cached; with none present it logs an error and
        /// returns null.
        /// </summary>
        public static VRMeetingPrefabManager instance
        {
            get
            {
                if (!prefabManager)
                {
                    prefabManager = FindObjectOfType(typeof(VRMeetingPrefabManager)) as VRMeetingPrefabManager;

                    if (!prefabManager)
                    {
                        Debug.LogError("There need to be one active VRMeetingPrefabManager script on a GameObject in your scene.");
                    }
                }
                return prefabManager;
            }
        }

        private static VRMeetingPrefabManager prefabManager;

        [SerializeField] private PrefabObjectInfo[] prefabObjectInfo = new PrefabObjectInfo[0];

        private VRMeetingPrefabLoaderPolicy loaderPolicy;

        public InitPrefabSettings InitPrefab
        {
            // as gives null when the stage's asset isn't an InitPrefabSettings.
            get { return loaderPolicy.GetPrefabAssets(PrefabSourceType.InitPrefab) as InitPrefabSettings; }
        }

        public NotePrefabsCategory NotePrefabsCategory
        {
            // If the asset isn't an InMeetingPrefabSettings, the cast gives null and reading
            // NotePrefabsCategory throws.
            get { return (loaderPolicy.GetPrefabAssets(PrefabSourceType.InMeetingPrefab) as InMeetingPrefabSettings).NotePrefabsCategory; }
        }

        void Awake()
        {
            // Made in Awake so the policy exists before any Start runs, including the state
            // machine's Start, which polls IsLoaded.
            loaderPolicy = new VRMeetingPrefabLoaderPolicy(prefabObjectInfo);
        }

        void Start()
        {
            foreach (var info in prefabObjectInfo)
            {
                StartCoroutine(LoadPrefabSource(info.sourceType));
            }
        }

        public bool IsLoaded(PrefabSourceType type)
        {
            return loaderPolicy.isLoaded(type);
        }

        private IEnumerator LoadPrefabSource(PrefabSourceType type)
        {
            // Yielding the policy's coroutine waits for that stage to finish loading before
            // logging it.
            yield return loaderPolicy.LoadPrefabSourceCoroutine(type);
            Debug.Log("[VRMeetingPrefabManager::LoadPrefabSource] " + type + " loaded");
        }
    }
}
