/*
 * Implements the SteamVR side of the HMD manager. It reads whether the headset is worn from
 * OpenVR's activity level, and it drives an external front camera found under the head object's
 * parent. That camera shows a live "Quad" child and a "FadeOutQuad" child used for a fade-out
 * animation. SteamVR standby events toggle the head Camera through IsAllowEnableCamera, and the
 * headset model is detected once and cached. GetFrontCamRenderTexture and
 * FadeoutFrontCameraRenderer do not look up the camera themselves, so EnableFrontCamera or
 * DisableFrontCamera must have run first to cache it in extFrontCam.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using Valve.VR;

namespace CommonComponent
{

	public class SteamVR2HmdManager : IHMDManager
	{
		private SteamVR2ExtCamController extFrontCam;
		private Texture extFrontCamRenderTexture;
		/// <summary>
		/// Set and cleared only by the HMD standby event handlers, and read by IsAllowEnableCamera.
		/// </summary>
		private bool isStandby;

		/// <summary>
		/// Instance ID of the last head object seen. 0 means none, so a new head object always
		/// counts as a change.
		/// </summary>
		private int hmdInstanceId;

		public override bool IsWearingHeadset()
		{
			if (OpenVR.System == null)
				return false;
			EDeviceActivityLevel tempActivityLevel = OpenVR.System.GetTrackedDeviceActivityLevel(OpenVR.k_unTrackedDeviceIndex_Hmd);
			// Only the UserInteraction level counts as worn, so any other level, such as idle or
			// standby, returns false.
			return (tempActivityLevel == EDeviceActivityLevel.k_EDeviceActivityLevel_UserInteraction);
		}

		public override void EnableFrontCamera()
		{
			Debug.Log("[SteamVR2HmdManager][EnableFrontCamera]");
			if (null == cameraHeadObj)
			{
				Debug.LogError("Unable to find the head object");
				return;
			}
			if (null == extFrontCam)
			{
				// The search includes inactive objects because DisableFrontCamera deactivates the
				// camera's GameObject. The controller must sit under the head's parent.
				extFrontCam = cameraHeadObj.transform.parent.GetComponentInChildren<SteamVR2ExtCamController>(true);
			}
			if (null == extFrontCam)
			{
				Debug.LogError("Unable to find the external camera");
				return;
			}
			// Both switches are set because a fade-out disables the component and
			// DisableFrontCamera deactivates the GameObject.
			extFrontCam.enabled = true;
			extFrontCam.gameObject.SetActive(true);
			// A fade out leaves the live quad hidden and FadeOutQuad shown at 5x scale, so both
			// are put back here.
			Transform tempQuadTransform = extFrontCam.transform.Find("Quad");
			if (null != tempQuadTransform)
			{
				tempQuadTransform.gameObject.SetActive(true);
			}
			Transform tempFadeOutQuadTransform = extFrontCam.transform.Find("FadeOutQuad");
			if (null != tempFadeOutQuadTransform)
			{
				tempFadeOutQuadTransform.gameObject.SetActive(false);
				tempFadeOutQuadTransform.localScale = Vector3.one;
			}
		}

		public override void DisableFrontCamera()
		{
			Debug.Log("[SteamVR2HmdManager][DisableFrontCamera]");
			if (null == cameraHeadObj)
			{
				Debug.LogError("Unable to find the head object");
				return;
			}
			if (null == extFrontCam)
			{
				extFrontCam = cameraHeadObj.transform.parent.GetComponentInChildren<SteamVR2ExtCamController>(true);
			}
			if (null == extFrontCam)
			{
				Debug.LogError("Unable to find the external camera");
				return;
			}
			extFrontCam.MoveTargetBack();
			extFrontCam.gameObject.SetActive(false);
		}

		/// <summary>
		/// Waits delayTime seconds of scaled time and then runs the full DisableFrontCamera path.
		/// </summary>
		private System.Collections.IEnumerator DelayDisableFrontCamCoroutine(float delayTime)
		{
			Debug.Log("[SteamVR2HmdManager][DelayDisableFrontCamCoroutine]");
			yield return new WaitForSeconds(delayTime);

			DisableFrontCamera();
		}


		public override void FadeoutFrontCameraRenderer(CallbackDefs.VoidDelegate inCb = null)
		{
			MeshRenderer tempFadeOutRenderer;
			// The texture comes back null in exactly the two cases checked below, and both of
			// those return early. So the fade only runs with the camera's current texture.
			Texture tempRenderTexture = GetFrontCamRenderTexture();
			if (null == extFrontCam)
			{
				Debug.LogError("Unable to find the external camera");
				return;
			}

			if (!extFrontCam.isActiveAndEnabled)
			{
				Debug.LogError("The external camera is not enabled");
				return;
			}
			Transform tempQuadTransform = extFrontCam.transform.Find("Quad");
			if (null != tempQuadTransform)
			{
				// The live quad is hidden so that the fade quad, which shows the same texture,
				// takes its place on screen.
				tempQuadTransform.gameObject.SetActive(false);
			}

			Transform tempFadeOutQuadTransform = extFrontCam.transform.Find("FadeOutQuad");
			if (null != tempFadeOutQuadTransform)
			{
				tempFadeOutQuadTransform.gameObject.SetActive(true);

				tempFadeOutRenderer = tempFadeOutQuadTransform.GetComponent<MeshRenderer>();
				// Stops tweens that target the renderer and the transform before new ones start,
				// so repeated calls do not stack scale tweens.
				tempFadeOutRenderer.DOKill();
				tempFadeOutQuadTransform.DOKill();

				float tempAnimationDuration = 0.5f;
				tempFadeOutRenderer.material.mainTexture = tempRenderTexture;
				// Over 0.5 s the quad grows to 5x its scale while _TintColor alpha falls to 0.
				// Only the colour tween carries the completion callback.
				tempFadeOutQuadTransform.DOScale(new Vector3(5f, 5f, 5f), tempAnimationDuration);
				tempFadeOutRenderer.material.DOColor(new Color(1f, 1f, 1f, 0f), "_TintColor", tempAnimationDuration)
				.OnComplete(() =>
				{
					// Only the component is disabled. The GameObject stays active, with the quad
					// hidden and the fade quad at 5x, until EnableFrontCamera restores them.
					extFrontCam.enabled = false;
					if (inCb != null)
					{
						inCb();
					}
					// Resets alpha to 0.5 after the callback, so the next fade starts from
					// half-transparent white.
					tempFadeOutRenderer.material.SetColor("_TintColor", new Color(1f, 1f, 1f, 0.5f));
				});
			}
			else
			{
				// The callback still runs here, but not when the camera is missing or inactive,
				// because those cases return before reaching this point.
				Debug.LogError("Unable to find the fade out quad");
				if (inCb != null)
				{
					inCb();
				}
			}
		}

		public override Texture GetFrontCamRenderTexture()
		{
			if (null == extFrontCam)
			{
				Debug.LogError("Unable to find the external camera");
				return null;
			}

			if (!extFrontCam.isActiveAndEnabled)
			{
				Debug.LogError("The external camera is not enabled");
				return null;
			}

			return extFrontCam.material.mainTexture;
		}

		protected override void UpdateHmdData(GameObject cameraHeadObj)
		{
			// Camera state is re-applied only when a different head object appears, compared by
			// instance ID. A null head resets the ID, so the next head triggers again.
			if (cameraHeadObj != null)
			{
				int tempInstanceId = cameraHeadObj.GetInstanceID();
				if (tempInstanceId != hmdInstanceId)
				{
					hmdInstanceId = tempInstanceId;
					SetHeadCameraEnabled(this.IsAllowEnableCamera());
				}
			}
			else
			{
				hmdInstanceId = 0;
			}
		}

		protected override void UpdateHmdIndex()
		{
		}

		void OnEnable()
		{
			// Listeners are added in OnEnable and removed in OnDisable. This keeps the pair
			// balanced, so the handlers never run while this component is disabled.
			SteamVR_Events.System(EVREventType.VREvent_EnterStandbyMode).Listen(OnEnterStandbyMode);
			SteamVR_Events.System(EVREventType.VREvent_LeaveStandbyMode).Listen(OnLeaveStandbyMode);
		}

		void OnDisable()
		{
			SteamVR_Events.System(EVREventType.VREvent_EnterStandbyMode).Remove(OnEnterStandbyMode);
			SteamVR_Events.System(EVREventType.VREvent_LeaveStandbyMode).Remove(OnLeaveStandbyMode);
		}

		private void OnEnterStandbyMode(VREvent_t vrEvent)
		{
			Debug.Log("[SteamVR2HmdManager][OnEnterStandbyMode] deviceId:" + vrEvent.trackedDeviceIndex);
			// Ignores the event unless VRSystem reports SteamVR as the current platform.
			if(VRSystem.instance == null ||
				VRSystem.instance.CurrentPlatform != VRPlatform.SteamVR)
			{
				return;
			}
			// Only standby of the HMD itself matters, and events for controllers or trackers are
			// dropped.
			if(vrEvent.trackedDeviceIndex != OpenVR.k_unTrackedDeviceIndex_Hmd)
			{
				return;
			}
			isStandby = true;
			SetHeadCameraEnabled(this.IsAllowEnableCamera());
		}

		private void OnLeaveStandbyMode(VREvent_t vrEvent)
		{
			Debug.Log("[SteamVR2HmdManager][OnLeaveStandbyMode] deviceId:" + vrEvent.trackedDeviceIndex);
			if(VRSystem.instance == null ||
				VRSystem.instance.CurrentPlatform != VRPlatform.SteamVR)
			{
				return;
			}
			if(vrEvent.trackedDeviceIndex != OpenVR.k_unTrackedDeviceIndex_Hmd)
			{
				return;
			}
			isStandby = false;
			SetHeadCameraEnabled(this.IsAllowEnableCamera());
		}

		protected override bool IsAllowEnableCamera()
		{
			// In standby the camera stays on only if spectator view is active or the desktop menu
			// is deactive. For example, isStandby true with both flags false gives false, and the
			// head camera is disabled.
			return (!isStandby || IsSpectatorViewActive || IsDesktopMenuDeactive);
		}

		protected override void SetHeadCameraEnabled(bool value)
		{
			Debug.LogFormat("[SteamVR2HmdManager][SetHeadCameraEnabled] value:{0}, ({1},{2},{3})",
				value, isStandby, IsSpectatorViewActive, IsDesktopMenuDeactive);
			if (CameraHeadObj != null)
			{
				Camera tempCam = CameraHeadObj.GetComponent<Camera>();
				// Writes enabled only when it differs, so repeated calls with the same value
				// change nothing.
				if (tempCam != null && tempCam.enabled != value)
				{
					tempCam.enabled = value;
				}
			}
		}

		public override VRHeadSetDevice HeadsetDeviceType()
		{
			// NotDefined means the type is not yet detected or detection failed. A failed result
			// is retried on every call.
			if (this.headsetDevice == VRHeadSetDevice.NotDefined)
			{
				GetHeadSetDeviceType(out this.headsetDevice);
			}
			return this.headsetDevice;
		}

		private bool GetHeadSetDeviceType(out VRHeadSetDevice result)
		{
			// Both strings are lowercased so the Contains checks below match the lowercase
			// patterns regardless of case.
			string tempDeviceName = Valve.VR.SteamVR.instance.hmd_ModelNumber.ToLower();
			string tempTrackingMethod = Valve.VR.SteamVR.instance.hmd_TrackingSystemName.ToLower();
			Debug.Log("[SteamVR2HmdManager] Device model number: " + tempDeviceName);
			Debug.Log("[SteamVR2HmdManager] Device tracking method: " + tempTrackingMethod);

			// Order matters here. "vive pro 2" has no underscore, so it skips this test and
			// reaches the next check. The generic "vive" check must follow both Pro checks, and a
			// lighthouse-tracked "vive_cosmos" or "vive vbstreaming" ends up as Vive.
			if (tempDeviceName.Contains("vive 2.0") || tempDeviceName.Contains("vive_pro"))
			{
				if (tempTrackingMethod.Contains("lighthouse"))
				{
					result = VRHeadSetDevice.VivePro;
					return true;
				}
			}
			if (tempDeviceName.Contains("vive pro 2") && tempTrackingMethod.Contains("lighthouse"))
			{
				result = VRHeadSetDevice.VivePro2;
				return true;
			}
			if (tempDeviceName.Contains("vive") && tempTrackingMethod.Contains("lighthouse"))
			{
				result = VRHeadSetDevice.Vive;
				return true;
			}
			if (tempDeviceName.Contains("oculus"))
			{
				result = VRHeadSetDevice.Oculus;
				return true;
			}
			if (tempDeviceName.Contains("vive_cosmos"))
			{
				result = VRHeadSetDevice.Horus;
				return true;
			}
			if (tempDeviceName.Contains("index"))
			{
				result = VRHeadSetDevice.Index;
				return true;
			}
			if (tempDeviceName.Contains("vive vbstreaming"))
			{
				Debug.Log("[SteamVR2HmdManager] set RR Headset type as Sunrise");
				result = VRHeadSetDevice.Sunrise;
				return true;
			}
			// Any unrecognised non-empty model falls back to Vive and returns true. Only an empty
			// model name yields NotDefined and false.
			if (!string.IsNullOrEmpty(tempDeviceName))
			{
				Debug.LogError("[SteamVR2HmdManager] got unknown headset model: " + tempDeviceName);
				result = VRHeadSetDevice.Vive;
				return true;
			}
			result = VRHeadSetDevice.NotDefined;
			return false;
		}
	}
}
