#if UNITY_EDITOR || UNITY_STANDALONE
using UnityEngine;
using UnityEngine.Rendering;
using Valve.VR;

namespace CommonComponent
{
    public class SteamVR2ExtCamController : MonoBehaviour
    {
        public bool undistorted = true;
        public bool cropped = true;

        public Material material;
        public Transform target;


        const string headCamTransformName = "Camera";
        private Transform headCamTrans;

        void OnEnable()
        {
            if (VRSystem.instance.CurrentHeadSetDevice == VRHeadSetDevice.Horus)
            {
                HVR.EHVRErrorCode error = HVR.EHVRErrorCode.None;
                HVR.HVRClass.Init(ref error, HVR.EHVRApplicationType.Scene);
                var source = HVR.HVR_TrackedCamera.Source(undistorted);
                source.Acquire();
                if (source.hasCamera == false)
                {
                    enabled = false;
                    return;
                }
            }
            else
            {
                var source = SteamVR_TrackedCamera.Source(undistorted);
                source.Acquire();
                if (source.hasCamera == false)
                {
                    enabled = false;
                    return;
                }
            }
        }

        void OnDisable()
        {
            material.mainTexture = null;
            if (VRSystem.instance.CurrentHeadSetDevice == VRHeadSetDevice.Horus)
            {
                var source = HVR.HVR_TrackedCamera.Source(undistorted);
                source.Release();
            }
            else
            {
                var source = SteamVR_TrackedCamera.Source(undistorted);
                source.Release();
            }
        }

        public void MoveTargetBack()
        {
            target.transform.SetParent(transform);
            headCamTrans = null;
        }

        void Update()
        {

            if (VRSystem.instance.CurrentHeadSetDevice == VRHeadSetDevice.Horus)
            {
                var source = HVR.HVR_TrackedCamera.Source(undistorted);
                Texture2D texture = source.texture;
                if (null == texture)
                {
                    return;
                }

                material.mainTexture = texture;
                material.mainTextureScale = new Vector2(0.5f, -1);
                material.mainTextureOffset = new Vector2(0.5f, 0);

                if (source.hasTracking)
                {
                    var p = source.transform;
                    target.localPosition = p.pos;
                    target.localRotation = p.rot;
                }
            }
            else
            {
                var source = SteamVR_TrackedCamera.Source(undistorted);
                Texture2D texture = source.texture;
                if (texture == null)
                {
                    return;
                }
                if (VRSystem.instance.CurrentHeadSetDevice == VRHeadSetDevice.VivePro || VRSystem.instance.CurrentHeadSetDevice == VRHeadSetDevice.VivePro2)
                {
                    material.mainTexture = texture;
                    material.mainTextureScale = new Vector2(1, -0.5f);
                    material.mainTextureOffset = Vector2.zero;
                }
                else
                {
                    material.mainTexture = texture;
                    float ar = material.mainTexture.width / (float)material.mainTexture.height;
                    if (cropped)
                    {
                        // Crop to center.
                        var rect = source.frameBounds;
                        material.mainTextureOffset = new Vector2(rect.uMin, rect.vMin);
                        float u = (rect.uMax - rect.uMin);
                        float v = (rect.vMax - rect.vMin);
                        material.mainTextureScale = new Vector2(u, v);
                        ar *= Mathf.Abs(u / v);
                    }
                    else
                    {
                        material.mainTextureOffset = Vector2.zero;
                        material.mainTextureScale = new Vector2(1, -1);
                    }

                    target.localScale = new Vector3(1, 1 / ar, 1);
                }

                if (source.hasTracking)
                {
                    if (null == headCamTrans) // not attach extrenal camera to head camera
                    {
                        var p = source.transform;
                        target.localPosition = p.pos;
                        target.localRotation = p.rot;
                    }
                }
                else
                {
                    if (null == headCamTrans)
                    {
                        Debug.Log("source.hasTracking is false, try to attach the external camera quad to head camera");
                        // find the head camera object
                        headCamTrans = transform.parent.Find(headCamTransformName);
                        if (null != headCamTrans) // attach the exertinal camera to head camera
                        {
                            target.transform.SetParent(headCamTrans);
                            target.localPosition = new Vector3(0, 0, 0.2f);
                            target.localRotation = Quaternion.identity;
                        }
                    }
                }
            }

        }
    }
}
#endif // UNITY_EDITOR || UNITY_STANDALONE
