/*
 * Lets the user draw polygon areas and open paths on a terrain, and place buildings and trees
 * inside those areas. UI events subscribed in Start set the mode flags, and each Update branches
 * on them: object placement, area or path drawing, or hovering and selecting existing areas. While
 * drawing, each click on a Terrain or Point collider adds a vertex to the line lists and a marker.
 * The first click also spawns the area or path object. Clicking the first marker of an area runs
 * BuildMesh, which triangulates the 2D points with the Triangulation2DSystem library and drops
 * every mesh vertex onto the terrain by raycast. Static events report tree and square-metre
 * changes, and static flags let other code block placement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using mattatz.Triangulation2DSystem;
using VirtualGreenPlanner.UI;

namespace VirtualGreenPlanner
{
    public class CreateAreaTriangulation : MonoBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// Every raycast in Update starts from this camera's ray through the mouse position.
        /// </summary>
        [SerializeField] private UnityEngine.Camera _rayCastCamera;

        /// <summary>
        /// True while an area or a path is being drawn; _createType tells which: 0 for an area
        /// polygon, 1 for a path, -1 before any start request.
        /// </summary>
        [SerializeField] private bool _createArea = false;
        private int _createType = -1;

        /// <summary>
        /// Object mode flag; _createObjectType is 0 residential, 1 service, 2 tree, and the subtype
        /// 0 to 2 picks one of three prefabs. Any other subtype leaves _object unchanged.
        /// </summary>
        [SerializeField] private bool _createObject = false;
        private int _createObjectType = -1;
        private int _createObjectSubType = -1;

        /// <summary>
        /// _angle goes to the Triangulation2D constructor and _threshold to Utils2D.Constrain, both
        /// in BuildMesh.
        /// </summary>
        [SerializeField, Range(1, 300)] private float _angle = 20f;
        [SerializeField, Range(0.2f, 200f)] private float _threshold = 1.5f;

        /// <summary>
        /// World positions drawn by the current LineRenderer, in click order.
        /// </summary>
        private List<Vector3> _lineRendererPoints = new List<Vector3>();
        /// <summary>
        /// Area vertices only, stored as (world x, world z) for the 2D triangulator.
        /// </summary>
        private List<Vector2> _polygonPoints = new List<Vector2>();
        private List<Vector3> _pathPoints = new List<Vector3>();
        /// <summary>
        /// One marker per click; index 0 is the first marker, which is the target that closes an
        /// area.
        /// </summary>
        private List<GameObject> _pointMarkers = new List<GameObject>();

        private mattatz.Triangulation2DSystem.Triangle2D[] _triangles;
        private MeshFilter _meshFilter;
        private MeshCollider _areaMeshCollider;

        private LayerMask _terrainLayermask;
        private LayerMask _areaLayermask;

        private LineRenderer _lineRenderer;

        [SerializeField] private GameObject _areaPrefab;
        private GameObject _area;

        private Mesh _areaMesh;

        /// <summary>
        /// _selectedArea is what the Delete key destroys. DeselectArea nulls it but keeps
        /// _previousSelectedArea, so the next SelectArea can still reset that area's outline
        /// colour.
        /// </summary>
        private GameObject _selectedArea;
        private GameObject _previousSelectedArea;

        private GameObject _parentArea;

        [SerializeField] private GameObject _pathPrefab;
        private GameObject _path;

        private GameObject _object;

        /// <summary>
        /// Any code can set these. areaPlacementBlocked stops vertex clicks and turns the marker
        /// red; buildingPlacementBlocked does the same for buildings and trees.
        /// </summary>
        public static bool areaPlacementBlocked = false;
        public static bool buildingPlacementBlocked = false;
        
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

        /// <summary>
        /// Set on the first click of a new area and cleared when the area is finished or cancelled.
        /// The material coroutines wait on it, and it decides whether a click spawns a new area
        /// prefab.
        /// </summary>
        [SerializeField] private bool _areaInitialized = false;
        [SerializeField] private bool _pathInitialized = false;
        /// <summary>
        /// InstantiateObject only builds a building or tree while this is false.
        /// </summary>
        [SerializeField] private bool _objectInitialized = false;

        [SerializeField] private Transform _cursorMarker;
        [SerializeField] private GameObject _cursorMarkerPrefab;
        [SerializeField] private Vector3 _cursorMarkerSphereScale = Vector3.one;
        private MeshFilter _cursorMarkerMeshFilter;
        private MeshRenderer _cursorMarkerMeshRenderer;
        /// <summary>
        /// Set once ChangeCursorObjectMarker has swapped the marker mesh.
        /// </summary>
        private bool _cursorObjectMarkerChanged;

        [SerializeField] private GameObject _residentialBuildingPrefab01;
        [SerializeField] private GameObject _residentialBuildingPrefab02;
        [SerializeField] private GameObject _residentialBuildingPrefab03;

        [SerializeField] private GameObject _serviceBuildingPrefab01;
        [SerializeField] private GameObject _serviceBuildingPrefab02;
        [SerializeField] private GameObject _serviceBuildingPrefab03;

        [SerializeField] private GameObject _treePrefab01;
        [SerializeField] private GameObject _treePrefab02;
        [SerializeField] private GameObject _treeAcerPlatanoidesPrefab;

        [SerializeField] private GameObject _pointPrefab;
        private GameObject _pointMarker;
        private GameObject[] _previousPointMarkers;

        [SerializeField] private GameObject _vertexMarker;

        /// <summary>
        /// True while the cursor snaps to an existing Point, false again after a vertex click.
        /// </summary>
        private bool _snapping = false;

        private Vector3 _instantiatePoint;

        /// <summary>
        /// Screen position of the last mouse press. A release counts as a click only at exactly
        /// this position, so a drag of even one pixel places nothing.
        /// </summary>
        private Vector3 _mousePosition;

        /// <summary>
        /// While true, the area-mode raycast branch is skipped, so clicks add no vertices.
        /// </summary>
        private bool _areaCreationCancelled = false;

        private bool _areaHighlighted = false;
        private GameObject _previousHighlightedArea;
        private Color _previousHighlightedAreaColor;
        private Color _newHighlightedAreaColor;

        /// <summary>
        /// Remembers whether zoomCloserDelegate(true) was raised, so each change is raised only
        /// once.
        /// </summary>
        [SerializeField] private bool zoomCloserPopupEnabled = false;

        /// <summary>
        /// Raised with signed deltas: +1 for each tree placed, and minus the count when an area is
        /// deleted.
        /// </summary>
        public delegate void TreesCounterDelegate(int trees);
        public static event TreesCounterDelegate treesCounterDelegate;

        /// <summary>
        /// Deltas in square metres: 1600, 2880 and 5200 for residential subtypes 0, 1 and 2, and
        /// negative counts on delete.
        /// </summary>
        public delegate void SqmCounterDelegate(int sqm);
        public static event SqmCounterDelegate sqmCounterDelegate;

        public delegate void ZoomCloserDelegate(bool isActive);
        public static event ZoomCloserDelegate zoomCloserDelegate;

        #endregion

        #region Unity Functions

        // Start is called before the first frame update
        private void Start()
        {
            // These masks drive the terrain projection raycast and the idle hover raycast.
            _terrainLayermask = LayerMask.GetMask("Terrain");
            _areaLayermask = LayerMask.GetMask("Area");

            _cursorMarkerMeshFilter = _cursorMarker.GetComponent<MeshFilter>();
            _cursorMarkerMeshRenderer = _cursorMarker.GetComponent<MeshRenderer>();

            // The UI raises these events to enter area, path or object mode.
            UIControllerUI.createAreaDelegate += StartCreateArea;
            UIControllerUI.createTransportNetworkDelegate += StartCreateTransportNetwork;

            UIControllerUI.createResidentialBuildingDelegate += StartCreateResidentialBuilding;
            UIControllerUI.createServiceBuildingDelegate += StartCreateServiceBuilding;
            UIControllerUI.createTreeDelegate += StartCreateTree;
        }

        private void OnDestroy()
        {
            // The events are static, so without these removals they would keep calling this
            // destroyed component.
            UIControllerUI.createAreaDelegate -= StartCreateArea;
            UIControllerUI.createTransportNetworkDelegate -= StartCreateTransportNetwork;

            UIControllerUI.createResidentialBuildingDelegate -= StartCreateResidentialBuilding;
            UIControllerUI.createServiceBuildingDelegate -= StartCreateServiceBuilding;
            UIControllerUI.createTreeDelegate -= StartCreateTree;
        }

        // Update is called once per frame
        private void Update()
        {
            // Input is handled only when the pointer is off the UI and not in large map mode.
            // Otherwise the else branch hides the marker and closes the zoom popup.
            if (!UIControllerUI.cursorOverUI && !UIControllerUI.largeMapMode)
            {
                Ray ray = _rayCastCamera.ScreenPointToRay(Input.mousePosition);

                if ((Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)))
                {
                    _mousePosition = Input.mousePosition;
                }

                // A right-click release without a drag deselects, but only when no creation mode
                // is active.
                if (Input.GetMouseButtonUp(1) && Input.mousePosition == _mousePosition && _previousSelectedArea != null &&
                    !_createObject && !_createArea)
                {                   
                    DeselectArea();
                }

                // Counters are reduced before the area is destroyed. Example: an area with 2
                // children named Tree and one BuildingPrefab02(Clone) gives
                // treesCounterDelegate(-2), then sqmCounterDelegate(0), (-2880) and (0). All three
                // sqm calls happen even for zero counts.
                if (Input.GetKeyDown(KeyCode.Delete) && _selectedArea != null)
                {
                    Transform[] trees = _selectedArea.transform.FindChildren("Tree");
                    treesCounterDelegate(-trees.Length);

                    Transform[] buildingsS = _selectedArea.transform.FindChildren("BuildingPrefab01(Clone)");
                    sqmCounterDelegate(-buildingsS.Length * 1600);
                    Transform[] buildingsM = _selectedArea.transform.FindChildren("BuildingPrefab02(Clone)");
                    sqmCounterDelegate(-buildingsM.Length * 2880);
                    Transform[] buildingsL = _selectedArea.transform.FindChildren("BuildingPrefab03(Clone)");
                    sqmCounterDelegate(-buildingsL.Length * 5200);

                    // Deleting the outline being drawn also ends drawing it.
                    if (_areaInitialized && _selectedArea == _area)
                    {
                        CancelCreateArea();
                    }

                    Destroy(_selectedArea);
                }

                if (_createObject)
                {
                    // This raycast has no layer mask, so buildings already placed can be hit. They
                    // are tagged Building, so the marker turns red on them.
                    if (Physics.Raycast(ray, out RaycastHit hit, 1000))
                    {
                        if (!_cursorMarker.gameObject.activeInHierarchy)
                        {
                            _cursorMarker.gameObject.SetActive(true);
                        }

                        _cursorMarker.position = hit.point;

                        // Residential areas accept residential buildings and trees, services areas
                        // accept service buildings and trees, and green areas accept only trees.
                        // An Area hit that doesn't match leaves the marker material as it was.
                        if (hit.collider.CompareTag("Area"))
                        {
                            if (hit.collider.gameObject.name == "ResidentialArea")
                            {
                                if (_createObjectType == 0 || _createObjectType == 2)
                                {
                                    PlaceObject(hit.collider.gameObject, hit.point);
                                }
                            }
                            else if (hit.collider.gameObject.name == "ServicesArea")
                            {
                                if (_createObjectType == 1 || _createObjectType == 2)
                                {
                                    PlaceObject(hit.collider.gameObject, hit.point);
                                }
                            }
                            else if (hit.collider.gameObject.name == "GreenArea" && _createObjectType == 2)
                            {
                                PlaceObject(hit.collider.gameObject, hit.point);
                            }
                        }
                        else
                        {
                            _cursorMarkerMeshRenderer.material = _buildingRedTransparentMaterial;
                        }
                    }

                    // Escape leaves object mode and restores the sphere cursor.
                    if (Input.GetKeyDown(KeyCode.Escape))
                    {
                        ResetCursor();
                    }
                }
                else if(_createArea)
                {
                    if (!_cursorMarker.gameObject.activeInHierarchy)
                    {
                        _cursorMarker.gameObject.SetActive(true);
                    }

                    // Object mode sets the scale to one, so the sphere scale is put back each
                    // frame.
                    _cursorMarker.localScale = _cursorMarkerSphereScale;

                    if (Input.GetKeyDown(KeyCode.Backspace))
                    {
                        // With more than one point, only the last point, line vertex and marker
                        // are removed. With one point or none, the area or path being drawn is
                        // destroyed and drawing mode ends.
                        if(_lineRendererPoints.Count > 1)
                        {
                            if (_createType == 0)
                            {
                                _polygonPoints.RemoveAt(_polygonPoints.Count - 1);
                            }

                            _lineRendererPoints.RemoveAt(_lineRendererPoints.Count - 1);
                            UpdateLineRenderer();

                            // The marker is destroyed and dropped from the list together, so index
                            // 0 stays the first marker.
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

                        // Returning skips the rest of the frame, so the same frame can't add a
                        // point.
                        return;
                    }

                    // Enter keeps the drawn object, its markers and its line in the scene but
                    // builds no mesh. A mesh is only built by clicking the first marker.
                    if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                    {
                        _polygonPoints.Clear();
                        _pointMarkers.Clear();
                        _lineRendererPoints.Clear();

                        _createArea = false;
                        // Clearing these makes the next area or path start in a new object rather
                        // than extend the current one.
                        _areaInitialized = false;
                        _pathInitialized = false;

                        _cursorMarker.gameObject.SetActive(false);

                        return;
                    }

                    // When the ray misses, or after a cancel, the else branch raises the zoom
                    // popup once and hides the marker.
                    if (Physics.Raycast(ray, out RaycastHit hit, 1000) && !_areaCreationCancelled)
                    {
                        _cursorMarker.position = hit.point;

                        // A hit after the popup was shown closes it and shows the marker again.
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
                        else if (hit.collider.CompareTag("Point"))
                        {
                            // Snapping puts the marker exactly on the Point's centre, so a shared
                            // vertex matches the existing one.
                            _cursorMarker.position = hit.collider.transform.position;
                            _cursorMarkerMeshRenderer.material = _yellowMarkerMaterial;
                            _snapping = true;

                            // Closing needs a click without a drag on the first marker of the
                            // current drawing. Paths aren't closed by this; for them the cursor is
                            // only hidden.
                            if (Input.GetMouseButtonUp(0) && Input.mousePosition == _mousePosition && _pointMarkers.Count > 0 && hit.collider.gameObject == _pointMarkers[0])
                            {
                                if(_createType != 1)
                                {
                                    // This click also reaches the placement block below, which
                                    // appends the first marker's position again in this frame.
                                    // BuildMesh waits one frame, so that point is already in
                                    // _polygonPoints when it triangulates.
                                    StartCoroutine(BuildMesh());
                                }

                                _cursorMarker.gameObject.SetActive(false);
                            }
                        }
                        else if (!areaPlacementBlocked && hit.collider.CompareTag("Terrain"))
                        {
                            _cursorMarkerMeshRenderer.material = _greenMarkerMaterial;
                        }
                        else 
                        {
                            // Red covers blocked placement and any collider that is neither
                            // Terrain nor Point, such as an existing area.
                            _cursorMarkerMeshRenderer.material = _redMarkerMaterial;
                        }

                        if (!areaPlacementBlocked && Input.GetMouseButtonUp(0) && Input.mousePosition == _mousePosition)
                        {
                            if (hit.collider.CompareTag("Terrain"))
                            {
                                // The point goes into _lineRendererPoints before
                                // InstantiateObject, so the UpdateLineRenderer call in
                                // InstantiatePointMarkers already draws it.
                                _instantiatePoint = hit.point;
                                _lineRendererPoints.Add(_instantiatePoint);

                                if(_createType == 0)
                                {
                                    InstantiateObject(_instantiatePoint, 0);
                                }
                                else if(_createType == 1)
                                {
                                    InstantiateObject(_instantiatePoint, 1);
                                }

                                _snapping = false;

                                return;
                            }
                            else if (hit.collider.CompareTag("Point"))
                            {
                                // A Point click uses the marker's centre, not the hit point on its
                                // surface.
                                _instantiatePoint = hit.collider.transform.position;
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

                                return;
                            }
                        }
                    }
                    else if(!zoomCloserPopupEnabled)
                    {
                        zoomCloserDelegate(true);
                        zoomCloserPopupEnabled = true;
                        _cursorMarker.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Idle mode: only colliders on the Area layer are hit, and only Area-tagged
                    // ones are highlighted.
                    if (Physics.Raycast(ray, out RaycastHit hit, 1000, _areaLayermask))
                    {
                        if (hit.collider.CompareTag("Area"))
                        {
                            if (!_areaHighlighted)
                            {
                                HighlightArea(hit.collider.gameObject);
                            }
                            else
                            {
                                // Moving onto another area restores the old colour and clears
                                // _areaHighlighted, so the next frame highlights the new area.
                                if (_previousHighlightedArea != null && hit.collider.gameObject != _previousHighlightedArea)
                                {
                                    ReturnOldColor();
                                }
                            }

                            // Selection fires on press, unlike placement clicks, which need a
                            // release.
                            if (Input.GetMouseButtonDown(0))
                            {
                                SelectArea(hit.collider.gameObject);
                            }
                        }
                    }
                    else
                    {
                        // _previousHighlightedArea is not cleared, so the old colour is written
                        // again every frame while nothing is hit.
                        if (_previousHighlightedArea != null)
                        { 
                            ReturnOldColor();
                        }
                    }
                }
            }
            else
            {
                if (_cursorMarker.gameObject.activeInHierarchy)
                {
                    _cursorMarker.gameObject.SetActive(false);

                    if(zoomCloserPopupEnabled)
                    {
                        zoomCloserDelegate(false);
                        zoomCloserPopupEnabled = false;
                    }
                }
            }
        }

        #endregion

        #region ObjectPlacement

        /// <summary>
        /// Runs every frame while the cursor is over an area that accepts the chosen object type.
        /// It selects that area and, on a click, stores it in _parentArea so FinalizeBuilding can
        /// parent the new object under it.
        /// </summary>
        private void PlaceObject(GameObject hitObject, Vector3 hitPoint)
        {
            if (!buildingPlacementBlocked)
            {
                _cursorMarkerMeshRenderer.material = _buildingWhiteTransparentMaterial;

                SelectArea(hitObject);

                if (Input.GetMouseButtonUp(0) && Input.mousePosition == _mousePosition)
                {
                    _instantiatePoint = hitPoint;
                    _parentArea = hitObject;

                    InstantiateObject(_instantiatePoint, 2);
                }
            }
            else
            {
                _cursorMarkerMeshRenderer.material = _buildingRedTransparentMaterial;
            }
        }

        /// <summary>
        /// Type 0 stores the area vertex as 2D, e.g. hit (12, 3, -5) becomes (12, -5). On the first
        /// click it spawns the area prefab at the hit point, which later serves as the mesh origin
        /// in ProjectToTerrain. Type 1 spawns the path at the world origin. Type 2 builds the
        /// chosen building or tree.
        /// </summary>
        private void InstantiateObject(Vector3 hitPoint, int type)
        {
            if (type == 0)
            {
                Vector2 point = new Vector2();
                point.x = hitPoint.x;
                point.y = hitPoint.z;
                _polygonPoints.Add(point);
                
                if (!_areaInitialized)
                {
                    _area = Instantiate(_areaPrefab, hitPoint, Quaternion.identity);
                    _area.tag = "Area";
                    InitializeArea();
                }

                InstantiatePointMarkers(hitPoint);

                return;
            }
            else if (type == 1)
            {
                _pathPoints.Add(hitPoint);

                if (!_pathInitialized)
                {
                    _path = Instantiate(_pathPrefab, Vector3.zero, Quaternion.identity);
                    _path.tag = "Path";
                    InitializePath();
                }

                InstantiatePointMarkers(hitPoint);

                return;
            }
            else if (type == 2)
            {
                if (!_objectInitialized)
                {
                    InitializeObject();
                }

                return;
            }
        }

        /// <summary>
        /// Leaves object mode and puts the prefab's sphere mesh back into both the marker's
        /// MeshFilter and its MeshCollider. The collider is also disabled here.
        /// </summary>
        private void ResetCursor()
        {
            _createObject = false;
            _cursorMarkerMeshFilter.mesh = _cursorMarkerPrefab.GetComponent<MeshFilter>().sharedMesh;
            _cursorMarker.GetComponent<MeshCollider>().sharedMesh = _cursorMarkerMeshFilter.mesh;
            _cursorMarker.GetComponent<MeshCollider>().enabled = false;
            _cursorMarkerMeshRenderer.material = _redMarkerMaterial;
        }

        /// <summary>
        /// Markers are parented under the area or path. Destroying the parent removes them, and
        /// SelectArea and DeselectArea find them by the name PointPrefab(Clone).
        /// </summary>
        private void InstantiatePointMarkers(Vector3 hitPoint)
        {
            _pointMarker = Instantiate(_pointPrefab, hitPoint, Quaternion.identity);

            if(_createType == 0)
            {
                _pointMarker.transform.parent = _area.transform;
            }
            else if (_createType == 1)
            {
                _pointMarker.transform.parent = _path.transform;
            }
            
            _pointMarkers.Add(_pointMarker);

            if (_lineRenderer != null)
            {
                UpdateLineRenderer();
            }
        }

        private void DisableLineRenderer()
        {
            if (_previousSelectedArea != null)
            {
                _previousSelectedArea.GetComponent<LineRenderer>().enabled = false;
            }
        }

        /// <summary>
        /// Rebuilds every line position from the list, so it works after removals as well as
        /// additions. Loop is forced off only for paths; for areas the prefab's setting stands.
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

        #endregion

        #region CreateArea

        /// <summary>
        /// Must run before InstantiatePointMarkers, which draws through _lineRenderer. Selecting
        /// the new area turns its outline white.
        /// </summary>
        private void InitializeArea()
        {
            _lineRenderer = _area.GetComponent<LineRenderer>();
            _lineRenderer.enabled = true;

            SelectArea(_area);

            _areaInitialized = true;
        }

        /// <summary>
        /// The line is cleared before DestroyDraft resets the initialized flags. The guard avoids
        /// using _lineRenderer before any area or path has set it.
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

            // This flag stops the raycast branch in Update from handling further clicks until
            // the next StartCreateArea or StartCreateTransportNetwork clears it.
            _areaCreationCancelled = true;
        }

        /// <summary>
        /// Destroys the area or path being drawn, once its first point is set. A finished area or
        /// path is left alone.
        /// </summary>
        private void DestroyDraft()
        {
            // _createType picks which draft to destroy, so an area or path that is already
            // finished is never destroyed here.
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
        /// After a cancel, the else branch clears the flags and calls this method once more. The
        /// second call takes the first branch, so ResetCursor runs twice.
        /// </summary>
        private void StartCreateArea(int areaType)
        {
            ResetCursor();

            // After an Escape cancel, the start request first clears the cancel flag and the area
            // state, then starts drawing.
            if (!_areaCreationCancelled)
            {
                _createArea = true;
                _createType = 0;

                // Area types other than 0 to 2 start drawing but never set a material or name.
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
                _createArea = false;
                _areaCreationCancelled = false;
                _areaInitialized = false;
                StartCreateArea(areaType);
            }
        }

        private IEnumerator ResidentialArea()
        {
            // Waits for the first click to create _area. The name set here is what object mode
            // matches to decide which objects the area accepts.
            yield return new WaitUntil(() => _areaInitialized);
            _area.GetComponent<MeshRenderer>().sharedMaterial = _residentialAreaMaterial;
            _area.gameObject.name = "ResidentialArea";
        }

        private IEnumerator ServicesArea()
        {
            yield return new WaitUntil(() => _areaInitialized);
            _area.GetComponent<MeshRenderer>().sharedMaterial = _servicesAreaMaterial;
            _area.gameObject.name = "ServicesArea";
        }

        private IEnumerator GreenArea()
        {
            yield return new WaitUntil(() => _areaInitialized);
            _area.GetComponent<MeshRenderer>().sharedMaterial = _greenAreaMaterial;
            _area.gameObject.name = "GreenArea";
        }

        /// <summary>
        /// Reading .material gives this renderer its own material copy, so only this area changes.
        /// The _BaseColor alpha is raised to 1 for the highlight.
        /// </summary>
        private void HighlightArea(GameObject selectedArea)
        {
            _previousHighlightedAreaColor = selectedArea.GetComponent<MeshRenderer>().material.GetColor("_BaseColor");
            _newHighlightedAreaColor = new Color(_previousHighlightedAreaColor.r, _previousHighlightedAreaColor.g, _previousHighlightedAreaColor.b, 1f);
            selectedArea.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", _newHighlightedAreaColor);
            _areaHighlighted = true;
            _previousHighlightedArea = selectedArea;
        }

        private void ReturnOldColor()
        {
            // The alpha is set to 0.785, not to the alpha read in HighlightArea.
            _previousHighlightedAreaColor = new Color(_previousHighlightedAreaColor.r, _previousHighlightedAreaColor.g, _previousHighlightedAreaColor.b, 0.785f);
            _previousHighlightedArea.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", _previousHighlightedAreaColor);
            _areaHighlighted = false;
        }

        /// <summary>
        /// Any earlier selection is reset to black first, so at most one area at a time shows a
        /// white outline and white point markers.
        /// </summary>
        private void SelectArea(GameObject selectedArea)
        {
            if (_previousSelectedArea != null)
            {
                DeselectArea();
            }

            _selectedArea = selectedArea;

            selectedArea.GetComponent<LineRenderer>().material = _whiteMarkerMaterial;

            var meshRenderers = selectedArea.GetComponentsInChildren<MeshRenderer>();
            foreach (var meshRenderer in meshRenderers)
            {
                if (meshRenderer.gameObject.name == "PointPrefab(Clone)")
                {
                    meshRenderer.material = _whiteMarkerMaterial;
                }
            }

            _previousSelectedArea = selectedArea;
        }

        private void DeselectArea()
        {
            _selectedArea = null;

            _previousSelectedArea.GetComponent<LineRenderer>().material = _blackMarkerMaterial;

            var meshRenderers = _previousSelectedArea.GetComponentsInChildren<MeshRenderer>();
            foreach (var meshRenderer in meshRenderers)
            {
                if (meshRenderer.gameObject.name == "PointPrefab(Clone)")
                {
                    meshRenderer.material = _blackMarkerMaterial;
                }
            }
        }

        /// <summary>
        /// Waits one frame, then constrains the points and builds the contour. Only a contour with
        /// more than two vertices is triangulated; otherwise the area stays without a mesh. After
        /// that the drawing state is cleared so the next click starts a new area.
        /// </summary>
        private IEnumerator BuildMesh()
        {
            yield return null;

            _polygonPoints = Utils2D.Constrain(_polygonPoints, _threshold);

            Polygon2D polygon = Polygon2D.Contour(_polygonPoints.ToArray());

            if(polygon.Vertices.Length > 2)
            {
                Triangulation2D triangulation = new Triangulation2D(polygon, _angle, 0.1f);
                SetTriangulation(triangulation);
            }

            _polygonPoints.Clear();
            _pointMarkers.Clear();
            _lineRendererPoints.Clear();

            _createArea = false;
            _areaInitialized = false;
        }

        public void SetTriangulation(Triangulation2D triangulation)
        {
            // Build returns a new mesh, which becomes the area's mesh. ProjectToTerrain then
            // rewrites that mesh's vertices.
            Mesh mesh = triangulation.Build();
            _area.GetComponent<MeshFilter>().sharedMesh = mesh;
            _triangles = triangulation.Triangles;

            ProjectToTerrain();
        }

        /// <summary>
        /// Each vertex's y is used as world z, and 100 is added to its z for the start height. The
        /// ray is cast down 200 units against the Terrain layer, raised 1 unit above the hit, and
        /// made local by subtracting the area position. Example: vertex (12, -5, 0) casts from (12,
        /// 100, -5); terrain at y 3 gives (12, 4, -5), and with the area at (10, 3, -4) that
        /// becomes (2, 1, -1).
        /// </summary>
        private void ProjectToTerrain()
        {
            Vector3[] areaMeshVertices = _area.GetComponent<MeshFilter>().sharedMesh.vertices;
            List<Vector3> convertedAreaMeshVertices = new List<Vector3>();

            for (int i = 0; i < areaMeshVertices.Length; i++)
            {
                Vector3 castPoint = new Vector3(areaMeshVertices[i].x, areaMeshVertices[i].z + 100f, areaMeshVertices[i].y);

                convertedAreaMeshVertices.Add(castPoint);

                if (Physics.Raycast(castPoint, -Vector3.up, out RaycastHit hit, 200f, _terrainLayermask))
                {
                    convertedAreaMeshVertices[i] = new Vector3(hit.point.x, hit.point.y + 1f, hit.point.z);

                    convertedAreaMeshVertices[i] -= _area.transform.position;
                }
            }

            _areaMesh = _area.GetComponent<MeshFilter>().sharedMesh;
            _areaMesh.vertices = convertedAreaMeshVertices.ToArray();
            // The collider gets the projected mesh, so object mode raycasts hit the area where it
            // lies on the terrain.
            _area.GetComponent<MeshCollider>().sharedMesh = _areaMesh;
            _areaMesh.RecalculateBounds();

            // The finished area becomes the one that the next selection or right-click resets.
            _previousSelectedArea = _area;
        }

        #endregion

        #region CreatePath

        private void InitializePath()
        {
            _lineRenderer = _path.GetComponent<LineRenderer>();
            _lineRenderer.enabled = true;

            _pathInitialized = true;
        }
        #endregion

        #region StartCreation

        /// <summary>
        /// Unlike StartCreateArea, this clears the cancel flag right away. Any network type enters
        /// path mode, but only type 0 starts the logging coroutine.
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

        private IEnumerator PedestrianPath()
        {
            yield return new WaitUntil(() => _pathInitialized);

            Debug.Log("Pedestrian path");
        }

        private void InitializeObject()
        {
            if (_createObjectType == 0)
            {
                ResidentialBuilding();
            }
            if (_createObjectType == 1)
            {
                ServiceBuilding();
            }
            if (_createObjectType == 2)
            {
                Tree();
            }
        }

        /// <summary>
        /// Types are set after CreateBuilding starts its coroutine. That coroutine waits one frame,
        /// so it reads the new values.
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

        private void CreateBuilding()
        {
            _createArea = false;
            _createObject = true;

            StartCoroutine(ChangeCursorObjectMarker());
        }

        #endregion

        #region FinalizeCreation

        /// <summary>
        /// The object is placed at the cursor marker, which Update moved to the hit point before
        /// PlaceObject ran.
        /// </summary>
        private void ResidentialBuilding()
        {
            if (_createObjectSubType == 0)
            {
                _object = Instantiate(_residentialBuildingPrefab01, _cursorMarker.position, _cursorMarker.rotation);
                sqmCounterDelegate(1600);
            }
            else if (_createObjectSubType == 1)
            {
                _object = Instantiate(_residentialBuildingPrefab02, _cursorMarker.position, _cursorMarker.rotation);
                sqmCounterDelegate(2880);
            }
            else if (_createObjectSubType == 2)
            {
                _object = Instantiate(_residentialBuildingPrefab03, _cursorMarker.position, _cursorMarker.rotation);
                sqmCounterDelegate(5200);
            }

            FinalizeBuilding();
        }

        /// <summary>
        /// Service buildings report no square metres here.
        /// </summary>
        private void ServiceBuilding()
        {
            if (_createObjectSubType == 0)
            {
                _object = Instantiate(_serviceBuildingPrefab01, _cursorMarker.position, _cursorMarker.rotation);
            }
            else if (_createObjectSubType == 1)
            {
                _object = Instantiate(_serviceBuildingPrefab02, _cursorMarker.position, _cursorMarker.rotation);
            }
            else if (_createObjectSubType == 2)
            {
                _object = Instantiate(_serviceBuildingPrefab03, _cursorMarker.position, _cursorMarker.rotation);
            }

            FinalizeBuilding();
        }

        /// <summary>
        /// The name is set after FinalizeBuilding, and it is what the Delete key's search for Tree
        /// children counts.
        /// </summary>
        private void Tree()
        {
            if (_createObjectSubType == 0)
            {
                _object = Instantiate(_treePrefab01, _cursorMarker.position, _cursorMarker.rotation);
            }
            else if (_createObjectSubType == 1)
            {
                _object = Instantiate(_treePrefab02, _cursorMarker.position, _cursorMarker.rotation);
            }
            else if (_createObjectSubType == 2)
            {
                _object = Instantiate(_treeAcerPlatanoidesPrefab, _cursorMarker.position, _cursorMarker.rotation);
            }

            FinalizeBuilding();

            _object.name = "Tree";
            treesCounterDelegate(1);
        }

        /// <summary>
        /// Parenting under the area means deleting the area also deletes its buildings and trees.
        /// Trees enable their CapsuleCollider; other objects enable their BoxCollider.
        /// </summary>
        private void FinalizeBuilding()
        {
            _object.transform.parent = _parentArea.transform;

            _object.tag = "Building";
            _object.layer = LayerMask.NameToLayer("Area");

            if (_createObjectType == 2)
            {
                _object.GetComponent<CapsuleCollider>().enabled = true;
            } 
            else
            {
                _object.GetComponent<BoxCollider>().enabled = true;
            }
        }

        /// <summary>
        /// Swaps the cursor marker to the chosen prefab's mesh at scale one and tints it
        /// white-transparent. For tree subtype 2, the mesh comes from the prefab's third child.
        /// </summary>
        private IEnumerator ChangeCursorObjectMarker()
        {
            yield return null;

            Debug.Log(_createObjectSubType);

            _cursorMarker.gameObject.SetActive(true);
            _cursorMarker.localScale = Vector3.one;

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
            else if (_createObjectType == 1)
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
            else if (_createObjectType == 2)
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
                    _cursorMarkerMeshFilter.mesh = _treeAcerPlatanoidesPrefab.transform.GetChild(2).GetComponent<MeshFilter>().sharedMesh;
                }
            }

            // The collider mesh is assigned here, but the collider stays as ResetCursor left it.
            _cursorMarker.GetComponent<MeshCollider>().sharedMesh = _cursorMarkerMeshFilter.mesh;
            _cursorMarkerMeshRenderer.material = _buildingWhiteTransparentMaterial;

            _cursorObjectMarkerChanged = true;
        }
        #endregion
    }
}
