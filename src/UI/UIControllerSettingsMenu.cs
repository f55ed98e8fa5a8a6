/*
 * Lets the user edit the saved preferences and shows them while the app is paused. OnEnable raises
 * pauseApplication(true), finds the controls by name, and fills the quality dropdown from
 * QualitySettings. It then loads the stored PlayerPrefs values into the controls and wires OK,
 * Reset and Cancel. A quality choice takes effect as soon as it is picked. Cancel (the button or
 * Escape) restores the level that was active when the menu opened. OK writes every control back to
 * PlayerPrefs, saves, and broadcasts the values through the static applySettings event. Both OK
 * and Cancel then deactivate this GameObject, and OnDisable raises pauseApplication(false).
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;

namespace VirtualGreenPlanner.UI
{
    public class UIControllerSettingsMenu : UIController
    {
        VisualElement _rootVisualElement;
        private VisualTreeAsset _visualQualityItemAsset;
        private bool isInitialized = false;
        public List<VisualElement> _tooltipList = new List<VisualElement>();
        private Toggle _tutorialModeToggle;
        private Slider _mousePanSpeedSlider;
        private Slider _keyboardPanSpeedSlider;
        private Slider _mouseRotateSpeedSlider;
        private Slider _keyboardRotateSpeedSlider;
        private Toggle _invertMouseRotateToggle;
        private Slider _mouseZoomSpeedSlider;
        private Slider _keyboardZoomSpeedSlider;
        public ApplicationSettings applicationSettings;
        private DropdownField _visualQualityDropdown;
        /// <summary>
        /// Quality level captured when the menu opens, before the saved level is applied. It is the
        /// level that Cancel returns to.
        /// </summary>
        private int _visualQualityDropdownValue;
        private Button _visualQualityHighButton;
        private Button _visualQualityMediumButton;
        private Button _visualQualityLowButton;
        private Slider _soundVolumeSlider;
        private Button _settingsOkButton;
        private Button _settingsResetButton;
        private Button _settingsCancelButton;
        private VisualElement _settingsWindow;

        /// <summary>
        /// Parameters arrive in the order used at the call in OkSettingsMenu.
        /// mouseScrollSpeedSlider receives the mouse zoom slider value. Keyboard pan speed is saved
        /// but is not among the values passed.
        /// </summary>
        public delegate void ApplySettings(float mousePanSpeedSlider, float mouseRotateSpeedSlider, bool invertMouseRotateToggle, 
            float keyboardRotateSpeedSlider, float mouseScrollSpeedSlider, float keyboardZoomSpeedSlider, float soundVolumeSlider);
        /// <summary>
        /// Static, so listeners can subscribe without a reference to this component.
        /// </summary>
        public static event ApplySettings applySettings;

        /// <summary>
        /// Raised with true from OnEnable and false from OnDisable, so listeners see the menu
        /// opening as a pause and its closing as a resume.
        /// </summary>
        public delegate void PauseApplication(bool paused);
        public static event PauseApplication pauseApplication;
        public Tooltip _tooltip;      

        private void Start()
        {
            isInitialized = true;
        }

        private void Update()
        {
            // Update runs only while this component is enabled, so Escape cancels only while the
            // menu is shown.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CancelSettingsMenu();
            }
        }

        private void OnEnable()
        {
            // The null check skips the call when there are no subscribers, since invoking a null
            // event throws.
            if (pauseApplication != null)
                pauseApplication(true);

            _rootVisualElement = GetComponent<UIDocument>().rootVisualElement;
            _tooltip = _rootVisualElement.Q<Tooltip>("tooltip");
            _tooltipList.Clear();

            _tutorialModeToggle = _rootVisualElement.Q<Toggle>("TutorialModeToggle");
            // Setting the label to Position makes the label itself receive pointer events instead
            // of being skipped during picking. The same is done for each control below.
            _tutorialModeToggle.Q<Label>().pickingMode = PickingMode.Position;
            _tooltipList.Add(_tutorialModeToggle);

            _mousePanSpeedSlider = _rootVisualElement.Q<Slider>("MousePanSpeedSlider");
            _mousePanSpeedSlider.Q<Label>().pickingMode = PickingMode.Position;
            _tooltipList.Add(_mousePanSpeedSlider);

            _keyboardPanSpeedSlider = _rootVisualElement.Q<Slider>("KeyboardPanSpeedSlider");
            _keyboardPanSpeedSlider.Q<Label>().pickingMode = PickingMode.Position;
            _tooltipList.Add(_keyboardPanSpeedSlider);

            _mouseRotateSpeedSlider = _rootVisualElement.Q<Slider>("MouseRotateSpeedSlider");
            _mouseRotateSpeedSlider.Q<Label>().pickingMode = PickingMode.Position;
            _tooltipList.Add(_mouseRotateSpeedSlider);

            _invertMouseRotateToggle = _rootVisualElement.Q<Toggle>("InvertMouseRotateToggle");
            _invertMouseRotateToggle.Q<Label>().pickingMode = PickingMode.Position;
            _tooltipList.Add(_invertMouseRotateToggle);

            _keyboardRotateSpeedSlider = _rootVisualElement.Q<Slider>("KeyboardRotateSpeedSlider");
            _keyboardRotateSpeedSlider.Q<Label>().pickingMode = PickingMode.Position;
            _tooltipList.Add(_keyboardRotateSpeedSlider);

            _mouseZoomSpeedSlider = _rootVisualElement.Q<Slider>("MouseZoomSpeedSlider");
            _mouseZoomSpeedSlider.Q<Label>().pickingMode = PickingMode.Position;
            _tooltipList.Add(_mouseZoomSpeedSlider);

            _keyboardZoomSpeedSlider = _rootVisualElement.Q<Slider>("KeyboardZoomSpeedSlider");
            _keyboardZoomSpeedSlider.Q<Label>().pickingMode = PickingMode.Position;
            _tooltipList.Add(_keyboardZoomSpeedSlider);

            // The dropdown is not added to the tooltip list, and neither is the sound slider.
            _visualQualityDropdown = _rootVisualElement.Q<DropdownField>("VisualQualityDropdown");

            // Must run before LoadPlayerPrefs, which sets the dropdown index and needs the choices
            // and the change callback already in place.
            SetupVisualQualityDropdown();

            _soundVolumeSlider = _rootVisualElement.Q<Slider>("SoundVolumeSlider");
            _soundVolumeSlider.Q<Label>().pickingMode = PickingMode.Position;

            LoadPlayerPrefs();

            _settingsOkButton = _rootVisualElement.Q<Button>("SettingsOkButton");
            _tooltipList.Add(_settingsOkButton);

            _settingsResetButton = _rootVisualElement.Q<Button>("SettingsResetButton");
            _tooltipList.Add(_settingsResetButton);

            _settingsCancelButton = _rootVisualElement.Q<Button>("SettingsCancelButton");
            _tooltipList.Add(_settingsCancelButton);

            _settingsOkButton.clicked += () => OkSettingsMenu();
            _settingsResetButton.clicked += () => ResetSettingsMenu();
            _settingsCancelButton.clicked += () => CancelSettingsMenu();

            _settingsWindow = _rootVisualElement.Q<VisualElement>("SettingsWindow");
            AddTooltipManipulators(_tooltip, _tooltipList);
        }

        private void OnDisable()
        {
            if (pauseApplication != null)
                pauseApplication(false);

            _settingsOkButton.clicked -= () => OkSettingsMenu();
            _settingsResetButton.clicked -= () => ResetSettingsMenu();
            _settingsCancelButton.clicked -= () => CancelSettingsMenu();
        }

        private void OnDrag(DropEvent evt)
        {
            Debug.Log("Dropped!");
        }

        private void SetupVisualQualityDropdown()
        {
            _visualQualityDropdown.choices.Clear();

            // Choices are added in QualitySettings.names order, so a dropdown index equals the
            // quality level with the same number.
            for (int i = 0; i < QualitySettings.names.Length; i++)
            {
                _visualQualityDropdown.choices.Add(QualitySettings.names[i]);
            }

            // Set before the callback is registered, so showing the current level does not trigger
            // SetQualityLevel.
            _visualQualityDropdown.value = QualitySettings.names[QualitySettings.GetQualityLevel()];
            _visualQualityDropdownValue = QualitySettings.GetQualityLevel();

            _visualQualityDropdown.RegisterValueChangedCallback(evt =>
            {
                // Applies the quality level as soon as the choice changes, not when OK is pressed.
                QualitySettings.SetQualityLevel(_visualQualityDropdown.index);
            });
        }

        void LoadPlayerPrefs()
        {
            // GetInt returns 0 for a missing key, so on first run tutorial mode shows as off.
            if (PlayerPrefs.GetInt("TutorialMode") == 0)
            {
                _tutorialModeToggle.value = false;
            }
            else
            {
                _tutorialModeToggle.value = true;
            }

            // A missing float key reads as 0, so on first run the sliders are set to 0 rather than
            // to the applicationSettings defaults.
            _mousePanSpeedSlider.value = PlayerPrefs.GetFloat("MousePanSpeed");
            _keyboardPanSpeedSlider.value = PlayerPrefs.GetFloat("KeyboardPanSpeed");
            _mouseRotateSpeedSlider.value = PlayerPrefs.GetFloat("MouseRotateSpeed");
            if (PlayerPrefs.GetInt("InvertMouseRotate") == 0)
            {
                _invertMouseRotateToggle.value = false;
            }
            else
            {
                _invertMouseRotateToggle.value = true;
            }
            _keyboardRotateSpeedSlider.value = PlayerPrefs.GetFloat("KeyboardRotateSpeed");
            _mouseZoomSpeedSlider.value = PlayerPrefs.GetFloat("MouseZoomSpeed");
            _keyboardZoomSpeedSlider.value = PlayerPrefs.GetFloat("KeyboardZoomSpeed");
            // The current index is the fallback, so nothing changes if no level was saved.
            // Otherwise the index change fires the callback and applies the saved level at once.
            _visualQualityDropdown.index = PlayerPrefs.GetInt("VisualQuality", _visualQualityDropdown.index);
            _soundVolumeSlider.value = PlayerPrefs.GetFloat("SoundVolume");
        }

        private void OkSettingsMenu()
        {
            if (_tutorialModeToggle.value == false)
            {
                PlayerPrefs.SetInt("TutorialMode", 0);
            }
            else
            {
                PlayerPrefs.SetInt("TutorialMode", 1);
            }

            PlayerPrefs.SetFloat("MousePanSpeed", _mousePanSpeedSlider.value);
            PlayerPrefs.SetFloat("KeyboardPanSpeed", _keyboardPanSpeedSlider.value);
            PlayerPrefs.SetFloat("MouseRotateSpeed", _mouseRotateSpeedSlider.value);

            if (_invertMouseRotateToggle.value == false)
            {
                PlayerPrefs.SetInt("InvertMouseRotate", 0);
            }
            else
            {
                PlayerPrefs.SetInt("InvertMouseRotate", 1);
            }

            PlayerPrefs.SetFloat("KeyboardRotateSpeed", _keyboardRotateSpeedSlider.value);
            PlayerPrefs.SetFloat("MouseZoomSpeed", _mouseZoomSpeedSlider.value);
            PlayerPrefs.SetFloat("KeyboardZoomSpeed", _keyboardZoomSpeedSlider.value);
            // Saves the live quality level, which matches the dropdown because the change callback
            // has already applied it.
            PlayerPrefs.SetInt("VisualQuality", QualitySettings.GetQualityLevel());
            PlayerPrefs.SetFloat("SoundVolume", _soundVolumeSlider.value);

            // Save writes the values to storage now rather than at shutdown.
            PlayerPrefs.Save();

            if (applySettings != null)
            {
                // Each value is read from its control at this moment.
                applySettings(_mousePanSpeedSlider.value, _mouseRotateSpeedSlider.value, _invertMouseRotateToggle.value,
                    _keyboardRotateSpeedSlider.value, _mouseZoomSpeedSlider.value, _keyboardZoomSpeedSlider.value, _soundVolumeSlider.value);
            }

            HideSettingsMenu();
        }

        private void ResetSettingsMenu()
        {
            // Copies the defaults from the applicationSettings object into the controls only.
            // Nothing is stored until OK is pressed. The quality dropdown is left unchanged.
            _tutorialModeToggle.value = applicationSettings.TutorialMode;
            _mousePanSpeedSlider.value = applicationSettings.MousePanSpeed;
            _keyboardPanSpeedSlider.value = applicationSettings.KeyboardPanSpeed;
            _mouseRotateSpeedSlider.value = applicationSettings.MouseRotateSpeed;
            _invertMouseRotateToggle.value = applicationSettings.InvertMouseRotate;
            _keyboardRotateSpeedSlider.value = applicationSettings.KeyboardRotateSpeed;
            _mouseZoomSpeedSlider.value = applicationSettings.MouseZoomSpeed;
            _keyboardZoomSpeedSlider.value = applicationSettings.KeyboardZoomSpeed;
            _soundVolumeSlider.value = applicationSettings.SoundVolume;
        }

        private void CancelSettingsMenu()
        {
            // For example, the menu opens at level 2 and the user picks level 0, which applies it
            // at once. Cancel sets the index back to 2, and the change callback restores level 2.
            _visualQualityDropdown.index = _visualQualityDropdownValue;
            HideSettingsMenu();
        }

        private void HideSettingsMenu()
        {
            Debug.Log("Close settings menu");
            // Deactivating the object triggers OnDisable, which sends pauseApplication(false).
            this.gameObject.SetActive(false);
        }
    }
}
