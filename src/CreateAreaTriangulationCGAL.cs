/*
 * Drives click-based editing tools from Update: drawing area outlines and paths on terrain,
 * turning a closed outline into a mesh with CGALDotNet and lifting it onto the terrain, placing
 * buildings and trees on areas, selecting and deleting them, and a first-person walk mode. UI
 * events start each tool through the StartCreate handlers. Those handlers set the flags
 * _createArea, _createType, _createObject and _createObjectType, and Update branches on them. Each
 * point clicked on terrain feeds _polygonPoints, _lineRendererPoints and _pointMarkers in step.
 * Clicking the first marker closes an area, after which BuildMesh and ProjectToTerrain build its
 * mesh and TerrainTextureProjection repaints the terrain for all areas. Tree counts, residential
 * square metres, selection and the zoom hint reach listeners through static events, as signed
 * changes or plain values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CGALDotNet;
using CGALDotNet.Meshing;
using CGALDotNet.Polygons;
using CGALDotNetGeometry.Numerics;
using VirtualGreenPlanner.UI;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// Expects a CameraController and a TerrainAlphaMapProjector on the same GameObject, both
    /// fetched in Start; nearly all work runs in Update, with one tool active at a time.
    /// </summary>
    public class CreateAreaTriangulationCGAL : MonoBehaviour
    {
        #region Variables

        [Header("First Person")]
        [SerializeField] private GameObject _firstPersonPlayer;
        /// <summary>
        /// Flipped only by ToggleFirstPersonMode; Update applies the mode every frame, switching
        /// cameras and the player each time rather than once.
        /// </summary>
        [SerializeField] private bool _firstPersonMode;
        /// <summary>
        /// Becomes true after a click drops the player, and is reset every frame outside
        /// first-person mode, so the next entry asks for a new spot.
        /// </summary>
        [SerializeField] private bool _playerPlaced;
        [SerializeField] private GameObject _playerPlacer;
        /// <summary>
        /// Tracks whether the placer has been shown; the first first-person frame only activates
        /// it, and later frames move it.
        /// </summary>
        [SerializeField] private bool _playerPlacerActive;
        private CameraController _cameraControllerScript;
        /// <summary>
        /// Turns mouse positions into rays for every tool; it is switched off while the
        /// first-person player is active.
        /// </summary>
        [SerializeField] private Camera _rayCastCamera;

        [Header("Create")]
        [SerializeField] private bool _createArea;
        /// <summary>
        /// 0 draws an area polygon, 1 draws a path; it also decides which draft Backspace,
        /// DestroyDraft and marker parenting work on.
        /// </summary>
        private int _createType;
        [SerializeField] private bool _createObject;
        /// <summary>
        /// 0 residential building, 1 service building, 2 tree; _createObjectSubType (0 to 2) then
        /// picks one of the three prefabs of that kind.
        /// </summary>
        private int _createObjectType;
        private int _createObjectSubType;

        CGALDotNetGeometry.Numerics.Point2d? Point = null;
        Polygon2<EEK> Polygon = null;
        ConformingTriangulation2<EEK> Triangulation = null;
        bool AdjustAngleBounds = false;
        int[] polygonIndices;

        private MeshFilter _meshFilter;
        private MeshCollider _areaMeshCollider;
        private LayerMask _terrainLayermask;
        private LayerMask _areaLayermask;
        private LayerMask _projectionLayermask;
        private LineRenderer _lineRenderer;
        [SerializeField] private GameObject _areaPrefab;
        /// <summary>
        /// Root of the area being drawn, placed at its first clicked point; _areaCGAL is the mesh
        /// child that BuildMesh adds under it.
        /// </summary>
        private GameObject _area;
        private GameObject _areaCGAL;
        /// <summary>
        /// Holds the last projected area mesh, which Update draws every frame once it is set.
        /// </summary>
        private Mesh _areaMesh;
        /// <summary>
        /// These three lists grow by one per clicked point and shrink together on Backspace, so
        /// index i is the same point in each; _polygonPoints is filled only for areas and keeps x
        /// and z as 2D coordinates.
        /// </summary>
        private List<Vector3> _lineRendererPoints = new List<Vector3>();
        private List<CGALDotNetGeometry.Numerics.Point2d> _polygonPoints = new List<CGALDotNetGeometry.Numerics.Point2d>();
        private List<Vector3> _pathPoints = new List<Vector3>();
        /// <summary>
        /// The area root that Delete removes; _previousSelectedArea stays set after deselection so
        /// the next SelectArea can restore its black look.
        /// </summary>
        private GameObject _selectedArea;
        private GameObject _previousSelectedArea;
        /// <summary>
        /// The Area child hit by the placement ray; new buildings and trees are parented to it.
        /// </summary>
        private GameObject _parentArea;
        private GameObject _selectedObject;
        private GameObject _previousSelectedObject;
        private Material _previousSelectedObjectMaterial;
        [SerializeField] private GameObject _pathPrefab;
        private GameObject _path;
        private GameObject _object;

        private double AngleBounds = 0.125;
        private double LengthBounds = 2;

        [HideInInspector] public List<GameObject> paintedTerrains = new List<GameObject>();
        public static bool areaPlacementBlocked = false;
        public static bool buildingPlacementBlocked = false;

        [Header("Materials")]
        [SerializeField] private Material _residentialAreaMaterial;
        [SerializeField] private Material _servicesAreaMaterial;
        [SerializeField] private Material _greenAreaMaterial;
        [SerializeField] private Material _buildingWhiteTransparentMaterial;
        [SerializeField] private Material _buildingRedTransparentMaterial;
        [SerializeField] private Material _buildingWhiteMaterial;
        [SerializeField] private Material _blackMarkerMaterial;
        [SerializeField] private Material _whiteMarkerMaterial;
        [SerializeField] private Material _greenMarkerMaterial;
        [SerializeField] private Material _redMarkerMaterial;
        [SerializeField] private Material _yellowMarkerMaterial;
        [SerializeField]
        [Range(1, 300)] 
        private float _angle = 20;
        [SerializeField]
        [Range(0.2f, 200)] 
        private float _threshold = 1.5f;

        [Header("Cursor Marker")]
        [SerializeField] private bool _areaInitialized;
        [SerializeField] private bool _pathInitialized;
        [SerializeField] private bool _objectInitialized;
        [SerializeField] private Transform _cursorMarker;
        [SerializeField] private GameObject _cursorMarkerPrefab;
        [SerializeField] private Vector3 _cursorMarkerSphereScale;
        private MeshFilter _cursorMarkerMeshFilter;
        private MeshRenderer _cursorMarkerMeshRenderer;
        /// <summary>
        /// Lets the placement code swap the marker material only when the cursor moves between an
        /// allowed area and elsewhere; see the placement branch in Update and PlaceObject.
        /// </summary>
        private bool _cursorObjectMarkerChanged;
        private bool _cursorObjectMarkerMaterialChanged;

        #endregion

        #region Prefabs

        [Header("Prefabs")]
        [SerializeField] private GameObject _residentialBuildingPrefab01;   
        [SerializeField] private GameObject _residentialBuildingPrefab02;    
        [SerializeField] private GameObject _residentialBuildingPrefab03;    
        [SerializeField] private GameObject _serviceBuildingPrefab01;    
        [SerializeField] private GameObject _serviceBuildingPrefab02;    
        [SerializeField] private GameObject _serviceBuildingPrefab03;    
        [SerializeField] private GameObject _treePrefab01;    
        [SerializeField] private GameObject _treePrefab02;    
        [SerializeField] private GameObject _treePrefab03;
        [SerializeField] private int _residentialBuilding01Sqm;
        [SerializeField] private int _residentialBuilding02Sqm;
        [SerializeField] private int _residentialBuilding03Sqm;
        [SerializeField] private GameObject _pointPrefab;
        private GameObject _pointMarker;
        /// <summary>
        /// Element 0 is the first marker of the current draft; clicking it closes the outline.
        /// </summary>
        private List<GameObject> _pointMarkers = new List<GameObject>();
        private GameObject[] _previousPointMarkers;
        [SerializeField] private GameObject _vertexMarker;

        private bool _snapping;
        private Vector3 _instantiatePoint;
        private Vector3 _mousePosition;
        /// <summary>
        /// Set by CancelCreateArea; while set, Update adds no points until StartCreateArea or
        /// StartCreateTransportNetwork clears it.
        /// </summary>
        private bool _areaCreationCancelled;

        /// <summary>
        /// Mesh Projection Shader
        /// </summary>
        public float size = 5f;
        private Matrix4x4 rotation = Matrix4x4.identity;

        /// <summary>
        /// Highlight
        /// </summary>
        private bool _areaHighlighted;
        private GameObject _previousHighlightedArea;
        private Color _previousHighlightedAreaColor;
        private Color _newHighlightedAreaColor;

        #endregion

        private TerrainAlphaMapProjector terrainAlphaMapProjector;
        private Material _previousAreaMaterial;
        /// <summary>
        /// Every built mesh child; TerrainTextureProjection shows them for the projector and
        /// WaitForProjectionFinish hides them again, both skipping destroyed entries.
        /// </summary>
        private List<GameObject> _areas = new List<GameObject>();

        [SerializeField] 
        private Material _projectAreaMaterialResidential;

        [SerializeField] 
        private Material _projectAreaMaterialServices;

        [SerializeField] 
        private Material _projectAreaMaterialGreen;

        /// <summary>
        /// Chosen by the area-type coroutine and given to the mesh child in ProjectToTerrain.
        /// </summary>
        private Material _projectAreaMaterialCurrent;
        /// <summary>
        /// Remembers whether the zoom-closer hint is shown, so zoomCloserDelegate fires only on a
        /// change rather than every frame.
        /// </summary>
        [SerializeField] private bool zoomCloserPopupEnabled;
        /// <summary>
        /// Sum of residential square metres under the selected area, rebuilt from zero in each
        /// SelectArea.
        /// </summary>
        private int selectedAreaSqm;

        #region Delegates
        public delegate void TreesCounterDelegate(int trees);
        /// <summary>
        /// Listeners get signed changes: +1 per tree placed and minus the count removed. Raised
        /// with no null check, so raising it with no subscriber throws; the same holds for the
        /// other four events.
        /// </summary>
        public static event TreesCounterDelegate treesCounterDelegate;

        public delegate void SqmCounterDelegate(int sqm);
        /// <summary>
        /// Gets signed square-metre changes: plus a residential building's size on placement, minus
        /// it on deletion. Service buildings and trees never change it.
        /// </summary>
        public static event SqmCounterDelegate sqmCounterDelegate;

        public delegate void ZoomCloserDelegate(bool isActive);
        /// <summary>
        /// Gets true when the drawing ray hits nothing within 1000 units, and false once it hits
        /// again or the cursor leaves the scene.
        /// </summary>
        public static event ZoomCloserDelegate zoomCloserDelegate;

        public delegate void SelectObjectDelegate(string objectType);
        /// <summary>
        /// Gets the selected object's GameObject name, or "none" when an area is selected instead.
        /// </summary>
        public static event SelectObjectDelegate selectObjectDelegate;

        public delegate void SelectAreaDelegate(int sqm);
        /// <summary>
        /// Gets the selected area's residential square metres, or 0 when an area is deselected or
        /// an object is selected.
        /// </summary>
        public static event SelectAreaDelegate selectAreaDelegate;

        #endregion

        /// <summary>
        /// Caches components and layer masks and subscribes the tool starters to the UI's static
        /// events. It then runs one terrain projection so existing areas are painted from the first
        /// frames.
        /// </summary>
        private void Start()
        {
            _cameraControllerScript = GetComponent<CameraController>();
            lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
            _terrainLayermask = LayerMask.GetMask("Terrain");
            _areaLayermask = LayerMask.GetMask("Area");
            _projectionLayermask = LayerMask.GetMask("Projection");
            _cursorMarkerMeshFilter = _cursorMarker.GetComponent<MeshFilter>();
            _cursorMarkerMeshRenderer = _cursorMarker.GetComponent<MeshRenderer>();

            UIControllerUI.createAreaDelegate += StartCreateArea;
            UIControllerUI.createTransportNetworkDelegate += StartCreateTransportNetwork;
            UIControllerUI.createResidentialBuildingDelegate += StartCreateResidentialBuilding;
            UIControllerUI.createServiceBuildingDelegate += StartCreateServiceBuilding;
            UIControllerUI.createTreeDelegate += StartCreateTree;
            UIControllerUI.toggleFirstPerson += ToggleFirstPersonMode;

            terrainAlphaMapProjector = GetComponent<TerrainAlphaMapProjector>();

            StartCoroutine(TerrainTextureProjection());
        }

        /// <summary>
        /// Removes the same handlers; the UI events are static, so without this a destroyed
        /// component would still be called.
        /// </summary>
        private void OnDestroy()
        {
            UIControllerUI.createAreaDelegate -= StartCreateArea;
            UIControllerUI.createTransportNetworkDelegate -= StartCreateTransportNetwork;
            UIControllerUI.createResidentialBuildingDelegate -= StartCreateResidentialBuilding;
            UIControllerUI.createServiceBuildingDelegate -= StartCreateServiceBuilding;
            UIControllerUI.createTreeDelegate -= StartCreateTree;
            UIControllerUI.toggleFirstPerson -= ToggleFirstPersonMode;
        }

        /// <summary>
        /// Each frame: first-person handling, then, when the cursor is over the scene and not in
        /// large-map or first-person mode, Delete handling and one of object placement, point
        /// drawing or selection. Clicks count on button release at the same pixel as the press, so
        /// dragging the camera never places or closes anything.
        /// </summary>
        private void Update()
        {
            /// First Person Mode
            if (_firstPersonMode)
            {
                if (!UIControllerUI.cursorOverUI)
                {
                    // Until the player is placed, the placer follows the mouse; after that, each
                    // frame keeps the player on and the overview camera and its controller off.
                    if (!_playerPlaced && _playerPlacer != null)
                    {
                        if (!_playerPlacerActive)
                        {
                            _playerPlacer.SetActive(true);
                            _playerPlacerActive = true;
                        }
                        else if (_playerPlacerActive)
                        {
                            Ray ray = _rayCastCamera.ScreenPointToRay(Input.mousePosition);
                            RaycastHit hit;
                            if (Physics.Raycast(ray, out hit))
                            {
                                if (hit.collider.CompareTag("Terrain") || hit.collider.CompareTag("Building") || hit.collider.CompareTag("Area"))
                                {
                                    // The placer hovers 5 units above the hit, so a hit at (10, 2,
                                    // 30) puts it at (10, 7, 30); a left press then drops the
                                    // player at the hit itself.
                                    _playerPlacer.transform.position = hit.point + new Vector3(0, 5f, 0);
                                    if (Input.GetMouseButtonDown(0))
                                    {
                                        if (_playerPlacer != null)
                                        {
                                            _playerPlacer.SetActive(false);
                                        }
                                        _firstPersonPlayer.transform.position = hit.point;
                                        _playerPlacerActive = false;
                                        _playerPlaced = true;
                                    }
                                }
                            }
                        }
                    }
                    else if (_firstPersonPlayer != null)
                    {
                        _cameraControllerScript.enabled = false;
                        _firstPersonPlayer.SetActive(true);
                        _rayCastCamera.gameObject.SetActive(false);
                    }

                    //Exit first person mode
                    if (Input.GetKeyDown(KeyCode.Escape))
                    {
                        ToggleFirstPersonMode();
                    }
                }
            }
            else if (!_firstPersonMode)
            {
                // Leaving first-person mode is reapplied every frame: player off, overview camera
                // and controller on, cursor unlocked and visible.
                _playerPlaced = false;
                if (_firstPersonPlayer)
                {
                    _firstPersonPlayer.SetActive(false);
                }
                if (_rayCastCamera.gameObject)
                {
                    _rayCastCamera.gameObject.SetActive(true);
                }
                _cameraControllerScript.enabled = true;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }

            if (_areaMesh != null)
            {
                // Once an area has been built, its projected mesh is drawn every frame with the
                // red marker material through the identity matrix in rotation, for the main camera
                // only.
                MaterialPropertyBlock properties = new MaterialPropertyBlock();
                Graphics.DrawMesh(_areaMesh, rotation, _redMarkerMaterial, 0, Camera.main, 0, properties, true, true);
            }

            if (!UIControllerUI.cursorOverUI && !UIControllerUI.largeMapMode && !_firstPersonMode)
            {
                Ray ray = _rayCastCamera.ScreenPointToRay(Input.mousePosition); // Ray for polygons and markers

                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                {
                    // The press position is recorded for both buttons; releases compare against it
                    // to tell a click from a drag.
                    _mousePosition = Input.mousePosition;
                }

                // A right click that did not drag clears the area selection, but not while placing
                // or drawing.
                if (Input.GetMouseButtonUp(1) && Input.mousePosition == _mousePosition
                    && _previousSelectedArea != null && !_createObject && !_createArea)
                {
                    DeselectArea();
                }

                // Delete removes the selected area with everything under it, or else the selected
                // object, first sending negative counter changes so the totals drop by what is
                // destroyed.
                if (Input.GetKeyDown(KeyCode.Delete))
                {
                    if (_selectedArea != null)
                    {
                        // Placed objects sit under the child named Area, which an area being drawn
                        // does not have yet. Trees keep their prefab names there, so they are found
                        // by their Tree tag.
                        Transform[] trees = System.Array.FindAll(_selectedArea.GetComponentsInChildren<Transform>(), t => t.CompareTag("Tree"));
                        if (trees.Length != 0)
                        {
                            treesCounterDelegate(-trees.Length);
                        }

                        //calculate residential area SQM
                        Transform[] residentialBuildings01 = _selectedArea.transform.FindChildren("BuildingPrefab01(Clone)");
                        sqmCounterDelegate(-residentialBuildings01.Length * _residentialBuilding01Sqm);
                        Transform[] residentialBuildings02 = _selectedArea.transform.FindChildren("BuildingPrefab02(Clone)");
                        sqmCounterDelegate(-residentialBuildings02.Length * _residentialBuilding02Sqm);
                        Transform[] residentialBuildings03 = _selectedArea.transform.FindChildren("BuildingPrefab03(Clone)");
                        sqmCounterDelegate(-residentialBuildings03.Length * _residentialBuilding03Sqm);

                        // Deleting the outline being drawn also ends drawing it.
                        if (_areaInitialized && _selectedArea == _area)
                        {
                            CancelCreateArea();
                        }

                        // The remaining areas are repainted so the terrain no longer shows the
                        // deleted one.
                        _areas.Remove(_selectedArea);
                        Destroy(_selectedArea);
                        StartCoroutine(TerrainTextureProjection());
                    }
                    else if (_selectedObject != null)
                    {
                        // The building kind is recognised by the clone name Unity gives the
                        // instantiated prefab; service buildings match no branch and change no
                        // counter.
                        if (_selectedObject.name == "BuildingPrefab01(Clone)")
                        {
                            sqmCounterDelegate(-_residentialBuilding01Sqm);
                        }
                        else if (_selectedObject.name == "BuildingPrefab02(Clone)")
                        {
                             sqmCounterDelegate(-_residentialBuilding02Sqm);
                        }
                        else if (_selectedObject.name == "BuildingPrefab03(Clone)")
                        {
                             sqmCounterDelegate(-_residentialBuilding03Sqm);
                        }
                        else if (_selectedObject.CompareTag("Tree"))
                        {
                            treesCounterDelegate(-1);
                        }

                        Destroy(_selectedObject);
                    }
                }

                //place object
                if (_createObject)
                {
                    // The marker follows any hit within 1000 units; what was hit decides whether
                    // placing is allowed.
                    if (Physics.Raycast(ray, out RaycastHit hitObject, 1000))
                    {
                        if (!_cursorMarker.gameObject.activeInHierarchy)
                        {
                            _cursorMarker.gameObject.SetActive(true);
                        }
                        _cursorMarker.position = hitObject.point;
                        // On an area the block lifts. The flag is cleared only when the previous
                        // frame was unblocked too, so PlaceObject repaints the marker white just
                        // on the first frame after arriving from outside, and later frames leave
                        // the material alone.
                        if (hitObject.collider.CompareTag("Area")) //on area
                        {
                            if (!buildingPlacementBlocked)
                            {
                                _cursorObjectMarkerMaterialChanged = false;
                            }
                            buildingPlacementBlocked = false;
                            // The parent's name, set by the area-type coroutine, decides what may
                            // go there. Residential areas take residential buildings and trees,
                            // services areas take service buildings and trees, and green areas
                            // take trees only. On a mismatch nothing is called and the marker
                            // keeps its material.
                            if (hitObject.collider.transform.parent.gameObject.name == "ResidentialArea")
                            {
                                if (_createObjectType == 0 || _createObjectType == 2)
                                {
                                    PlaceObject(hitObject.collider.gameObject, hitObject.point);
                                }
                            }
                            else if (hitObject.collider.transform.parent.gameObject.name == "ServicesArea")
                            {
                                if (_createObjectType == 1 || _createObjectType == 2)
                                {
                                    PlaceObject(hitObject.collider.gameObject, hitObject.point);
                                }
                            }
                            else if (hitObject.collider.transform.parent.gameObject.name == "GreenArea")
                            {
                                if (_createObjectType == 2)
                                {
                                    PlaceObject(hitObject.collider.gameObject, hitObject.point);
                                }
                            }
                        }
                        else //not on area
                        {
                            // Off any area, placing is blocked. The marker turns red whenever the
                            // flag was already set, and since the flag is set after the check, at
                            // most one frame passes before red shows.
                            buildingPlacementBlocked = true;

                            if (_cursorObjectMarkerMaterialChanged)
                            {
                                SetCursorMarkerMaterial(_buildingRedTransparentMaterial);
                            }
                            _cursorObjectMarkerMaterialChanged = true;
                        }
                    }

                    //cancel object placement
                    if (Input.GetKeyDown(KeyCode.Escape))
                    {
                        // Escape ends placement and turns the marker back into the prefab's own
                        // mesh.
                        ResetCursor();
                    }
                }
                else if (_createArea)
                {
                    if (!_cursorMarker.gameObject.activeInHierarchy)
                    {
                        _cursorMarker.gameObject.SetActive(true);
                    }
                    // Drawing uses the small sphere scale; object placement may have left the
                    // marker at full size.
                    _cursorMarker.localScale = _cursorMarkerSphereScale;

                    if (Input.GetKeyDown(KeyCode.Backspace))
                    {
                        // Backspace removes the last point, its line vertex and its marker. With
                        // one point or none left, it drops the area or path being drawn and leaves
                        // drawing mode.
                        if (_lineRendererPoints.Count > 1)
                        {
                            // Only areas add to _polygonPoints, so only they trim it.
                            if (_createType == 0)
                            {
                                _polygonPoints.RemoveAt(_polygonPoints.Count - 1);
                            }
                            _lineRendererPoints.RemoveAt(_lineRendererPoints.Count - 1);
                            UpdateLineRenderer();
                            Destroy(_pointMarkers[_pointMarkers.Count - 1]);
                            _pointMarkers.RemoveAt(_pointMarkers.Count - 1);
                        }
                        else
                        {
                            DestroyDraft();
                            _polygonPoints.Clear();
                            _lineRendererPoints.Clear();
                            _pointMarkers.Clear();

                            _cursorMarker.gameObject.SetActive(false);
                            _createArea = false;
                        }
                    }
                    else if (Physics.Raycast(ray, out RaycastHit hitArea, 1000) && !_areaCreationCancelled) // Raycast for area instantiating 
                    {
                        _cursorMarker.position = hitArea.point;
                        if (zoomCloserPopupEnabled)
                        {
                            zoomCloserDelegate(false);
                            zoomCloserPopupEnabled = false;
                            _cursorMarker.gameObject.SetActive(true);
                        }

                        if (Input.GetKeyDown(KeyCode.Escape))
                        {
                            CancelCreateArea();
                            ResetCursor();
                        }
                        else if (hitArea.collider.CompareTag("Point"))
                        {
                            // Hovering an existing marker snaps the cursor onto it and turns it
                            // yellow; a click then adds the marker's position rather than the hit
                            // point, so outlines close exactly.
                            _cursorMarker.position = hitArea.collider.transform.position;
                            SetCursorMarkerMaterial(_yellowMarkerMaterial);
                            _snapping = true;

                            if (Input.GetMouseButtonUp(0) && Input.mousePosition == _mousePosition)
                            {
                                // Clicking the first marker closes the outline. Paths never build
                                // a mesh: the path ends once the click below adds this point.
                                if (_pointMarkers.Count > 0 && hitArea.collider.gameObject == _pointMarkers[0])
                                {
                                    if (_createType != 1) // If not pedestrian path
                                    {
                                        // BuildMesh runs only up to its first yield now. This same
                                        // click still falls through to the Point branch below and
                                        // appends the first point again, and BuildMesh removes
                                        // that copy from _polygonPoints next frame.
                                        StartCoroutine(BuildMesh());
                                    }
                                    else
                                    {
                                        _createArea = false;
                                    }
                                    _cursorMarker.gameObject.SetActive(false);
                                }
                            }
                        }
                        else if (!areaPlacementBlocked && hitArea.collider.CompareTag("Terrain"))
                        {
                            // Green means a point may go here: free terrain with placement not
                            // blocked. Anything else, such as another area or a building, shows
                            // red and takes no point.
                            SetCursorMarkerMaterial(_greenAreaMaterial);
                        }
                        else
                        {
                            SetCursorMarkerMaterial(_redMarkerMaterial);
                        }

                        // A click adds a point on terrain at the hit, or on a marker at the
                        // marker's centre; the first area point also creates the area root in
                        // InstantiateObject.
                        if (!areaPlacementBlocked && Input.GetMouseButtonUp(0) && Input.mousePosition == _mousePosition)
                        {
                            if (hitArea.collider.CompareTag("Terrain"))
                            {
                                _instantiatePoint = hitArea.point;
                                _lineRendererPoints.Add(_instantiatePoint);

                                if (_createType == 0)
                                {
                                    InstantiateObject(_instantiatePoint, 0);
                                }
                                else if (_createType == 1)
                                {
                                    InstantiateObject(_instantiatePoint, 1);
                                }
                                _snapping = false;

                                // Each terrain object clicked is recorded once in paintedTerrains.
                                if (!paintedTerrains.Contains(hitArea.collider.gameObject))
                                {
                                    paintedTerrains.Add(hitArea.collider.gameObject);
                                }
                            }
                            else if (hitArea.collider.CompareTag("Point"))
                            {
                                _instantiatePoint = hitArea.collider.transform.position;
                                _lineRendererPoints.Add(_instantiatePoint);

                                if (_createType == 0)
                                {
                                    InstantiateObject(_instantiatePoint, 0);
                                }
                                else if (_createType == 1)
                                {
                                    InstantiateObject(_instantiatePoint, 1);
                                }
                                _snapping = false;
                            }
                        }

                        // A closed path is done: the next path starts a new object.
                        if (!_createArea)
                        {
                            // Areas never reach this on their closing click, because _createArea
                            // stays true until BuildMesh runs next frame and clears the lists
                            // itself.
                            _lineRendererPoints.Clear();
                            _pointMarkers.Clear();
                            _pathInitialized = false;
                        }
                    }
                    else if (!zoomCloserPopupEnabled)
                    {
                        // The ray hit nothing within 1000 units, so the marker is hidden and the
                        // zoom-closer hint is shown once.
                        zoomCloserDelegate(true);
                        zoomCloserPopupEnabled = true;
                        _cursorMarker.gameObject.SetActive(false);
                    }
                }
                else // Raycast for area and object selection
                {
                    // Selection reacts to the left press, not the release; an Area collider
                    // selects its parent root, and a building or tree selects itself.
                    if (Physics.Raycast(ray, out RaycastHit hitSelection, 1000))
                    {
                        if (Input.GetMouseButtonDown(0))
                        {
                            Debug.Log(hitSelection.collider.tag);
                            if (hitSelection.collider.CompareTag("Area"))
                            {
                                SelectArea(hitSelection.collider.transform.parent.gameObject);
                            }
                            else if (hitSelection.collider.CompareTag("Building") || hitSelection.collider.CompareTag("Tree"))
                            {
                                SelectObject(hitSelection.collider.gameObject);
                            }
                        }
                    }
                    else if (_previousHighlightedArea != null)
                    {
                        // The ray missed everything, so any highlighted area gets its colour back.
                        ReturnOldColor();
                    }
                }
            }
            else if (_cursorMarker.gameObject.activeInHierarchy)
            {
                // Over the UI, or in large-map or first-person mode, the marker and any zoom hint
                // are hidden once.
                _cursorMarker.gameObject.SetActive(false);
                if (zoomCloserPopupEnabled)
                {
                    zoomCloserDelegate(false);
                    zoomCloserPopupEnabled = false;
                }
            }
        }

        /// <summary>
        /// Called each frame while the cursor is over an allowed area. It selects that area, so the
        /// UI shows its square metres while hovering, and on a click creates the object through
        /// InstantiateObject with the hit Area child as parent.
        /// </summary>
        private void PlaceObject(GameObject hitObject, Vector3 hitPoint)
        {
            if (!buildingPlacementBlocked)
            {
                if (_cursorObjectMarkerMaterialChanged)
                {
                    SetCursorMarkerMaterial(_buildingWhiteTransparentMaterial);
                }
                _cursorObjectMarkerMaterialChanged = true;

                // hitObject is the Area child, so its parent is the area root that gets selected.
                SelectArea(hitObject.transform.parent.gameObject);

                if (Input.GetMouseButtonUp(0) && Input.mousePosition == _mousePosition)
                {
                    _instantiatePoint = hitPoint;
                    _parentArea = hitObject;

                    InstantiateObject(_instantiatePoint, 2);
                }
            }
            else
            {
                SetCursorMarkerMaterial(_buildingRedTransparentMaterial);
            }

        }

        /// <summary>
        /// Type 0 adds an area point and creates the area root on the first point. Type 1 adds a
        /// path point and creates the path object on the first. Type 2 creates the chosen building
        /// or tree unless _objectInitialized is set.
        /// </summary>
        private void InstantiateObject(Vector3 hitPoint, int type)
        {
            if (type == 0)
            {
                //polygon points for CGAL
                UnityEngine.Vector2 unityPoint = new UnityEngine.Vector2(hitPoint.x, hitPoint.z);
                _polygonPoints.Add(unityPoint.ToCGALPoint2d());

                //instantiate area
                if (!_areaInitialized)
                {
                    // The area root sits at the first clicked point, which BuildMesh later uses as
                    // the polygon's origin.
                    _area = Instantiate(_areaPrefab, hitPoint, Quaternion.identity);
                    _area.tag = "Area";
                    InitializeArea();
                }

                InstantiatePointMarkers(hitPoint);
            }
            else if (type == 1)
            {
                //path points for unity
                _pathPoints.Add(hitPoint);

                //instantiate path
                if (!_pathInitialized)
                {
                    // Path points stay in world space, so the path object sits at the origin.
                    _path = Instantiate(_pathPrefab, Vector3.zero, Quaternion.identity);
                    _path.tag = "Path";
                    InitializePath();
                }

                InstantiatePointMarkers(hitPoint);
            }
            else if (type == 2) // Objects
            {
                if (!_objectInitialized)
                {
                    InitializeObject();
                }
            }
        }

        /// <summary>
        /// Ends object placement and restores the marker prefab's mesh, with the collider using
        /// that mesh but disabled, a red material and the marker hidden. Drawing flags are left as
        /// they are.
        /// </summary>
        private void ResetCursor()
        {
            _createObject = false;
            _cursorMarkerMeshFilter.mesh = _cursorMarkerPrefab.GetComponent<MeshFilter>().sharedMesh;
            _cursorMarker.GetComponent<MeshCollider>().sharedMesh = _cursorMarkerMeshFilter.mesh;
            _cursorMarker.GetComponent<MeshCollider>().enabled = false;
            SetCursorMarkerMaterial(_redMarkerMaterial);
            _cursorMarker.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each marker is parented to the draft it belongs to, so destroying the draft removes its
        /// markers too; the line is then refreshed to include the new point.
        /// </summary>
        private void InstantiatePointMarkers(Vector3 hitPoint)
        {
            _pointMarker = Instantiate(_pointPrefab, hitPoint, Quaternion.identity);

            if (_createType == 0) // If area
            {
                _pointMarker.transform.parent = _area.transform;
            }
            else if (_createType == 1) // If path
            {
                _pointMarker.transform.parent = _path.transform;
            }

            _pointMarkers.Add(_pointMarker);

            // InitializeArea or InitializePath runs before the first marker, so _lineRenderer is
            // already set from the first point on.
            if (_lineRenderer != null)
            {
                UpdateLineRenderer();
            }
        }

        /// <summary>
        /// Turns off the previously selected area's outline; that area must carry a LineRenderer.
        /// </summary>
        private void DisableLineRenderer()
        {
            if (_previousSelectedArea != null)
            {
                _previousSelectedArea.GetComponent<LineRenderer>().enabled = false;
            }
        }

        /// <summary>
        /// Copies every stored point into _lineRenderer, so an empty list leaves a line with no
        /// positions. Paths are drawn open; areas keep whatever loop setting their prefab's
        /// LineRenderer has.
        /// </summary>
        private void UpdateLineRenderer()
        {
            _lineRenderer.positionCount = _lineRendererPoints.Count;

            for (int i = 0; i < _lineRendererPoints.Count; i++)
            {
                _lineRenderer.SetPosition(i, _lineRendererPoints[i]);
            }

            if (_createType == 1)
            {
                _lineRenderer.loop = false;
            }
        }

        /// <summary>
        /// Shows the new area's outline and selects it, so it draws white and Delete acts on it;
        /// setting _areaInitialized then releases the waiting area-type coroutine.
        /// </summary>
        private void InitializeArea()
        {
            _lineRenderer = _area.GetComponent<LineRenderer>();
            _lineRenderer.enabled = true;
            SelectArea(_area);
            _areaInitialized = true;
        }

        /// <summary>
        /// Throws away the current draft: lists emptied, the line cut to zero points while a draft
        /// exists, then the draft destroyed. The line update has to come before DestroyDraft, which
        /// clears the flags that guard it.
        /// </summary>
        private void CancelCreateArea()
        {
            _polygonPoints.Clear();
            _lineRendererPoints.Clear();
            if (_areaInitialized || _pathInitialized)
            {
                UpdateLineRenderer();
            }
            _pointMarkers.Clear();
            DestroyDraft();
            _createArea = false;
            // Blocks point placement until the next start clears it.
            _areaCreationCancelled = true;
        }

        /// <summary>
        /// Destroys the area or path being drawn, once its first point is set. A finished area or
        /// path is left alone.
        /// </summary>
        private void DestroyDraft()
        {
            if (_createType == 0 && _areaInitialized)
            {
                Destroy(_area);
            }
            else if (_createType == 1 && _pathInitialized)
            {
                Destroy(_path);
            }
            _areaInitialized = false;
            _pathInitialized = false;
        }

        /// <summary>
        /// Starts drawing an area of type 0 residential, 1 services or 2 green; the matching
        /// coroutine waits for the first point before styling it. After a cancel, the second branch
        /// calls this once more, and that call takes the first branch.
        /// </summary>
        private void StartCreateArea(int areaType)
        {
            ResetCursor();

            if (!_areaCreationCancelled)
            {
                _createArea = true;
                _createType = 0;

                // Any other areaType still starts drawing, but with no styling coroutine.
                if (areaType == 0)
                {
                    StartCoroutine(ResidentialArea());
                }
                else if (areaType == 1)
                {
                    StartCoroutine(ServicesArea());
                }
                else if (areaType == 2)
                {
                    StartCoroutine(GreenArea());
                }

                _cursorMarker.gameObject.SetActive(true);
            }
            else
            {
                // After an Escape cancel, the flags are cleared first, then drawing starts.
                _createArea = false;
                _areaCreationCancelled = false;
                _areaInitialized = false;
                StartCreateArea(areaType);
            }

        }

        /// <summary>
        /// Waits for the first point, then gives the area its material, the name Update checks when
        /// placing objects, and the projection material used by ProjectToTerrain.
        /// </summary>
        private IEnumerator ResidentialArea()
        {
            yield return new WaitUntil(() => _areaInitialized);
            _area.GetComponent<MeshRenderer>().sharedMaterial = _residentialAreaMaterial;
            _area.gameObject.name = "ResidentialArea";
            _projectAreaMaterialCurrent = _projectAreaMaterialResidential;
        }

        /// <summary>
        /// Same as ResidentialArea, for services areas.
        /// </summary>
        private IEnumerator ServicesArea()
        {
            yield return new WaitUntil(() => _areaInitialized);
            _area.GetComponent<MeshRenderer>().sharedMaterial = _servicesAreaMaterial;
            _area.gameObject.name = "ServicesArea";
            _projectAreaMaterialCurrent = _projectAreaMaterialServices;
        }

        /// <summary>
        /// Same as ResidentialArea, for green areas.
        /// </summary>
        private IEnumerator GreenArea()
        {
            yield return new WaitUntil(() => _areaInitialized);
            _area.GetComponent<MeshRenderer>().sharedMaterial = _greenAreaMaterial;
            _area.gameObject.name = "GreenArea";
            _projectAreaMaterialCurrent = _projectAreaMaterialGreen;
        }

        /// <summary>
        /// Saves the area's _BaseColor and sets its alpha to 1, keeping the colour. Reading
        /// .material gives this renderer its own material instance, so only this area changes.
        /// </summary>
        private void HighlightArea(GameObject selectedArea)
        {
            _previousHighlightedAreaColor = selectedArea.GetComponent<MeshRenderer>().material.GetColor("_BaseColor");
            _newHighlightedAreaColor = new Color(_previousHighlightedAreaColor.r, _previousHighlightedAreaColor.g, _previousHighlightedAreaColor.b, 1);
            selectedArea.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", _newHighlightedAreaColor);
            _areaHighlighted = true;
            _previousHighlightedArea = selectedArea;
        }

        /// <summary>
        /// Uses the area and colour stored by HighlightArea, putting the saved RGB back with alpha
        /// 0.785.
        /// </summary>
        private void ReturnOldColor()
        {
            _previousHighlightedAreaColor = new Color(_previousHighlightedAreaColor.r, _previousHighlightedAreaColor.g, _previousHighlightedAreaColor.b, 0.785f);
            _previousHighlightedArea.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", _previousHighlightedAreaColor);
            _areaHighlighted = false;
        }

        /// <summary>
        /// Clears any previous area or object selection and turns the area's outline and point
        /// markers white. It then sums the area's residential square metres and reports them, with
        /// "none" for the object.
        /// </summary>
        private void SelectArea(GameObject selectedArea)
        {
            if (_previousSelectedArea != null)
            {
                DeselectArea();
            }
            if (_previousSelectedObject != null)
            {
                DeselectObject();
            }
            _selectedArea = selectedArea;
            selectedArea.GetComponent<LineRenderer>().material = _whiteMarkerMaterial;

            //point markers
            MeshRenderer[] selectedChildren = selectedArea.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer selectedChild in selectedChildren)
            {
                if (selectedChild.gameObject.name == "PointPrefab(Clone)")
                {
                    selectedChild.material = _whiteMarkerMaterial;
                }
            }
            _previousSelectedArea = selectedArea;

            // E.g. two kind-01 buildings at 150 and one kind-03 at 400 give 2 × 150 + 400 = 700.
            selectedAreaSqm = 0;
            //calculate residential area SQM
            Transform[] residentialBuildings01 = _selectedArea.transform.FindChildren("BuildingPrefab01(Clone)");
            selectedAreaSqm += residentialBuildings01.Length * _residentialBuilding01Sqm;
            Transform[] residentialBuildings02 = _selectedArea.transform.FindChildren("BuildingPrefab02(Clone)");
            selectedAreaSqm += residentialBuildings02.Length * _residentialBuilding02Sqm;
            Transform[] residentialBuildings03 = _selectedArea.transform.FindChildren("BuildingPrefab03(Clone)");
            selectedAreaSqm += residentialBuildings03.Length * _residentialBuilding03Sqm;

            selectAreaDelegate(selectedAreaSqm);
            selectObjectDelegate("none");
        }

        /// <summary>
        /// Needs _previousSelectedArea set; it turns that area's outline and markers black and
        /// reports 0, but leaves _previousSelectedArea pointing at it.
        /// </summary>
        private void DeselectArea()
        {
            _selectedArea = null;
            _previousSelectedArea.GetComponent<LineRenderer>().material = _blackMarkerMaterial;
            MeshRenderer[] previousChildren = _previousSelectedArea.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer selectedChild in previousChildren)
            {
                if (selectedChild.gameObject.name == "PointPrefab(Clone)")
                {
                    selectedChild.material = _blackMarkerMaterial;
                }
            }
            selectAreaDelegate(0);
        }

        /// <summary>
        /// Clears any other selection. Buildings swap to the white material and remember their own
        /// so DeselectObject can put it back; trees keep theirs.
        /// </summary>
        private void SelectObject(GameObject selectedObject)
        {
            if (_previousSelectedArea != null)
            {
                DeselectArea();
            }
            if (_previousSelectedObject != null)
            {
                DeselectObject();
            }
            if (selectedObject.CompareTag("Building"))
            {
                _previousSelectedObjectMaterial = selectedObject.GetComponent<MeshRenderer>().material;
                selectedObject.GetComponent<MeshRenderer>().material = _buildingWhiteMaterial;
            }
            _selectedObject = selectedObject;
            _previousSelectedObject = selectedObject;

            selectObjectDelegate(selectedObject.name);
            selectAreaDelegate(0);
        }

        private void DeselectObject()
        {
            _selectedObject = null;
            if (_previousSelectedObject.CompareTag("Building"))
            {
                _previousSelectedObject.GetComponent<MeshRenderer>().material = _previousSelectedObjectMaterial;
            }
        }

        /// <summary>
        /// Closes the drawn outline: drops the repeated closing point and builds a CGAL polygon,
        /// made counter-clockwise when simple and moved so the area root is its origin. It then
        /// creates the mesh child, resets drawing state and hands over to ProjectToTerrain.
        /// </summary>
        private IEnumerator BuildMesh()
        {
            // Waits a frame so the closing click has appended the first point again before it is
            // removed below.
            yield return null;

            //remove last instantiated point
            _polygonPoints.RemoveAt(_polygonPoints.Count - 1);

            //make polygon
            Polygon = new Polygon2<EEK>(_polygonPoints.ToArray());

            //if not counter-clockwise, make counter-clockwise
            if (Polygon.IsSimple && !Polygon.IsCounterClockWise)
            {
                // Only simple polygons are checked for orientation; a self-crossing outline is
                // passed on as drawn.
                Polygon.Reverse();
            }

            //translate polygon to underlying unity terrain
            CGALDotNetGeometry.Numerics.Point2d areaCenterPoint = new CGALDotNetGeometry.Numerics.Point2d(_area.transform.position.x, _area.transform.position.z);
            // E.g. area root at x 50, z 80 and a point at (53, 84) becomes (3, 4); the first point
            // becomes (0, 0).
            Polygon.Translate(-areaCenterPoint);

            //create mesh
            _areaCGAL = Polygon.ToUnityMesh("polygon", _area.transform.position, _greenAreaMaterial);
            _areaCGAL.transform.parent = _area.transform;
            _areaCGAL.tag = "Area";
            _areaCGAL.name = "Area";

            //rotate for unity
            Mesh areaMesh = _areaCGAL.transform.GetComponent<MeshFilter>().mesh;
            Quaternion rotation = Quaternion.Euler(0, 90, 0);
            for (int i = 0; i < areaMesh.vertices.Length; i++)
            {
                areaMesh.vertices[i] = rotation * areaMesh.vertices[i];
            }
            areaMesh.RecalculateNormals();
            _areaCGAL.transform.GetComponent<MeshFilter>().mesh = areaMesh;

            // Drawing state is cleared so the next click starts a new area.
            _polygonPoints.Clear();
            _pointMarkers.Clear();
            _lineRendererPoints.Clear();
            _createArea = false;
            _areaInitialized = false;

            ProjectToTerrain();
        }

        /// <summary>
        /// Lifts each flat vertex onto the terrain with a ray from height 100 straight down, 200
        /// units long, hitting only the Terrain layer, plus 1 unit. E.g. vertex (3, 4, 0) under a
        /// root at (50, 0, 80) casts from (53, 100, 84); a hit at height 12 gives (53, 13, 84),
        /// stored as (3, 13, 4). A miss leaves height 100 before the root is subtracted.
        /// </summary>
        private void ProjectToTerrain()
        {
            Vector3[] localVertices = _areaCGAL.GetComponent<MeshFilter>().sharedMesh.vertices;
            List<Vector3> localVerticesList = new List<Vector3>();
            for (int i = 0; i < localVertices.Length; i++)
            {
                // Mesh x and y are the polygon's 2D coordinates, so y maps to world z.
                Vector3 newCastPoint = new Vector3(localVertices[i].x + _area.transform.position.x, 100, localVertices[i].y + _area.transform.position.z);
                localVerticesList.Add(newCastPoint);

                if (Physics.Raycast(newCastPoint, Vector3.down, out RaycastHit localHit, 200, _terrainLayermask))
                {
                    localVerticesList[i] = new Vector3(localHit.point.x, localHit.point.y + 1f, localHit.point.z);
                }

                localVerticesList[i] = localVerticesList[i] - _area.transform.position;
            }
            // The shared mesh is changed in place, so the MeshFilter and the collider added next
            // both use the lifted vertices.
            _areaMesh = _areaCGAL.GetComponent<MeshFilter>().sharedMesh;
            _areaMesh.vertices = localVerticesList.ToArray();

            //add collider
            _areaCGAL.AddComponent<MeshCollider>();
            _areaCGAL.GetComponent<MeshCollider>().sharedMesh = _areaMesh;

            _areaMesh.RecalculateBounds();
            // The new area stays recorded as the previous selection, so a later select or right
            // click resets its outline.
            _previousSelectedArea = _area;
            _previousAreaMaterial = _areaCGAL.GetComponent<MeshRenderer>().material;
            // The child renders with the area type's projection material; its old material is kept
            // in _previousAreaMaterial.
            _areaCGAL.GetComponent<MeshRenderer>().material = _projectAreaMaterialCurrent;
            _areas.Add(_areaCGAL);

            StartCoroutine(TerrainTextureProjection());
        }

        /// <summary>
        /// Repaints the terrain from all areas. After one frame, each surviving area gets layer 10
        /// and its renderer turned on, the projector runs, and WaitForProjectionFinish undoes this
        /// half a second later.
        /// </summary>
        private IEnumerator TerrainTextureProjection()
        {
            yield return null;

            //change layer to 10              we need to project the texture on the area even if it's disabled
            if (_areas.Count != 0)
            {
                foreach (GameObject area in _areas)
                {
                    if (area != null)
                    {
                        area.gameObject.layer = 10;
                        area.GetComponent<MeshRenderer>().enabled = true;
                    }
                }
            }

            terrainAlphaMapProjector.Project();
            StartCoroutine(WaitForProjectionFinish());
        }

        /// <summary>
        /// A fixed 0.5 s is the only thing that marks the end of projection. Afterwards areas go
        /// back to layer 9 and are hidden, and ResetCursor also ends any object placement under
        /// way.
        /// </summary>
        private IEnumerator WaitForProjectionFinish()
        {
            //wait for texture projection to finish
            yield return new WaitForSeconds(0.5f);

            foreach (GameObject area in _areas)
            {
                if (area != null)
                {
                    //change layer back to 9
                    area.gameObject.layer = 9;
                    area.GetComponent<MeshRenderer>().enabled = false;
                }
            }
            ResetCursor();
        }

        /// <summary>
        /// Same as InitializeArea for paths, without selecting anything.
        /// </summary>
        private void InitializePath()
        {
            _lineRenderer = _path.GetComponent<LineRenderer>();
            _lineRenderer.enabled = true;
            _pathInitialized = true;
        }

        /// <summary>
        /// Starts drawing a path; only type 0 starts a waiting coroutine, and other types still
        /// draw with _createType 1. Unlike StartCreateArea, it clears the cancel flag directly.
        /// </summary>
        private void StartCreateTransportNetwork(int transportNetworkType)
        {
            ResetCursor();
            _areaCreationCancelled = false;
            _createArea = true;
            _createType = 1;

            if (transportNetworkType == 0)
            {
                StartCoroutine(PedestrianPath());
            }
        }

        /// <summary>
        /// Only waits for the first path point; nothing follows it.
        /// </summary>
        private IEnumerator PedestrianPath()
        {
            yield return new WaitUntil(() => _pathInitialized);
        }

        /// <summary>
        /// Picks the builder for _createObjectType; other values create nothing.
        /// </summary>
        private void InitializeObject()
        {
            if (_createObjectType == 0)
            {
                ResidentialBuilding();
            }
            else if (_createObjectType == 1)
            {
                ServiceBuilding();
            }
            else if (_createObjectType == 2)
            {
                Tree();
            }
        }

        /// <summary>
        /// CreateBuilding starts the marker coroutine before these fields are set; the coroutine's
        /// one-frame wait lets the assignments land before it reads them.
        /// </summary>
        private void StartCreateResidentialBuilding(int residentialBuildingType)
        {
            CreateBuilding();

            _createObjectType = 0;
            _createObjectSubType = residentialBuildingType;
        }

        private void StartCreateServiceBuilding(int serviceBuildingType)
        {
            CreateBuilding();

            _createObjectType = 1;
            _createObjectSubType = serviceBuildingType;
        }

        private void StartCreateTree(int treeType)
        {
            CreateBuilding();

            _createObjectType = 2;
            _createObjectSubType = treeType;
        }

        /// <summary>
        /// Switches from drawing to placement.
        /// </summary>
        private void CreateBuilding()
        {
            _createArea = false;
            _createObject = true;

            StartCoroutine(ChangeCursorObjectMarker());
        }

        /// <summary>
        /// Residential buildings go 1 unit below the marker and add their square metres, each
        /// sub-type with its own size field.
        /// </summary>
        private void ResidentialBuilding()
        {
            if (_createObjectSubType == 0)
            {
                _object = Instantiate(_residentialBuildingPrefab01, _cursorMarker.position + Vector3.down, _cursorMarker.rotation);
                sqmCounterDelegate(_residentialBuilding01Sqm);
            }
            else if (_createObjectSubType == 1)
            {
                _object = Instantiate(_residentialBuildingPrefab02, _cursorMarker.position + Vector3.down, _cursorMarker.rotation);
                sqmCounterDelegate(_residentialBuilding02Sqm);
            }
            else if (_createObjectSubType == 2)
            {
                _object = Instantiate(_residentialBuildingPrefab03, _cursorMarker.position + Vector3.down, _cursorMarker.rotation);
                sqmCounterDelegate(_residentialBuilding03Sqm);
            }

            FinalizeBuilding();
        }

        /// <summary>
        /// Service buildings go 2 units below the marker and add no square metres.
        /// </summary>
        private void ServiceBuilding()
        {
            if (_createObjectSubType == 0)
            {
                _object = Instantiate(_serviceBuildingPrefab01, _cursorMarker.position + Vector3.down * 2f, _cursorMarker.rotation);
            }
            else if (_createObjectSubType == 1)
            {
                _object = Instantiate(_serviceBuildingPrefab02, _cursorMarker.position + Vector3.down * 2f, _cursorMarker.rotation);
            }
            else if (_createObjectSubType == 2)
            {
                _object = Instantiate(_serviceBuildingPrefab03, _cursorMarker.position + Vector3.down * 2f, _cursorMarker.rotation);
            }

            FinalizeBuilding();
        }

        /// <summary>
        /// Trees go 2 units below the marker with a random yaw from 0 to 360 degrees. The Tree tag
        /// is set after FinalizeBuilding and replaces its Building tag, and the tree counter rises
        /// by one.
        /// </summary>
        private void Tree()
        {
            if (_createObjectSubType == 0)
            {
                _object = Instantiate(_treePrefab01, _cursorMarker.position + Vector3.down * 2f, _cursorMarker.rotation);
            }
            else if (_createObjectSubType == 1)
            {
                _object = Instantiate(_treePrefab02, _cursorMarker.position + Vector3.down * 2f, _cursorMarker.rotation);
            }
            else if (_createObjectSubType == 2)
            {
                _object = Instantiate(_treePrefab03, _cursorMarker.position + Vector3.down * 2f, _cursorMarker.rotation);
            }

            FinalizeBuilding();
            _object.transform.rotation = Quaternion.Euler(new Vector3(0, Random.Range(0f, 360f), 0));
            _object.tag = "Tree";

            treesCounterDelegate(1);
        }

        /// <summary>
        /// Needs _object and _parentArea set. It parents the object to the hit Area child, so
        /// deleting the area deletes it too, puts it on the Area layer and enables its prefab's
        /// collider: a box for buildings, a capsule for trees.
        /// </summary>
        private void FinalizeBuilding()
        {
            _object.transform.parent = _parentArea.transform;
            _object.tag = "Building";
            _object.layer = LayerMask.NameToLayer("Area");
            if (_createObjectType != 2)
            {
                _object.GetComponent<BoxCollider>().enabled = true; // Enable box collider for buildings
            }
            else
            {
                _object.GetComponent<CapsuleCollider>().enabled = true; // Enable capsule collider for trees
            }
        }

        /// <summary>
        /// Swaps the marker mesh for the chosen prefab's, gives the marker's collider the same mesh
        /// and paints it with the see-through white material. The first yield lets the start
        /// handler set the type fields first.
        /// </summary>
        private IEnumerator ChangeCursorObjectMarker()
        {
            yield return null;
            _cursorMarker.gameObject.SetActive(true);
            _cursorMarker.localScale = Vector3.one; // Scale up marker for object placement

            // Residential Building changes cursor mesh
            if (_createObjectType == 0)
            {
                if (_createObjectSubType == 0)
                {
                    _cursorMarkerMeshFilter.mesh = _residentialBuildingPrefab01.GetComponent<MeshFilter>().sharedMesh;
                }
                else if (_createObjectSubType == 1)
                {
                    _cursorMarkerMeshFilter.mesh = _residentialBuildingPrefab02.GetComponent<MeshFilter>().sharedMesh;
                }
                else if (_createObjectSubType == 2)
                {
                    _cursorMarkerMeshFilter.mesh = _residentialBuildingPrefab03.GetComponent<MeshFilter>().sharedMesh;
                }
            }
            else if (_createObjectType == 1) // Service Building changes cursor mesh
            {
                if (_createObjectSubType == 0)
                {
                    _cursorMarkerMeshFilter.mesh = _serviceBuildingPrefab01.GetComponent<MeshFilter>().sharedMesh;
                }
                else if (_createObjectSubType == 1)
                {
                    _cursorMarkerMeshFilter.mesh = _serviceBuildingPrefab02.GetComponent<MeshFilter>().sharedMesh;
                }
                else if (_createObjectSubType == 2)
                {
                    _cursorMarkerMeshFilter.mesh = _serviceBuildingPrefab03.GetComponent<MeshFilter>().sharedMesh;
                }
            }
            else if (_createObjectType == 2) // Tree changes cursor mesh
            {
                if (_createObjectSubType == 0)
                {
                    _cursorMarkerMeshFilter.mesh = _treePrefab01.GetComponent<MeshFilter>().sharedMesh;
                }
                else if (_createObjectSubType == 1)
                {
                    _cursorMarkerMeshFilter.mesh = _treePrefab02.GetComponent<MeshFilter>().sharedMesh;
                }
                else if (_createObjectSubType == 2)
                {
                    // This tree prefab keeps its mesh on the named child rather than on the root.
                    _cursorMarkerMeshFilter.mesh = _treePrefab03.transform.Find("Acer platanoides age50 LoD2").GetComponent<MeshFilter>().sharedMesh;
                }
            }

            // Set mesh and material
            _cursorMarker.GetComponent<MeshCollider>().sharedMesh = _cursorMarkerMeshFilter.mesh;
            SetCursorMarkerMaterial(_buildingWhiteTransparentMaterial);
            _cursorObjectMarkerChanged = true;
        }

        /// <summary>
        /// Renderer.materials returns an array; each slot is replaced and the array assigned back,
        /// which is what applies the change to every submesh.
        /// </summary>
        private void SetCursorMarkerMaterial(Material material)
        {
            Material[] materials = _cursorMarkerMeshRenderer.materials;
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i] = material;
            }
            _cursorMarkerMeshRenderer.materials = materials;
        }

        /// <summary>
        /// Only flips the flag; Update does the camera and player switching.
        /// </summary>
        private void ToggleFirstPersonMode()
        {
            if (_firstPersonMode == true)
            {
                _firstPersonMode = false;
            }
            else
            {
                _firstPersonMode = true;
            }
        }

        #region Drawlines
        public bool drawLines;
        private Material lineMaterial;

        #endregion

    }
}
