using UnityEngine;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// Default settings: InitializePlayerPrefs seeds the stored preferences with them, and the
    /// settings menu's Reset moves its controls back to them.
    /// </summary>
    public class ApplicationSettings : ScriptableObject
    {
        public bool TutorialMode = true;
        public float MousePanSpeed = 1;
        public float KeyboardPanSpeed = 1;
        public float MouseRotateSpeed = 1;
        public bool InvertMouseRotate = false;
        public float KeyboardRotateSpeed = 1;
        public float MouseZoomSpeed = 1;
        public float KeyboardZoomSpeed = 1;
        public float SoundVolume = 0.5f;
    }
}
