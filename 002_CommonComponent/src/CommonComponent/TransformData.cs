/*
 * Serializable snapshot of a position, rotation and scale, plus a timestamp. Neither constructor
 * sets timestamp, so it stays 0 until the caller assigns it.
 */
using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// Transform data class. Contains position, rotation and scale
    /// </summary>
    [System.Serializable]
    public class TransformData
    {
        public long timestamp;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;

        public TransformData()
        {
        }

        public TransformData(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
        }
    }

}
