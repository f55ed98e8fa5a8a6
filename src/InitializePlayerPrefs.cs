/*
 * Seeds PlayerPrefs with defaults from an ApplicationSettings asset, writing a key only when it is
 * absent so values the user already saved are kept.
 */
using UnityEngine;

namespace VirtualGreenPlanner
{
    public class InitializePlayerPrefs : MonoBehaviour
    {
        public ApplicationSettings applicationSettings;

        /// <summary>
        /// Awake runs before the Start methods of the scene's scripts, so those Start methods find
        /// every key present.
        /// </summary>
        void Awake()
        {
            if (!PlayerPrefs.HasKey("TutorialMode"))
            {
                // Booleans are stored as ints, 1 for true and 0 for false, since PlayerPrefs has
                // no bool type.
                PlayerPrefs.SetInt("TutorialMode", applicationSettings.TutorialMode ? 1 : 0);
            }

            // Each speed is copied as a float; on a later run HasKey is true and whatever value is
            // stored then is left untouched.
            if (!PlayerPrefs.HasKey("MousePanSpeed"))
            {
                PlayerPrefs.SetFloat("MousePanSpeed", applicationSettings.MousePanSpeed);
            }

            if (!PlayerPrefs.HasKey("KeyboardPanSpeed"))
            {
                PlayerPrefs.SetFloat("KeyboardPanSpeed", applicationSettings.KeyboardPanSpeed);
            }

            if (!PlayerPrefs.HasKey("MouseRotateSpeed"))
            {
                PlayerPrefs.SetFloat("MouseRotateSpeed", applicationSettings.MouseRotateSpeed);
            }

            if (!PlayerPrefs.HasKey("InvertMouseRotate"))
            {
                PlayerPrefs.SetInt("InvertMouseRotate", applicationSettings.InvertMouseRotate ? 1 : 0);
            }

            if (!PlayerPrefs.HasKey("KeyboardRotateSpeed"))
            {
                PlayerPrefs.SetFloat("KeyboardRotateSpeed", applicationSettings.KeyboardRotateSpeed);
            }

            if (!PlayerPrefs.HasKey("MouseZoomSpeed"))
            {
                PlayerPrefs.SetFloat("MouseZoomSpeed", applicationSettings.MouseZoomSpeed);
            }

            if (!PlayerPrefs.HasKey("KeyboardZoomSpeed"))
            {
                PlayerPrefs.SetFloat("KeyboardZoomSpeed", applicationSettings.KeyboardZoomSpeed);
            }

            if (!PlayerPrefs.HasKey("VisualQuality"))
            {
                // Unlike the other keys, the default quality is the level currently active in
                // QualitySettings, not a value from the settings asset.
                PlayerPrefs.SetInt("VisualQuality", QualitySettings.GetQualityLevel());
            }

            if (!PlayerPrefs.HasKey("SoundVolume"))
            {
                PlayerPrefs.SetFloat("SoundVolume", applicationSettings.SoundVolume);
            }
        }
    }
}
