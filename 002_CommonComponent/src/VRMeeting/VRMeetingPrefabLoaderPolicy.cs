/*
 * Loads and caches one settings asset per prefab source type, from Resources or from Addressables
 * as the first PrefabObjectInfo entry with that sourceType says, and unloads it again. The
 * dictionary is the state shared by every method: LoadPrefabSourceCoroutine fills it once its load
 * finishes, isLoaded and GetPrefabAssets read it, and UnloadPrefabSource empties the entry so a
 * later load fetches the asset again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VRMeeting.CommonPrefabs;
using VRMeeting.InitPrefabs;
using VRMeeting.InMeetingPrefabs;
using VRMeeting.LobbyPrefabs;
using System.Linq;

namespace VRMeeting { 

	public class VRMeetingPrefabLoaderPolicy
	{
#region Get Variables
		/// <summary>
		/// Read with a first-match lookup by sourceType, so only the first entry for a type counts.
		/// </summary>
		private PrefabObjectInfo[] prefabObjectInfo;
		/// <summary>
		/// A key is written only after its load completes, so a type that is still loading reads as
		/// not loaded.
		/// </summary>
		private Dictionary<PrefabSourceType, object> loadedPrefabAssetPrefabLUT = new Dictionary<PrefabSourceType, object>();	// PrefabSourceType / 로드된 프리팹 에셋 프리팹 Hash Table
#endregion
		
		public VRMeetingPrefabLoaderPolicy(PrefabObjectInfo[] prefabObjectInfo)
		{
			this.prefabObjectInfo = prefabObjectInfo;
		}
		
		/// <summary>
		/// Returns the cached asset as object for the caller to cast to its settings type; null
		/// means the type is not loaded yet or was unloaded.
		/// </summary>
		public object GetPrefabAssets(PrefabSourceType type)
		{
            if (isLoaded(type))
            {
				return loadedPrefabAssetPrefabLUT[type];
            }
            else
            {
				return null;
            }
		}

		public bool isLoaded(PrefabSourceType type)
		{
			return loadedPrefabAssetPrefabLUT.ContainsKey(type);
		}

		/// <summary>
		/// Unloads through Resources.UnloadAsset whatever the load path was, and releases an
		/// addressable load through its reference; a type absent from the table is ignored.
		/// </summary>
		public void UnloadPrefabSource(PrefabSourceType type)
		{
			if (loadedPrefabAssetPrefabLUT.ContainsKey(type))
			{
                switch (type)
                {
					case PrefabSourceType.InitPrefab:
						Resources.UnloadAsset(loadedPrefabAssetPrefabLUT[type] as InitPrefabSettings);
						break;
					case PrefabSourceType.CommonPrefab:
						Resources.UnloadAsset(loadedPrefabAssetPrefabLUT[type] as CommonPrefabSettings);
						break;
					case PrefabSourceType.LobbyPrefab:
						Resources.UnloadAsset(loadedPrefabAssetPrefabLUT[type] as LobbyPrefabSettings);
						break;
					case PrefabSourceType.InMeetingPrefab:
						Resources.UnloadAsset(loadedPrefabAssetPrefabLUT[type] as InMeetingPrefabSettings);
						break;
				}
				// Found by the same first-match lookup the load used, so it releases the same
				// addressable reference.
				var loadSource = prefabObjectInfo.Where(s => s.sourceType == type).First();
				if (loadSource.loadingSetting == PrefabComponentLoading.FromAddressableAssets)
				{
					loadSource.prefabComponentAssets.ReleaseAsset();
				}
			    loadedPrefabAssetPrefabLUT.Remove(type);
			}
		}

		public IEnumerator LoadPrefabSourceCoroutine(PrefabSourceType type)
		{
			var loadSource = prefabObjectInfo.Where(s => s.sourceType == type).First();

			if( loadSource != null )
            {
                // A type already in the table is not loaded twice.
                if( loadedPrefabAssetPrefabLUT.ContainsKey(type) )
                {
					yield break;
                }

                switch (loadSource.loadingSetting)
                {
					case PrefabComponentLoading.FromResources:
                        {
							var resourcePath = loadSource.prefabComponentsResourcePath;

							// In-meeting settings load synchronously and go in with Add; the
							// ContainsKey check above keeps Add from meeting a duplicate key.
							if (type != PrefabSourceType.InMeetingPrefab)
							{
								var request = Resources.LoadAsync(resourcePath);

								yield return request;

								// If nothing exists at the path, request.asset is null and that
								// null is still stored, so isLoaded becomes true.
								loadedPrefabAssetPrefabLUT[type] = request.asset;
							}
							else
							{
								UnityEngine.Object inMeetingPrefabSettings = Resources.Load<UnityEngine.Object>(resourcePath);
								loadedPrefabAssetPrefabLUT.Add(type, inMeetingPrefabSettings); 
							}
							
						}
						break;
					case PrefabComponentLoading.FromAddressableAssets:
                        {
							var assetReference = loadSource.prefabComponentAssets;
							// Loaded as System.Object so the caller picks the concrete settings
							// type.
							var request = assetReference.LoadAssetAsync<System.Object>();

							yield return request;

							loadedPrefabAssetPrefabLUT[type] = request.Result;
						}
						break;
				}
			}
		}

	}
}
