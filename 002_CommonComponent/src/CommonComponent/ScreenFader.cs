/*
 * Post-processing effect that blends the camera image toward a fade color and an optional texture.
 * fadeRatio runs from 0 (plain screen) to 1 (fully faded). Two coroutines move it over
 * fadeOutDuration or fadeInDuration and invoke a completion callback at the end. OnRenderImage
 * passes the ratio, color and texture to a material built in Start from a hidden shader. Start
 * also picks a headset-dependent horizontal texture offset, which is shared through the static
 * TextureOffset.
 */
using UnityEngine;
using System;
using System.Collections;

namespace CommonComponent
{
    public class ScreenFader : MonoBehaviour
    {
        /// <summary>
        /// Shared by every ScreenFader. Once it is nonzero, it overrides the headset-based offset
        /// in each later Start.
        /// </summary>
        public static float TextureOffset;
        public Color fadeColor = Color.white;
        [Range(0.0f,10.0f)]
        public float fadeOutDuration = 3.0f;
        [Range(0.0f, 10.0f)]
        public float fadeInDuration = 3.0f;
        public Texture2D fadeTexture = null;
        public Action fadeToTextureCompleteFunc = null;
        public Action fadeToScreenCompleteFunc = null;

        [SerializeField]
        Shader screenFadeShader = null;

        Material screenFadeMaterial = null;

        /// <summary>
        /// 0 shows the unmodified screen and 1 the full fade.
        /// </summary>
        float fadeRatio = 0.0f;

        IEnumerator fadeToScreenCoroutine = null;

        private float uOffset;

        #region PublicFunction

        public void BeginFadeFromScreenToTexture()
        {
            // Time.time is captured here, so fade progress is measured from this call.
            StartCoroutine(FadeFromScreenToTexture(Time.time));
        }

        public void BeginFadeFromTextureToScreen()
        {
            // Only the most recent fade-in is tracked. Starting a new one stops the previous one,
            // so two fade-ins never drive fadeRatio at once.
            StopFadeFromTextureToScreen();
            fadeToScreenCoroutine = FadeFromTextureToScreen(Time.time);
            StartCoroutine(fadeToScreenCoroutine);
        }

        public void StopFadeFromTextureToScreen()
        {
            if (fadeToScreenCoroutine != null)
                StopCoroutine(fadeToScreenCoroutine);
        }

        #endregion

        #region Functions

        IEnumerator FadeFromScreenToTexture(float fadeStartTime)
        {
            while (true)
            {
                float t = Time.time - fadeStartTime;
                // With fadeOutDuration 3, the ratio is 0.5 after 1.5 seconds. A zero duration
                // jumps straight to 1.
                fadeRatio = fadeOutDuration == 0.0f ? 1 : t / fadeOutDuration;

                if (fadeRatio >= 1.0f)
                {
                    fadeRatio = 1.0f;

                    if (fadeToTextureCompleteFunc != null)
                    {
                        fadeToTextureCompleteFunc();
                    }

                    yield break;
                }

                // The ratio is updated once per frame, at the end of the frame.
                yield return new WaitForEndOfFrame();
            }
        }

        IEnumerator FadeFromTextureToScreen(float fadeStartTime)
        {
            while (true)
            {
                float t = Time.time - fadeStartTime;
                // Mirrors the fade-out: with fadeInDuration 3, the ratio is about 0.67 after 1
                // second. A zero duration jumps straight to 0.
                fadeRatio = fadeInDuration == 0.0f ? 0 : 1.0f - (t / fadeInDuration);

                if (fadeRatio <= 0.0f)
                {
                    fadeRatio = 0.0f;

                    if (fadeToScreenCompleteFunc != null)
                    {
                        fadeToScreenCompleteFunc();
                    }

                    yield break;
                }

                yield return new WaitForEndOfFrame();
            }
        }
        #endregion

        #region Unity Messages
        void Start()
        {
            // This lookup by name replaces the serialized shader field. If the shader is not
            // found, no material is made and OnRenderImage copies each frame unchanged.
            screenFadeShader = Shader.Find("Hidden/ScreenFadeInOutShader");

            if (screenFadeShader!= null)
            {
                screenFadeMaterial = new Material(screenFadeShader);
            }
            else
            {
                Debug.LogError("[ScreenFader::Start] The ScreenFade shader is not assigned");
            }

            // Selects a horizontal offset for the fade texture based on the headset. Headsets not
            // listed here get 0.
            switch(VRSystem.instance.CurrentHeadSetDevice)
            {
                case VRHeadSetDevice.Focus:
                    uOffset = 0.17f;
                    break;
                case VRHeadSetDevice.Sunrise:
                case VRHeadSetDevice.Sunrise15:
                    uOffset = 0.195f;
                    break;
                case VRHeadSetDevice.Eyra:
                    uOffset = 0.1f;
                    break;
                case VRHeadSetDevice.OculusQuest:
                    uOffset = 0.1f;
                    break;
                default:
                    uOffset = 0;
                    break;
            }

            // For cover all camera view
            if (TextureOffset != 0)
            {
                uOffset = TextureOffset;
            }

            // Publishing the chosen value makes every later fader reuse it.
            TextureOffset = uOffset;
        }
        void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            if (screenFadeMaterial == null)
            {
                Graphics.Blit(src, dst);
                return;
            }

            if (fadeRatio == 0.0f)
            {
                Graphics.Blit(src, dst);
            }
       
            if (fadeTexture != null)
            {
                screenFadeMaterial.SetTexture("_FadeTex", fadeTexture);

                uOffset = -1 * uOffset;
                screenFadeMaterial.SetTextureOffset("_FadeTex", new Vector2(uOffset, 0));
            }

            // The color and ratio are set every frame, so changes to fadeColor take effect
            // immediately.
            screenFadeMaterial.SetColor("_FadeColor", fadeColor);
            screenFadeMaterial.SetFloat("_FadeRatio", fadeRatio);

            Graphics.Blit(src, dst, screenFadeMaterial);
        }

        void OnDestroy()
        {
            if (screenFadeMaterial != null)
            {
                // The material was created in Start, so it is destroyed together with the
                // component.
                Destroy(screenFadeMaterial);
            }
        }

        #endregion

    }
}
