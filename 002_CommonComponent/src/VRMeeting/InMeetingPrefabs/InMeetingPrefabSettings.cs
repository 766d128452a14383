/*
 * A ScriptableObject asset that holds the meeting stage's prefabs, grouped in a serializable note
 * category with the text note prefab.
 */
using System;
using UnityEngine;

namespace VRMeeting.InMeetingPrefabs
{
    /// <summary>
    /// Prefabs of the meeting stage.
    /// </summary>
    public class InMeetingPrefabSettings : ScriptableObject
    {
        public NotePrefabsCategory NotePrefabsCategory;
    }

    [Serializable]
    public class NotePrefabsCategory
    {
        public GameObject textNotePrefab;
    }
}
