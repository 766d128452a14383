/*
 * Creates and tracks UI prefabs, keeping one live instance per prefab name. Prefabs come either
 * from an asset bundle in StreamingAssets or from Resources/UI. Each is instantiated under a
 * chosen parent with its local transform reset, and stored by name so repeated requests return the
 * same instance. CloseUi destroys an instance and forgets it, and OnDestroy unloads the bundle.
 * LoadUiAssetBundle has to run before any asset-bundle request, since those requests use the
 * loaded bundle directly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CommonComponent
{
    public class UiManager : ManagerComponent<UiManager>
    {
        [SerializeField]
        private Transform m_genericUiRoot;

        [SerializeField]
        private Transform m_vrKeyboardUiRoot;

        /// <summary>
        /// Keys are prefab names exactly as passed in, while bundle lookups use the lowercase name.
        /// Names that differ only in case therefore get separate entries.
        /// </summary>
        private Dictionary<string, GameObject> m_uiMap = new Dictionary<string, GameObject>();

        private const string UI_ASSET_BUNDLE_FILENAME = "/uiassets";
        private AssetBundle m_uiAssetBundle = null;

        public void LoadUiAssetBundle()
        {
            // The constant begins with a slash, so the path is the StreamingAssets folder plus
            // "/uiassets".
            string assetBundlePath = Application.streamingAssetsPath + UI_ASSET_BUNDLE_FILENAME;

            m_uiAssetBundle = AssetBundle.LoadFromFile(assetBundlePath);
            if (null == m_uiAssetBundle)
            {
                TBDebug.LogError("Fatal error! Unable to load UI asset bundle! Path : " + assetBundlePath);
            }
            else
            {
                TBDebug.Log("UI asset bundle loaded");
            }
        }


        private T CreateUiUnder<T>(string p_uiPrefabName, Transform p_trans, bool p_fromAssetBundle = true) 
            where T : Component
        {
            // An entry whose object has been destroyed is not returned; the new instance replaces it.
            if(m_uiMap.ContainsKey(p_uiPrefabName))
            {
                GameObject uiGameObject = m_uiMap[p_uiPrefabName];

                if(null != uiGameObject)
                {
                    // Returns the cached instance's T and creates no new instance. The result is
                    // null when the cached object has no T.
                    return uiGameObject.GetComponent<T>();
                }
            }

            if (p_fromAssetBundle)
            {
                // Asset names in the bundle are matched in lowercase.
                if (m_uiAssetBundle.Contains(p_uiPrefabName.ToLower()))
                {
                    Object obj = m_uiAssetBundle.LoadAsset(p_uiPrefabName.ToLower());
                    if (null != obj)
                    {
                        GameObject go = Object.Instantiate(obj, Vector3.zero, Quaternion.identity, p_trans) as GameObject;
                        if (null != go)
                        {
                            T script = go.GetComponent<T>();
                            if (null != script)
                            {
                                // Resets the local transform so the UI sits at its parent's origin
                                // with unit scale, whatever the prefab stored.
                                go.transform.localPosition = Vector3.zero;
                                go.transform.localScale = Vector3.one;
                                go.transform.localRotation = Quaternion.identity;
                                m_uiMap[p_uiPrefabName] = go;
                                return script;
                            }
                            // An instance that lacks T is discarded, and the call falls through to
                            // the error log and returns null.
                            Destroy(go);
                        }
                    }
                }
                else
                {
                    TBDebug.LogError("Unable to find ui prefab : " + p_uiPrefabName + " in asset bundle");
                }
            }
            else
            {
                Object obj = Resources.Load("UI/" + p_uiPrefabName);
                if (null != obj)
                {
                    GameObject go = Object.Instantiate(obj, Vector3.zero, Quaternion.identity, p_trans) as GameObject;
                    if (null != go)
                    {
                        // Unlike the bundle path, this branch caches and returns the instance even
                        // when it has no T, in which case the result is null.
                        T script = go.GetComponent<T>();
                        go.transform.localPosition = Vector3.zero;
                        go.transform.localScale = Vector3.one;
                        go.transform.localRotation = Quaternion.identity;
                        m_uiMap[p_uiPrefabName] = go;
                        return script;
                    }
                }
            }

            TBDebug.LogError("Unable to instantiate ui prefab : " + p_uiPrefabName);
            return null;
        }

        /// <summary>
        /// Parents the UI under the serialized generic root. ShowUiOnOther lets the caller pass any
        /// parent instead.
        /// </summary>
        public T ShowUiOnGenericLocation<T>(string p_uiPrefabName, bool p_fromAssetBundle = true) where T:Component
        {
            return this.CreateUiUnder<T>(p_uiPrefabName, m_genericUiRoot, p_fromAssetBundle);
        }

        public T ShowUiOnVrKeyboardLocation<T>(string p_uiPrefabName, bool p_fromAssetBundle = true) where T : Component
        {
            return this.CreateUiUnder<T>(p_uiPrefabName, m_vrKeyboardUiRoot, p_fromAssetBundle);
        }

        public T ShowUiOnOther<T>(Transform p_otherTrans,string p_uiPrefabName, bool p_fromAssetBundle = true) where T : Component
        {
            return this.CreateUiUnder<T>(p_uiPrefabName, p_otherTrans,p_fromAssetBundle);
        }

        public void CloseUi(string p_prefabName)
        {
            if(m_uiMap.ContainsKey(p_prefabName))
            {
                Destroy(m_uiMap[p_prefabName].gameObject);
                m_uiMap[p_prefabName] = null;

                // Removing the key lets the next Show call create a fresh instance.
                m_uiMap.Remove(p_prefabName);
            }
            else
            {
                TBDebug.LogError("Unable to find and close UI : " + p_prefabName);
            }
        }

        public void CloseUi(GameObject p_go)
        {
            string key = string.Empty;
            // Searches the map by value and closes the first matching entry. An object not created
            // through this manager is only logged.
            foreach(KeyValuePair<string, GameObject> pair in m_uiMap)
            {
                if(p_go == pair.Value)
                {
                    key = pair.Key;
                    break;
                }
            }

            if(!string.IsNullOrEmpty(key))
            {
                this.CloseUi(key);
            }
            else
            {
                TBDebug.LogError("Unable to find and close UI : " + p_go.name);
            }
        }

        private void OnDestroy()
        {
            if(null != m_uiAssetBundle)
            {
                // Unload(true) also unloads every asset loaded from the bundle, not just the
                // bundle itself.
                m_uiAssetBundle.Unload(true);
            }
        }
    }
}
