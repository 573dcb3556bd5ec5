/*
 * Applies display settings: graphic quality levels with their post-processing profile, screen
 * resolution with a lower bound, window mode, and frame rate limits. One instance registers itself
 * in Awake so the static wrappers can reach it, and it finds the scene's global Volume. In Start
 * it applies the stored quality level and frame rate. Quality and window mode changes are written
 * back to CurrentSettings, while resolution and frame rate changes only affect the running game.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace SelviNia.Settings
{
    public class GraphicSettings : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; the static wrappers call through it, and only ApplyTargetFpsStatic returns
        /// early when it is unset.
        /// </summary>
        private static GraphicSettings _graphicSettings = null;

        [SerializeField] private GraphicQualities qualitySettings;

        /// <summary>
        /// Found once in Awake; if the scene has no Volume, quality changes skip the
        /// post-processing swap.
        /// </summary>
        private Volume globalVolume;

        /// <summary>
        /// Lower bounds that ChangeResolution applies to each side.
        /// </summary>
        public static int minResolutionWith = 1280;
        public static int minResolutionHeight = 720;

        private void Awake()
        {
            _graphicSettings = this;

            if (globalVolume == null)
            {
                globalVolume = GameObject.FindObjectOfType<Volume>();
            }

            _graphicSettings = this;
        }

        private void Start()
        {
            // Start runs after every Awake, so the Volume lookup above has already happened.
            SetCurrentQuality(CurrentSettings.ReadCurrentGraphicQuality());
            ApplyTargetFps();
        }

        /// <summary>
        /// Changes the current resolution with resolution.
        /// </summary>
        public static void ChangeResolutionStatic(Resolution resolution)
        {
            _graphicSettings.ChangeResolution(resolution);
        }

        /// <summary>
        /// Changes the current resolution with resolution.
        /// </summary>
        public void ChangeResolution(Resolution resolution)
        {
            // Each side is raised to its minimum on its own: 1024x600 becomes 1280x720, 1920x1080
            // stays, and 1024x1080 becomes 1280x1080. The current full screen mode is kept.
            int width = Mathf.Max(resolution.width, minResolutionWith);
            int height = Mathf.Max(resolution.height, minResolutionHeight);
            Screen.SetResolution(width, height, Screen.fullScreenMode);
            ApplyTargetFps();
        }

        /// <summary>
        /// Sets the current graphic quality.
        /// </summary>
        public static void SetCurrentQualityStatic(int qualityLevel)
        {
            _graphicSettings.SetCurrentQuality(qualityLevel);
        }

        /// <summary>
        /// Sets the current graphic quality.
        /// </summary>
        public void SetCurrentQuality(int qualityLevel)
        {
            // Maps the level number to its quality entry, then uses the object overload so both
            // paths store and apply the quality the same way.
            GraphicQuality graphicQuality = qualitySettings.GetQualityLevel(qualityLevel);
            SetCurrentQuality(graphicQuality);
        }

        /// <summary>
        /// Sets the current graphic quality.
        /// </summary>
        public static void SetCurrentQualityStatic(GraphicQuality quality)
        {
            _graphicSettings.SetCurrentQuality(quality);
        }

        /// <summary>
        /// Sets the current graphic quality.
        /// </summary>
        public void SetCurrentQuality(GraphicQuality quality)
        {
            // The level is stored first, then applied to the quality settings and to the matching
            // post-processing profile.
            CurrentSettings.SetGraphicQuality(quality.qualityLevel);
            qualitySettings.SetCurrentQuality(quality);
            AdaptPostProcessing(quality);
        }

        public static void SetCurrentWindowModeStatic(FullScreenMode fullScreenMode)
        {
            _graphicSettings.SetCurrentWindowMode(fullScreenMode);
        }

        public void SetCurrentWindowMode(FullScreenMode fullScreenMode)
        {
            CurrentSettings.SetWindowMode(fullScreenMode);
            // The mode is stored in the settings and applied to the screen at once; the resolution
            // is left as it is.
            Screen.fullScreenMode = fullScreenMode;
        }

        /// <summary>
        /// Adapts the post processing volume with given quality.
        /// </summary>
        public static void AdaptPostProcessingStatic(GraphicQuality quality)
        {
            _graphicSettings.AdaptPostProcessing(quality);
        }

        /// <summary>
        /// Adapts the post processing volume with given quality.
        /// </summary>
        public void AdaptPostProcessing(GraphicQuality quality)
        {
            if (globalVolume != null)
            {
                // Replaces the whole profile, so each quality entry brings its own post-processing
                // set.
                globalVolume.profile = quality.ppVolume;
            }
        }

        /// <summary>
        /// Applies the target fps considering current settings and background.
        /// </summary>
        public static void ApplyTargetFpsStatic(bool background = false)
        {
            if(_graphicSettings == null)
            {
                return;
            }
            _graphicSettings.ApplyTargetFps(background);
        }

        /// <summary>
        /// Applies the target fps considering current settings and background.
        /// </summary>
        public void ApplyTargetFps(bool background = false)
        {
            // In the background the separate limit is used only when its toggle is on; with the
            // toggle off nothing changes and the previous limit stays in effect.
            if (background && CurrentSettings.ReadCurrentBackgroundFpsToggledAsBoolean())
            {
                SetTargetFrameRate(CurrentSettings.ReadCurrentBackgroundFpsValue(), false);
            }
            else if (!background)
            {
                // In the foreground a fixed limit turns vertical sync off; otherwise the limit is
                // -1, the platform default, and vertical sync follows its own setting.
                if (CurrentSettings.ReadCurrentTargetFpsToggledAsBoolean())
                {
                    SetTargetFrameRate(CurrentSettings.ReadCurrentTargetFpsValue(), false);
                }
                else
                {
                    bool vsync = CurrentSettings.ReadVSyncToggledAsBoolean();
                    SetTargetFrameRate(-1, vsync);
                }
            }
        }

        private void SetTargetFrameRate(int frames, bool vsync)
        {
            // Unity ignores targetFrameRate on desktop while vSyncCount is nonzero, which is why a
            // fixed limit always passes false here.
            QualitySettings.vSyncCount = vsync ? 1 : 0;
            Application.targetFrameRate = frames;
        }
    }
}
