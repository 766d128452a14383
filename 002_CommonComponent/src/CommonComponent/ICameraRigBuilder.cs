using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// Loads the platform's camera rig prefab and finds the head, eyes and controllers in it.
    /// </summary>
    public abstract class ICameraRigBuilder
    {
        const string HeightAdjusterObjectName = "HeightAdjuster";

        protected abstract string CameraRigPrefabPath { get; }

        protected GameObject cameraRigSpawnerObj;
        protected GameObject heightAdjusterObj;

        public GameObject CameraRigSpawnerObj
        {
            get { return cameraRigSpawnerObj; }
        }

        public abstract void FindVRObjects(out GameObject mainCameraHead, out GameObject[] mainCameraEyes, out GameObject leftController, out GameObject rightController);

        /// <summary>
        /// Instantiates the rig prefab and finds its height adjuster child.
        /// </summary>
        protected void SetCameraRigSpawnerObj()
        {
            GameObject prefab = Resources.Load<GameObject>(CameraRigPrefabPath);
            cameraRigSpawnerObj = Object.Instantiate(prefab);
            cameraRigSpawnerObj.name = prefab.name;
            heightAdjusterObj = cameraRigSpawnerObj.transform.Find(HeightAdjusterObjectName).gameObject;
        }
    }
}
