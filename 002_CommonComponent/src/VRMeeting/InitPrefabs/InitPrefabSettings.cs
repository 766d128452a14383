/*
 * Holds start-up prefab references in two serializable nested classes. These appear as separate
 * foldouts in the asset's inspector.
 */
using System;
using UnityEngine;

namespace VRMeeting.InitPrefabs
{
    /// <summary>
    /// Prefabs of the start-up stage: menus and dynamic boards.
    /// </summary>
    public class InitPrefabSettings : ScriptableObject
    {
        public MenuPrefabsCategory MenuPrefabsCategory;
        public DynamicBoardCategory DynamicBoardCategory;
    }

    [Serializable]
    public class MenuPrefabsCategory
    {
        /// <summary>
        /// Two menu prefab variants: confirm-only, and confirm-or-cancel.
        /// </summary>
        public GameObject sranipalConfirmMessageMenuPrefab;
        public GameObject sranipalConfirmOrCancelMessageMenuPrefab;
    }

    [Serializable]
    public class DynamicBoardCategory
    {
        public GameObject commonMsgBoard;
    }
}
