/*
 * Runs the main toolbar UI and sets up the rest of the session. Start additively loads the "Start"
 * scene beside this one. OnEnable looks up the toolbar buttons by element name, wires their click
 * handlers and passes them with the tooltip element to the base class's AddTooltipManipulators. It
 * also starts a coroutine that fills the language foldout once localization is ready. Help (or F1)
 * toggles a help menu object, Settings only activates a settings menu object, fullscreen flips the
 * screen mode, and Quit asks for confirmation before quitting.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Runtime.InteropServices;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

namespace VirtualGreenPlanner.UI
{
    public class UIControllerMain : UIController
    {
        private VisualElement _rootVisualElement;
        /// <summary>
        /// Template that SetupLocaleFoldout instantiates into the locale foldout; it must be
        /// assigned in the inspector.
        /// </summary>
        [SerializeField] private VisualTreeAsset _foldupItemAsset;
        private Foldout _localeFoldout;
        private Button _localeEnglishButton;
        private Button _localeEstonianButton;
        private Button _localeFinnishButton;
        private Label _applicationVersionLabel;
        /// <summary>
        /// Cleared at the start of each OnEnable, so it holds only the five toolbar buttons found
        /// in that pass.
        /// </summary>
        public List<VisualElement> _tooltipList = new List<VisualElement>();
        private Button _helpButton;
        private Button _userAccountButton;
        private Button _settingsButton;
        private Button _fullscreenButton;
        private Button _quitButton;

        public Tooltip _tooltip;
        /// <summary>
        /// Toggled by HelpButtonPressed, which both the Help button and F1 call.
        /// </summary>
        [SerializeField] private GameObject _helpMenu;
        /// <summary>
        /// This class only ever activates this object; nothing here deactivates it.
        /// </summary>
        [SerializeField] private GameObject _settingsMenu;

        /// <summary>
        /// "__Internal" binds the function to the player's own statically linked plugin code, so
        /// the call only works in builds that provide OpenCurrentTab.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "OpenCurrentTab")]
        static extern void OpenCurrentTab(string url);

        private void Start() {
            // Additive mode keeps this scene and its UI loaded while the start screen is shown on
            // top.
            SceneManager.LoadScene("Start", LoadSceneMode.Additive);
        }

        private void OnEnable()
        {
            // Q returns null when no element has the given name, so every name queried here must
            // exist in the UXML or the lines that use the result throw.
            _rootVisualElement = GetComponent<UIDocument>().rootVisualElement;
            _localeFoldout = _rootVisualElement.Q<Foldout>("LocaleFoldout");
            // Runs as a coroutine because localization initializes asynchronously and the locale
            // buttons cannot be wired until it finishes.
            StartCoroutine(SetupLocaleFoldout());

            _tooltip = _rootVisualElement.Q<Tooltip>("tooltip");

            _applicationVersionLabel = _rootVisualElement.Q<Label>("ApplicationVersion");
            // For example, an application version of 1.2 is shown as "v. 1.2".
            _applicationVersionLabel.text = "v. " + Application.version;

            _tooltipList.Clear();
            _helpButton = _rootVisualElement.Q<Button>("HelpButton");
            _tooltipList.Add(_helpButton);
            _userAccountButton = _rootVisualElement.Q<Button>("UserAccountButton");
            _tooltipList.Add(_userAccountButton);
            _settingsButton = _rootVisualElement.Q<Button>("SettingsButton");
            _tooltipList.Add(_settingsButton);
            _fullscreenButton = _rootVisualElement.Q<Button>("FullscreenButton");
            _tooltipList.Add(_fullscreenButton);
            _quitButton = _rootVisualElement.Q<Button>("QuitButton");
            _tooltipList.Add(_quitButton);

            // Method groups are used so that OnDisable can remove exactly the same handlers,
            // keeping them from stacking across repeated enables.
            _helpButton.clicked += HelpButtonPressed;
            _userAccountButton.clicked += UserAccountButtonPressed;
            _settingsButton.clicked += SettingsButtonPressed;
            _fullscreenButton.clicked += FullscreenButtonPressed;
            _quitButton.clicked += QuitButtonPressed;

            AddTooltipManipulators(_tooltip, _tooltipList);
        }

        private void OnDisable()
        {
            _helpButton.clicked -= HelpButtonPressed;
            _userAccountButton.clicked -= UserAccountButtonPressed;
            _settingsButton.clicked -= SettingsButtonPressed;
            _fullscreenButton.clicked -= FullscreenButtonPressed;
            _quitButton.clicked -= QuitButtonPressed;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.F1))
            {
                HelpButtonPressed();
            }
        }

        private IEnumerator SetupLocaleFoldout()
        {
            // Waits for the locale list to load; before that, AvailableLocales may not hold the
            // entries that LocaleSelected indexes.
            yield return LocalizationSettings.InitializationOperation;

            TemplateContainer foldupItem = _foldupItemAsset.Instantiate();
            _localeFoldout.Add(foldupItem);

            _localeEnglishButton = _localeFoldout.Q<Button>("LocaleEnglishButton");
            _localeEstonianButton = _localeFoldout.Q<Button>("LocaleEstonianButton");
            _localeFinnishButton = _localeFoldout.Q<Button>("LocaleFinnishButton");

            // Indices 0, 1 and 2 refer to positions in the available locales list, so the locales
            // must be ordered English, Estonian, Finnish in the localization settings.
            _localeEnglishButton.clicked += () => LocaleSelected(0);
            _localeEstonianButton.clicked += () => LocaleSelected(1);
            _localeFinnishButton.clicked += () => LocaleSelected(2);
        }

        private void LocaleSelected(int index)
        {
            // An index past the end of the locales list throws here.
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[index];
        }

        private void LocaleEnglishButtonPressed()
        {
            Debug.Log("LocaleEnglishButtonPressed");
        }

        private void LocaleEstonianButtonPressed()
        {
            Debug.Log("LocaleEstonianButtonPressed");
        }

        private void LocaleFinnishButtonPressed()
        {
            Debug.Log("LocaleFinnishButtonPressed");
        }

        private void HelpButtonPressed()
        {
            // activeInHierarchy is also false when a parent is inactive; in that case
            // SetActive(true) still leaves the menu hidden.
            if (!_helpMenu.activeInHierarchy)
            {
                _helpMenu.SetActive(true);
            }
            else
            {
                _helpMenu.SetActive(false);
            }
        }

        private void UserAccountButtonPressed()
        {
            Debug.Log("UserAccountButtonPressed");
        }

        private void SettingsButtonPressed()
        {
            if (!_settingsMenu.activeInHierarchy)
            {
                _settingsMenu.SetActive(true);
            }
        }

        private void FullscreenButtonPressed()
        {
            // Flips the current mode, so each press alternates between windowed and fullscreen.
            Screen.fullScreen = !Screen.fullScreen;
        }

        private void QuitButtonPressed()
        {
            // Each press creates a new popup. Cancel removes it from the root, and confirm quits
            // the application.
            QuitPopupWindow quitPopup = new QuitPopupWindow();
            _rootVisualElement.Add(quitPopup);
            quitPopup.confirmed += () => QuitConfirmed();
            quitPopup.canceled += () => _rootVisualElement.Remove(quitPopup);
        }

        public void openIt(string url)
        {
            OpenCurrentTab(url);
        }

        private void QuitConfirmed()
        {
            // Application.Quit has no effect when running in the editor.
            Application.Quit();
        }
    }

}
