using UnityEngine;
using VirtualGreenPlanner.UI;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// The orbit camera's controller; the first-person mode switches it off and on. A left-button
    /// drag pans over the ground, a right-button drag turns about the up axis and the wheel zooms
    /// along the view. W, A, S and D pan, Q and E turn, R and F zoom in and out.
    /// </summary>
    public class CameraController : MonoBehaviour
    {
        [SerializeField] private Camera _camera;

        // The motions at speed 1. A mouse pan moves the ground with the pointer.
        private const float KeyboardPanMetresPerSecond = 100;
        private const float MouseRotateDegreesPerPixel = 0.2f;
        private const float KeyboardRotateDegreesPerSecond = 45;
        private const float MouseZoomMetresPerStep = 20;
        private const float KeyboardZoomMetresPerSecond = 100;

        private float _mousePanSpeed;
        private float _keyboardPanSpeed;
        private float _mouseRotateSpeed;
        private bool _invertMouseRotate;
        private float _keyboardRotateSpeed;
        private float _mouseZoomSpeed;
        private float _keyboardZoomSpeed;
        private bool _paused;
        private Vector3 _previousMousePosition;

        private void Start()
        {
            _mousePanSpeed = PlayerPrefs.GetFloat("MousePanSpeed");
            _keyboardPanSpeed = PlayerPrefs.GetFloat("KeyboardPanSpeed");
            _mouseRotateSpeed = PlayerPrefs.GetFloat("MouseRotateSpeed");
            _invertMouseRotate = PlayerPrefs.GetInt("InvertMouseRotate") != 0;
            _keyboardRotateSpeed = PlayerPrefs.GetFloat("KeyboardRotateSpeed");
            _mouseZoomSpeed = PlayerPrefs.GetFloat("MouseZoomSpeed");
            _keyboardZoomSpeed = PlayerPrefs.GetFloat("KeyboardZoomSpeed");
            _previousMousePosition = Input.mousePosition;

            // Switching this off in first-person mode keeps the subscriptions, so settings chosen
            // then still count.
            UIControllerSettingsMenu.applySettings += ApplySettings;
            UIControllerSettingsMenu.pauseApplication += PauseApplication;
        }

        private void OnDestroy()
        {
            UIControllerSettingsMenu.applySettings -= ApplySettings;
            UIControllerSettingsMenu.pauseApplication -= PauseApplication;
        }

        /// <summary>
        /// Keyboard pan speed is not broadcast, so the stored one stays. Nothing plays sound, so the
        /// volume is not used.
        /// </summary>
        private void ApplySettings(float mousePanSpeed, float mouseRotateSpeed, bool invertMouseRotate,
            float keyboardRotateSpeed, float mouseScrollSpeed, float keyboardZoomSpeed, float soundVolume)
        {
            _mousePanSpeed = mousePanSpeed;
            _mouseRotateSpeed = mouseRotateSpeed;
            _invertMouseRotate = invertMouseRotate;
            _keyboardRotateSpeed = keyboardRotateSpeed;
            _mouseZoomSpeed = mouseScrollSpeed;
            _keyboardZoomSpeed = keyboardZoomSpeed;
        }

        private void PauseApplication(bool paused)
        {
            _paused = paused;
        }

        private void Update()
        {
            Vector3 mouseDelta = Input.mousePosition - _previousMousePosition;
            _previousMousePosition = Input.mousePosition;
            if (_paused || UIControllerUI.cursorOverUI)
            {
                return;
            }

            Transform cameraTransform = _camera.transform;
            // Right and forward along the ground, so that panning keeps the height.
            Vector3 right = new Vector3(cameraTransform.right.x, 0, cameraTransform.right.z).normalized;
            Vector3 forward = Vector3.Cross(right, Vector3.up);
            // The ground width that one pixel of the view covers.
            float metresPerPixel = 2 * (_camera.orthographic ? _camera.orthographicSize
                : cameraTransform.position.y * Mathf.Tan(_camera.fieldOfView * Mathf.Deg2Rad / 2)) / _camera.pixelHeight;

            Vector3 move = (right * Axis(KeyCode.D, KeyCode.A) + forward * Axis(KeyCode.W, KeyCode.S))
                           * (KeyboardPanMetresPerSecond * _keyboardPanSpeed * Time.deltaTime);
            float turn = Axis(KeyCode.E, KeyCode.Q) * KeyboardRotateDegreesPerSecond * _keyboardRotateSpeed * Time.deltaTime;
            float zoom = Input.mouseScrollDelta.y * MouseZoomMetresPerStep * _mouseZoomSpeed
                         + Axis(KeyCode.R, KeyCode.F) * KeyboardZoomMetresPerSecond * _keyboardZoomSpeed * Time.deltaTime;
            if (Input.GetMouseButton(0))
            {
                move -= (right * mouseDelta.x + forward * mouseDelta.y) * (metresPerPixel * _mousePanSpeed);
            }
            if (Input.GetMouseButton(1))
            {
                turn += mouseDelta.x * MouseRotateDegreesPerPixel * _mouseRotateSpeed * (_invertMouseRotate ? -1 : 1);
            }

            cameraTransform.position += move + cameraTransform.forward * zoom;
            cameraTransform.rotation = Quaternion.Euler(0, turn, 0) * cameraTransform.rotation;
        }

        private static float Axis(KeyCode positive, KeyCode negative)
        {
            return (Input.GetKey(positive) ? 1 : 0) - (Input.GetKey(negative) ? 1 : 0);
        }
    }
}
