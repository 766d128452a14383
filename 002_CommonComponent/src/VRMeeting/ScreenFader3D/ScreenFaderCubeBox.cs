using CommonComponent;
using UnityEngine;

namespace VRMeeting.ScreenFader3D
{
    /// <summary>
    /// A box around the viewer's head whose inner faces show the logo while the scene is hidden.
    /// </summary>
    public class ScreenFaderCubeBox : MonoBehaviour
    {
        [SerializeField] private GameObject cubeBox;

        public void Show()
        {
            cubeBox.SetActive(true);
        }

        public void Hide()
        {
            cubeBox.SetActive(false);
        }

        /// <summary>
        /// Centres the box on the head camera, so the viewer stays inside it.
        /// </summary>
        public void UpdateToFollowCameraRig()
        {
            GameObject head = VRSystem.instance.HmdManager.CameraHeadObj;
            if (head != null)
            {
                transform.position = head.transform.position;
            }
        }
    }
}
