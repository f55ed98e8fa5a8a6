/*
 * Lets the user pick a city on the start screen. The chosen button's coroutine shows a loading
 * screen, then one frame at a time loads the city scene and the "UI" scene additively, makes the
 * city the active scene, and unloads "Start".
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using System.Collections;

namespace VirtualGreenPlanner.UI
{
    public class UIControllerStart : MonoBehaviour
    {
        private VisualElement _rootVisualElement;
        private Button _helsinkiButton;
        private Button _tallinnButton;
        [SerializeField] private GameObject _loadingScreen;

        private void Start()
        {
            _rootVisualElement = GetComponent<UIDocument>().rootVisualElement;

            _helsinkiButton = _rootVisualElement.Q<Button>("HelsinkiButton");
            _tallinnButton = _rootVisualElement.Q<Button>("TallinnButton");

            _helsinkiButton.clicked += () => StartCoroutine(LoadCity("Helsinki"));
            _tallinnButton.clicked += () => StartCoroutine(LoadCity("Tallinn"));
        }

        private IEnumerator LoadCity(string city)
        {
            _loadingScreen.SetActive(true);

            // Waiting one frame lets the loading screen render before the loads begin.
            yield return null;
            SceneManager.LoadScene(city, LoadSceneMode.Additive);

            yield return null;
            SceneManager.LoadScene("UI", LoadSceneMode.Additive);

            yield return null;
            // A scene loaded with LoadScene finishes on the next frame, so the yield lets
            // SetActiveScene find it loaded.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(city));

            yield return null;
            // Last, as unloading destroys this object and so stops this coroutine.
            SceneManager.UnloadSceneAsync("Start");
        }
    }
}
