using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace VirtualGreenPlanner.UI
{
    /// <summary>
    /// Tool panel of the UI scene. Its buttons and sliders raise the static events that the tools
    /// subscribe to, and it shows the zone tools' counters and selection.
    /// </summary>
    public class UIControllerUI : MonoBehaviour
    {
        public static event Action<int> createAreaDelegate;
        public static event Action<int> createTransportNetworkDelegate;
        public static event Action<int> createResidentialBuildingDelegate;
        public static event Action<int> createServiceBuildingDelegate;
        public static event Action<int> createTreeDelegate;
        public static event Action<float> changeSeaLevelDelegate;
        public static event Action<int> changeTimeDelegate;
        public static event Action toggleFirstPerson;

        /// <summary>
        /// True while the pointer is over the tool panel.
        /// </summary>
        public static bool cursorOverUI;
        public static bool largeMapMode;

        private int _trees;
        private int _sqm;
        private Label _treesCounterLabel;
        private Label _sqmCounterLabel;
        private Label _selectedObjectLabel;
        private Label _selectedAreaSqmLabel;
        private VisualElement _zoomCloserPopup;

        private void OnEnable()
        {
            VisualElement root = GetComponent<UIDocument>().rootVisualElement;

            VisualElement toolPanel = root.Q<VisualElement>("ToolPanel");
            toolPanel.RegisterCallback<PointerEnterEvent>(evt => cursorOverUI = true);
            toolPanel.RegisterCallback<PointerLeaveEvent>(evt => cursorOverUI = false);

            OnClick(root, "ResidentialAreaButton", () => createAreaDelegate?.Invoke(0));
            OnClick(root, "ServicesAreaButton", () => createAreaDelegate?.Invoke(1));
            OnClick(root, "GreenAreaButton", () => createAreaDelegate?.Invoke(2));
            OnClick(root, "PedestrianPathButton", () => createTransportNetworkDelegate?.Invoke(0));
            for (int i = 0; i < 3; i++)
            {
                int type = i;
                OnClick(root, "ResidentialBuilding0" + (i + 1) + "Button", () => createResidentialBuildingDelegate?.Invoke(type));
                OnClick(root, "ServiceBuilding0" + (i + 1) + "Button", () => createServiceBuildingDelegate?.Invoke(type));
                OnClick(root, "Tree0" + (i + 1) + "Button", () => createTreeDelegate?.Invoke(type));
            }
            OnClick(root, "FirstPersonButton", () => toggleFirstPerson?.Invoke());
            OnClick(root, "LargeMapButton", () => largeMapMode = !largeMapMode);

            root.Q<Slider>("SeaLevelSlider").RegisterValueChangedCallback(evt => changeSeaLevelDelegate?.Invoke(evt.newValue));
            root.Q<Slider>("TimeSlider").RegisterValueChangedCallback(evt => changeTimeDelegate?.Invoke(Mathf.RoundToInt(evt.newValue)));

            _treesCounterLabel = root.Q<Label>("TreesCounterLabel");
            _sqmCounterLabel = root.Q<Label>("SqmCounterLabel");
            _selectedObjectLabel = root.Q<Label>("SelectedObjectLabel");
            _selectedAreaSqmLabel = root.Q<Label>("SelectedAreaSqmLabel");
            _zoomCloserPopup = root.Q<VisualElement>("ZoomCloserPopup");
            _zoomCloserPopup.visible = false;
            CountTrees(0);
            CountSqm(0);

            CreateAreaTriangulation.treesCounterDelegate += CountTrees;
            CreateAreaTriangulation.sqmCounterDelegate += CountSqm;
            CreateAreaTriangulation.zoomCloserDelegate += ShowZoomCloser;
            CreateAreaTriangulationCGAL.treesCounterDelegate += CountTrees;
            CreateAreaTriangulationCGAL.sqmCounterDelegate += CountSqm;
            CreateAreaTriangulationCGAL.zoomCloserDelegate += ShowZoomCloser;
            CreateAreaTriangulationCGAL.selectObjectDelegate += ShowSelectedObject;
            CreateAreaTriangulationCGAL.selectAreaDelegate += ShowSelectedArea;
            CreateAreaTriangulationVoronoi.treesCounterDelegate += CountTrees;
            CreateAreaTriangulationVoronoi.sqmCounterDelegate += CountSqm;
            CreateAreaTriangulationVoronoi.zoomCloserDelegate += ShowZoomCloser;
        }

        private void OnDisable()
        {
            cursorOverUI = false;
            CreateAreaTriangulation.treesCounterDelegate -= CountTrees;
            CreateAreaTriangulation.sqmCounterDelegate -= CountSqm;
            CreateAreaTriangulation.zoomCloserDelegate -= ShowZoomCloser;
            CreateAreaTriangulationCGAL.treesCounterDelegate -= CountTrees;
            CreateAreaTriangulationCGAL.sqmCounterDelegate -= CountSqm;
            CreateAreaTriangulationCGAL.zoomCloserDelegate -= ShowZoomCloser;
            CreateAreaTriangulationCGAL.selectObjectDelegate -= ShowSelectedObject;
            CreateAreaTriangulationCGAL.selectAreaDelegate -= ShowSelectedArea;
            CreateAreaTriangulationVoronoi.treesCounterDelegate -= CountTrees;
            CreateAreaTriangulationVoronoi.sqmCounterDelegate -= CountSqm;
            CreateAreaTriangulationVoronoi.zoomCloserDelegate -= ShowZoomCloser;
        }

        private static void OnClick(VisualElement root, string buttonName, Action action)
        {
            root.Q<Button>(buttonName).clicked += action;
        }

        private void CountTrees(int delta)
        {
            _trees += delta;
            _treesCounterLabel.text = "Trees: " + _trees;
        }

        private void CountSqm(int delta)
        {
            _sqm += delta;
            _sqmCounterLabel.text = "Floor area: " + _sqm + " m²";
        }

        private void ShowSelectedObject(string objectName)
        {
            _selectedObjectLabel.text = "Selected: " + objectName;
        }

        private void ShowSelectedArea(int sqm)
        {
            _selectedAreaSqmLabel.text = "Selected area floor area: " + sqm + " m²";
        }

        private void ShowZoomCloser(bool isActive)
        {
            _zoomCloserPopup.visible = isActive;
        }
    }
}
