/*
 * Lets the user draw areas and paths on terrain, place buildings and trees inside areas, and
 * hover, select and delete areas, all driven from Update by mouse and key input raycast from
 * _rayCastCamera. UI delegates subscribed in Start pick the mode: StartCreateArea and
 * StartCreateTransportNetwork set _createArea with _createType 0 or 1, the building and tree
 * starters set _createObject with a type and subtype, and with neither set Update runs hover
 * highlighting and selection. While drawing, each click grows the line positions, area vertices
 * and marker objects together, and clicking an area's first marker runs BuildMesh, which turns the
 * vertices into a mesh through a Voronoi diagram and a convex hull. The public SetTriangulation
 * fills an area's mesh from a 2D triangulation and drapes it onto the terrain, which is also where
 * _areaMesh is assigned. Static events report sqm and tree counts and ask for a zoom-closer popup.
 */
using System.Collections.Generic;
using UnityEngine;
using HullDelaunayVoronoi.Primitives;
using HullDelaunayVoronoi.Voronoi;
using HullDelaunayVoronoi.Hull;
using System.Linq;
using VirtualGreenPlanner.UI;
using System.Collections;

namespace VirtualGreenPlanner
{
    public class CreateAreaTriangulationVoronoi : MonoBehaviour
    {
        /// <summary>
        /// Camera whose ray through the mouse position drives Update's hover, click and placement
        /// tests.
        /// </summary>
        [SerializeField] private Camera _rayCastCamera;
        [SerializeField] private bool _createArea = default;
        /// <summary>
        /// 0 while an area is being drawn, 1 for a path; decides which list, parent object and line
        /// settings each new point uses, and what Backspace removes.
        /// </summary>
        private int _createType;
        [SerializeField] private bool _createObject = default;
        /// <summary>
        /// 0 picks residential buildings, 1 service buildings and 2 trees, both for the cursor mesh
        /// and for the prefab placed; _createObjectSubType picks which prefab of that kind.
        /// </summary>
        private int _createObjectType;
        private int _createObjectSubType;

        private List<Vector3> _pathPoints = new List<Vector3>();
        /// <summary>
        /// Positions shown by the draft's LineRenderer, one per clicked point for areas and paths
        /// alike, kept in step with _pointMarkers so Backspace can drop the last of each.
        /// </summary>
        private List<Vector3> _lineRendererPoints = new List<Vector3>();
        /// <summary>
        /// Vertices of the area being drawn, read by BuildMesh; paths do not add to this list.
        /// </summary>
        private List<Vertex3> _polygonPoints = new List<Vertex3>();

        /// <summary>
        /// Triangles of the last triangulation passed to SetTriangulation.
        /// </summary>
        private mattatz.Triangulation2DSystem.Triangle2D[] _triangles = null;
        private MeshFilter _meshFilter;
        private MeshCollider _areaMeshCollider;
        private LayerMask _terrainLayermask;
        private LayerMask _areaLayermask;
        private LineRenderer _lineRenderer;
        [SerializeField] private GameObject _areaPrefab = default;
        /// <summary>
        /// The area being drawn, or the last one started; its MeshFilter is the target of both
        /// RegionsToMeshes and SetTriangulation.
        /// </summary>
        private GameObject _area;
        /// <summary>
        /// Assigned by ProjectToTerrain to the area's shared mesh; Update draws it every frame once
        /// it exists, and RegionsToMeshes overwrites its contents.
        /// </summary>
        private Mesh _areaMesh;
        /// <summary>
        /// _selectedArea is what Delete removes; _previousSelectedArea stays set after
        /// DeselectArea, so a later SelectArea or right-click recolours it again.
        /// </summary>
        private GameObject _selectedArea;
        private GameObject _previousSelectedArea;
        /// <summary>
        /// The area a building or tree was clicked onto; FinalizeBuilding parents the new object to
        /// it.
        /// </summary>
        private GameObject _parentArea;
        [SerializeField] private GameObject _pathPrefab = default;
        private GameObject _path;
        private GameObject _object;
        /// <summary>
        /// This class only reads these flags; while set they stop point or building placement and
        /// the cursor marker shows red.
        /// </summary>
        public static bool areaPlacementBlocked = false;
        public static bool buildingPlacementBlocked = false;

        [SerializeField] private Material _residentialAreaMaterial = default;
        [SerializeField] private Material _servicesAreaMaterial = default;
        [SerializeField] private Material _greenAreaMaterial = default;
        [SerializeField] private Material _buildingWhiteTransparentMaterial = default;
        [SerializeField] private Material _buildingRedTransparentMaterial = default;
        [SerializeField] private Material _buildingWhiteMaterial = default;
        [SerializeField] private Material _blackMarkerMaterial = default;
        [SerializeField] private Material _whiteMarkerMaterial = default;
        [SerializeField] private Material _greenMarkerMaterial = default;
        [SerializeField] private Material _redMarkerMaterial = default;
        [SerializeField] private Material _yellowMarkerMaterial = default;

        /// <summary>
        /// _areaInitialized turns true when the first point of an area creates its object;
        /// InstantiateObject makes a new area only while it is false, and the area-type coroutines
        /// wait on it. _pathInitialized plays the same role for paths.
        /// </summary>
        [SerializeField] private bool _areaInitialized = default;
        [SerializeField] private bool _pathInitialized = default;
        [SerializeField] private bool _objectInitialized = default;

        [SerializeField] private Transform _cursorMarker = default;
        [SerializeField] GameObject _cursorMarkerPrefab = default;
        /// <summary>
        /// Scale used for the marker while drawing; object mode resets the marker to scale one.
        /// </summary>
        [SerializeField] private Vector3 _cursorMarkerSphereScale = default;
        [SerializeField, Range(1, 300)] private float _angle = 20;
        [SerializeField, Range(0.2f, 200f)] private float _threshold = 1.5f;
        private MeshFilter _cursorMarkerMeshFilter;
        private MeshRenderer _cursorMarkerMeshRenderer;
        private bool _cursorObjectMarkerChanged = default;

        [SerializeField] private GameObject _residentialBuildingPrefab01 = default;
        [SerializeField] private GameObject _residentialBuildingPrefab02 = default;
        [SerializeField] private GameObject _residentialBuildingPrefab03 = default;
        [SerializeField] private GameObject _serviceBuildingPrefab01 = default;
        [SerializeField] private GameObject _serviceBuildingPrefab02 = default;
        [SerializeField] private GameObject _serviceBuildingPrefab03 = default;
        [SerializeField] private GameObject _treePrefab01 = default;
        [SerializeField] private GameObject _treePrefab02 = default;

        [SerializeField] private GameObject _pointPrefab = default;
        private GameObject _pointMarker;
        private List<GameObject> _pointMarkers = new List<GameObject>();
        private GameObject[] _previousPointMarkers;

        [SerializeField] private GameObject _vertexMarker = default;
        private bool _snapping = default;
        private Vector3 _instantiatePoint = default;
        /// <summary>
        /// Screen position at the last mouse press; a release counts as a click only when the
        /// cursor is still exactly there, so a drag does not place, close or deselect anything.
        /// </summary>
        private Vector3 _mousePosition = default;

        /// <summary>
        /// Set by CancelCreateArea; StartCreateArea clears it before drawing again, and while it is
        /// set the drawing branch of Update skips its raycast work.
        /// </summary>
        private bool _areaCreationCancelled = default;

        private bool _areaHighlighted = default;
        private GameObject _previousHighlightedArea = default;
        /// <summary>
        /// Colour of the highlighted area before highlighting; ReturnOldColor restores its RGB.
        /// </summary>
        private Color _previousHighlightedAreaColor = default;
        private Color _newHighlightedAreaColor = default;

        [SerializeField] bool zoomCloserPopupEnabled = default;

        /// <summary>
        /// Matrix Update draws _areaMesh with and OnPostRender multiplies into the view; this class
        /// keeps it at identity.
        /// </summary>
        Matrix4x4 rotation = Matrix4x4.identity;

        /// <summary>
        /// Half the edge of the origin-centred cube InBound accepts; with 5, a circumcentre at (3,
        /// -6, 0) fails on Y.
        /// </summary>
        public float size = 5;
        private Material lineMaterial;
        public bool drawLines = false;
        /// <summary>
        /// Voronoi diagram from the last BuildMesh; OnPostRender reads it for its debug lines.
        /// </summary>
        VoronoiMesh3 voronoi;

        private ConvexHull2 hull;

        #region ---=== INITIATE SCRIPT ===---

        /// <summary>
        /// Caches the layer masks and the marker's components, then subscribes the mode starters to
        /// the UI delegates.
        /// </summary>
        private void Start()
        {
            // Unity's built-in unlit colour shader, used by OnPostRender to draw GL lines.
            lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
            _terrainLayermask = LayerMask.GetMask("Terrain");
            _areaLayermask = LayerMask.GetMask("Area");
            // The marker must carry a MeshFilter and a MeshRenderer; object mode swaps its mesh
            // and every mode recolours it through these.
            _cursorMarkerMeshFilter = _cursorMarker.GetComponent<MeshFilter>();
            _cursorMarkerMeshRenderer = _cursorMarker.GetComponent<MeshRenderer>();

            // The delegates are reached through the type, so they are static; OnDestroy removes
            // the same handlers so they stop calling this component once it is destroyed.
            UIControllerUI.createAreaDelegate += StartCreateArea;
            UIControllerUI.createTransportNetworkDelegate += StartCreateTransportNetwork;
            UIControllerUI.createResidentialBuildingDelegate += StartCreateResidentialBuilding;
            UIControllerUI.createServiceBuildingDelegate += StartCreateServiceBuilding;
            UIControllerUI.createTreeDelegate += StartCreateTree;
        }

        private void OnDestroy()
        {
            UIControllerUI.createAreaDelegate -= StartCreateArea;
            UIControllerUI.createTransportNetworkDelegate -= StartCreateTransportNetwork;
            UIControllerUI.createResidentialBuildingDelegate -= StartCreateResidentialBuilding;
            UIControllerUI.createServiceBuildingDelegate -= StartCreateServiceBuilding;
            UIControllerUI.createTreeDelegate -= StartCreateTree;
        }

        #endregion

        #region ---=== UPDATE ===---

        /// <summary>
        /// Runs one of three input modes each frame: object placement when _createObject is set,
        /// outline drawing when _createArea is set, otherwise hover highlighting and selection. All
        /// of it is skipped while the cursor is over UI or the large map is shown, and then the
        /// marker and any zoom popup are hidden.
        /// </summary>
        private void Update()
        {
            if (_areaMesh != null)
            {
                MaterialPropertyBlock properties = new MaterialPropertyBlock();
                // Draws _areaMesh again each frame with the red marker material, using the matrix
                // in rotation rather than the area's own transform.
                Graphics.DrawMesh(_areaMesh, rotation, _redMarkerMaterial, 0, Camera.main, 0, properties, true, true);
            }

            if (!UIControllerUI.cursorOverUI && !UIControllerUI.largeMapMode)
            {
                Ray ray = _rayCastCamera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                // Stores the press position so each later release can be compared with it.
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                {
                    _mousePosition = Input.mousePosition;
                }

                // An undragged right-click, outside both creation modes, turns the last selected
                // area's outline and markers back to black.
                if (Input.GetMouseButtonUp(1) && Input.mousePosition == _mousePosition && _previousSelectedArea != null && !_createObject && !_createArea)
                {
                    DeselectArea();
                }

                // Delete destroys the selected area with all its children, first subtracting their
                // contributions from the counters: one tree per child FindChildren returns for
                // Tree, and for the three building names the same 1600, 2880 and 5200
                // ResidentialBuilding added, so two BuildingPrefab02 children report -5760.
                if (Input.GetKeyDown(KeyCode.Delete) && _selectedArea != null)
                {
                    var trees = _selectedArea.transform.FindChildren("Tree");
                    treesCounterDelegate(-trees.Length);
                    var buildings = _selectedArea.transform.FindChildren("BuildingPrefab01(Clone)");
                    sqmCounterDelegate(-(buildings.Length * 1600));
                    var buildings2 = _selectedArea.transform.FindChildren("BuildingPrefab02(Clone)");
                    sqmCounterDelegate(-(buildings2.Length * 2880));
                    var buildings3 = _selectedArea.transform.FindChildren("BuildingPrefab03(Clone)");
                    sqmCounterDelegate(-(buildings3.Length * 5200));
                    // Deleting the outline being drawn also ends drawing it.
                    if (_areaInitialized && _selectedArea == _area)
                    {
                        CancelCreateArea();
                    }
                    Destroy(_selectedArea);
                }

                if (_createObject) /// OBJECT CREATION MODE: STRUCTURES
                {
                    if (Physics.Raycast(ray, out hit, 1000f))
                    {
                        if (!_cursorMarker.gameObject.activeInHierarchy)
                        {
                            _cursorMarker.gameObject.SetActive(true);
                        }

                        _cursorMarker.position = hit.point;

                        // Placement is allowed by area name: residential areas take residential
                        // buildings and trees, services areas take service buildings and trees,
                        // green areas only trees. A hit area that refuses the type leaves the
                        // marker material as it was.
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

                            else if (hit.collider.gameObject.name == "GreenArea")
                            {
                                if (_createObjectType == 2)
                                {
                                    PlaceObject(hit.collider.gameObject, hit.point);
                                }
                            }
                        }
                        else
                        {
                            _cursorMarkerMeshRenderer.material = _buildingRedTransparentMaterial;
                        }
                    }

                    // Escape leaves object mode and restores the default marker; the return ends
                    // this frame's work.
                    if (Input.GetKeyDown(KeyCode.Escape))
                    {
                        ResetCursor();
                        return;
                    }
                }

                else if (_createArea) /// AREA CREATION MODE
                {
                    ///EXIT & RESET : ENTER, ESCAPE, BACKSPACE
                    if (!_cursorMarker.gameObject.activeInHierarchy)
                    {
                        _cursorMarker.gameObject.SetActive(true);
                    }

                    // Reapplied every frame, since object mode sets the marker to scale one.
                    _cursorMarker.localScale = _cursorMarkerSphereScale;

                    if (Input.GetKeyDown(KeyCode.Backspace))
                    {
                        // With two or more points, only the last point, line position and marker
                        // are removed, which keeps the lists index-aligned. Otherwise the area or
                        // path being drawn is discarded and drawing mode ends.
                        if (_lineRendererPoints.Count > 1)
                        {
                            if (_createType == 0)
                            {
                                // Paths add no polygon points, so only areas drop one here.
                                _polygonPoints.RemoveAt(_polygonPoints.Count - 1);
                            }
                            _lineRendererPoints.RemoveAt(_lineRendererPoints.Count - 1);
                            UpdateLineRenderer();
                            Destroy(_pointMarkers[_pointMarkers.Count - 1]);
                            _pointMarkers.RemoveAt(_pointMarkers.Count - 1);
                            return;
                        }

                        DestroyDraft();

                        _polygonPoints.Clear();
                        _lineRendererPoints.Clear();
                        _pointMarkers.Clear();

                        _cursorMarker.gameObject.SetActive(false);
                        _createArea = false;
                        return;
                    }

                    // Enter keeps whatever was drawn and resets the lists. Resetting
                    // _areaInitialized and _pathInitialized makes the next area or path start a
                    // new object.
                    if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                    {
                        _polygonPoints.Clear();
                        _pointMarkers.Clear();
                        _lineRendererPoints.Clear();
                        _createArea = false;
                        _areaInitialized = false;
                        _pathInitialized = false;
                        _cursorMarker.gameObject.SetActive(false);
                        return;
                    }

                    // After Escape, this branch is skipped until StartCreateArea or
                    // StartCreateTransportNetwork clears the flag and starts a new outline.
                    if (Physics.Raycast(ray, out hit, 1000f) && !_areaCreationCancelled)
                    {
                        _cursorMarker.position = hit.point;

                        // The ray hits again, so a zoom-closer popup raised by an earlier miss is
                        // dismissed and the marker shown.
                        if (zoomCloserPopupEnabled)
                        {
                            zoomCloserDelegate(false);
                            zoomCloserPopupEnabled = false;

                            _cursorMarker.gameObject.SetActive(true);
                        }

                        if (Input.GetKeyDown(KeyCode.Escape))
                        {
                            // Escape discards the draft and returns the marker to its default mesh
                            // and red material.
                            CancelCreateArea();
                            ResetCursor();
                        }
                        else if (hit.collider.CompareTag("Point"))
                        {
                            // Hovering a placed marker snaps the cursor onto it and shows it
                            // yellow.
                            _cursorMarker.position = hit.collider.transform.position;
                            _cursorMarkerMeshRenderer.material = _yellowMarkerMaterial;
                            _snapping = true;

                            if (Input.GetMouseButtonUp(0) && Input.mousePosition == _mousePosition)
                            {
                                if (_pointMarkers.Count > 0 && hit.collider.gameObject == _pointMarkers[0]) // Close the outline when the first marker is clicked
                                {
                                    // Create area if type is area
                                    if (_createType != 1)
                                    {
                                        // BuildMesh waits a frame before reading _polygonPoints.
                                        // In this frame the placement step below, unless blocked,
                                        // also sees this click on a Point and appends the first
                                        // marker's position again, so the closed outline ends
                                        // where it began and the polygon holds that vertex twice.
                                        StartCoroutine(BuildMesh());
                                    }

                                    _cursorMarker.gameObject.SetActive(false);
                                }
                            }   
                        }
                        else if (!areaPlacementBlocked && hit.collider.CompareTag("Terrain"))
                        {
                            _cursorMarkerMeshRenderer.material = _greenMarkerMaterial;
                        }
                        else
                        {
                            _cursorMarkerMeshRenderer.material = _redMarkerMaterial;
                        }

                        // Instantiate point marker
                        if (!areaPlacementBlocked && Input.GetMouseButtonUp(0) && Input.mousePosition == _mousePosition)
                        {
                            if (hit.collider.CompareTag("Terrain"))
                            {
                                _instantiatePoint = hit.point;
                                _lineRendererPoints.Add(_instantiatePoint);

                                if (_createType == 0)
                                {
                                    // The first point also creates the area or path object, so the
                                    // draft exists from the first click on.
                                    InstantiateObject(_instantiatePoint, 0);
                                }
                                else if (_createType == 1)
                                {
                                    InstantiateObject(_instantiatePoint, 1);
                                }

                                _snapping = false;
                            }
                            else if (hit.collider.CompareTag("Point"))
                            {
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
                            }
                        }
                    }
                    else if (!zoomCloserPopupEnabled)
                    {
                        zoomCloserDelegate(true);
                        zoomCloserPopupEnabled = true;

                        _cursorMarker.gameObject.SetActive(false);
                    }
                }

                else /// SELECTION & HIGHLIGHTING MODE
                {
                    // Only the Area layer is tested. Buildings and trees are put on that layer too
                    // but tagged Building, so a ray that hits one first neither highlights nor
                    // restores anything.
                    if (Physics.Raycast(ray, out hit, 1000f, _areaLayermask))
                    {
                        if (hit.collider.CompareTag("Area"))
                        {
                            // One area is highlighted at a time: moving onto another first
                            // restores the old one, and the next frame highlights the new one.
                            if (!_areaHighlighted)
                            {
                                HighlightArea(hit.collider.gameObject);
                            }

                            else if (_previousHighlightedArea != null && hit.collider.gameObject != _previousHighlightedArea)
                            {
                                ReturnOldColor();
                            }

                            // Selection fires on press, unlike placement, which waits for an
                            // undragged release.
                            if (Input.GetMouseButtonDown(0))
                            {
                                SelectArea(hit.collider.gameObject);
                            }
                        }
                    }

                    else
                    {
                        // Leaving all areas restores the last highlighted area's colour; this
                        // repeats each frame while nothing is hovered, with the same result.
                        if (_previousHighlightedArea != null)
                        {
                            ReturnOldColor();
                        }
                    }
                }
            }

            else
            {
                // Over UI or in large map mode the marker is hidden, and an open zoom popup is
                // closed with it.
                if (_cursorMarker.gameObject.activeInHierarchy)
                {
                    _cursorMarker.gameObject.SetActive(false);

                    if (zoomCloserPopupEnabled)
                    {
                        zoomCloserDelegate(false);
                        zoomCloserPopupEnabled = false;
                    }
                }
            }
        }

        #endregion

        #region ---=== PLACE OBJECTS ===---

        /// <summary>
        /// Called every frame while an accepting area is hovered in object mode. It selects that
        /// area, so its outline and markers show white, and on an undragged left release records
        /// the area as parent and places the chosen object at the cursor marker, which Update moved
        /// to the same hit point.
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
        /// Type 0 adds an area vertex, type 1 a path point and type 2 places a building or tree.
        /// The first area or path point also spawns the object later points and markers are
        /// parented to; an area starts at the first point's position, a path at the origin.
        /// </summary>
        private void InstantiateObject(Vector3 hitPoint, int type)
        {
            if (type == 0)
            {
                _polygonPoints.Add(new Vertex3(hitPoint.x, hitPoint.y, hitPoint.z));

                if (!_areaInitialized)
                {
                    _area = Instantiate(_areaPrefab, hitPoint, Quaternion.identity);
                    _area.tag = "Area";
                    // Must run before InstantiatePointMarkers so _lineRenderer points at this area
                    // when the marker refreshes the line.
                    InitializeArea();
                }

                InstantiatePointMarkers(hitPoint);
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
            }

            else if (type == 2)
            {
                // While this serialized flag is false, each call places a new object.
                if (!_objectInitialized)
                {
                    InitializeObject();
                }
            }
        }

        /// <summary>
        /// Leaves object mode and puts the marker back to the marker prefab's mesh, with a matching
        /// but disabled collider and the red material; it does not change _createArea.
        /// </summary>
        private void ResetCursor()
        {
            _createObject = false;
            _cursorMarkerMeshFilter.mesh = _cursorMarkerPrefab.GetComponent<MeshFilter>().sharedMesh;
            _cursorMarker.GetComponent<MeshCollider>().sharedMesh = _cursorMarkerMeshFilter.mesh;
            _cursorMarker.GetComponent<MeshCollider>().enabled = false;
            _cursorMarkerMeshRenderer.material = _redMarkerMaterial;
        }

        #endregion

        #region ---=== CREATE AREA FUNCTIONS ===---

        /// <summary>
        /// Spawns a marker at the point and parents it to the draft area or path, so destroying the
        /// draft removes its markers and SelectArea finds them by name. The caller must already
        /// have added the point to _lineRendererPoints, since the line is refreshed from that list.
        /// </summary>
        private void InstantiatePointMarkers(Vector3 hitPoint)
        {
            _pointMarker = Instantiate(_pointPrefab, hitPoint, Quaternion.identity);

            if (_createType == 0)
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
        /// Rewrites every position from _lineRendererPoints, so it also shrinks the line after
        /// Backspace or a cancel. Paths get an open line; areas keep whatever loop setting their
        /// LineRenderer already has.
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
        /// Points _lineRenderer at the new area's outline and selects it so the draft shows white;
        /// setting _areaInitialized also releases the waiting area-type coroutine.
        /// </summary>
        private void InitializeArea()
        {
            _lineRenderer = _area.GetComponent<LineRenderer>();
            _lineRenderer.enabled = true;

            SelectArea(_area);

            _areaInitialized = true;
        }

        /// <summary>
        /// Discards the draft, ends drawing mode and sets _areaCreationCancelled, which Update and
        /// StartCreateArea check.
        /// </summary>
        private void CancelCreateArea()
        {
            _polygonPoints.Clear();
            _lineRendererPoints.Clear();
            // This runs before Destroy because _lineRenderer belongs to the area or path being
            // removed. With no point set yet, it belongs to a finished one and is left alone.
            if (_areaInitialized || _pathInitialized)
            {
                UpdateLineRenderer();
            }
            _pointMarkers.Clear();
            DestroyDraft();
            _createArea = false;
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
            // Both flags reset whatever the type, so the next point starts a new object.
            _areaInitialized = false;
            _pathInitialized = false;
        }

        #endregion

        #region ---=== HIGHLIGHT & SELECT AREAS ===---

        /// <summary>
        /// Stores the area's _BaseColor and raises its alpha to 1. Reading .material gives the
        /// renderer its own material instance, so only this area changes colour.
        /// </summary>
        private void HighlightArea(GameObject selectedArea)
        {
            _previousHighlightedAreaColor = selectedArea.GetComponent<MeshRenderer>().material.GetColor("_BaseColor");
            _newHighlightedAreaColor = new Color(_previousHighlightedAreaColor.r, _previousHighlightedAreaColor.g, _previousHighlightedAreaColor.b, 1f);
            selectedArea.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", _newHighlightedAreaColor);
            _areaHighlighted = true;

            _previousHighlightedArea = selectedArea;
        }

        /// <summary>
        /// Restores the saved RGB but always with alpha 0.785, not the alpha read in HighlightArea.
        /// </summary>
        private void ReturnOldColor()
        {
            _previousHighlightedAreaColor = new Color(_previousHighlightedAreaColor.r, _previousHighlightedAreaColor.g, _previousHighlightedAreaColor.b, 0.785f);
            _previousHighlightedArea.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", _previousHighlightedAreaColor);
            _areaHighlighted = false;
        }

        /// <summary>
        /// Deselects the previous area first, then turns this area's outline white along with child
        /// renderers named PointPrefab(Clone), the name Unity gives instances of a prefab called
        /// PointPrefab; buildings and other children keep their materials.
        /// </summary>
        private void SelectArea(GameObject selectedArea)
        {
            if (_previousSelectedArea != null)
            {
                DeselectArea();
            }

            _selectedArea = selectedArea;
            _selectedArea.GetComponent<LineRenderer>().material = _whiteMarkerMaterial;
            var markers = selectedArea.GetComponentsInChildren<MeshRenderer>();
            foreach (var marker in markers)
            {
                if (marker.gameObject.name == "PointPrefab(Clone)")
                {
                    marker.material = _whiteMarkerMaterial;
                }
            }
            _previousSelectedArea = selectedArea;
        }

        /// <summary>
        /// Turns the last selected area's outline and markers black and clears _selectedArea but
        /// keeps _previousSelectedArea; callers check it is not null first.
        /// </summary>
        private void DeselectArea()
        {
            _selectedArea = null;
            _previousSelectedArea.GetComponent<LineRenderer>().material = _blackMarkerMaterial;
            var markers = _previousSelectedArea.GetComponentsInChildren<MeshRenderer>();
            foreach (var marker in markers)
            {
                if (marker.gameObject.name == "PointPrefab(Clone)")
                {
                    marker.material = _blackMarkerMaterial;
                }
            }
        }

        #endregion

        #region ---=== MESH GENERATION ===---

        /// <summary>
        /// Waits one frame, then builds a Voronoi diagram from _polygonPoints, writes its regions
        /// into the area mesh and resets drawing state. The markers stay on the area as children;
        /// only the list that tracked them is cleared.
        /// </summary>
        private IEnumerator BuildMesh()
        {
            yield return null;

            voronoi = new VoronoiMesh3();
            voronoi.Generate(_polygonPoints, true, false);
            RegionsToMeshes();

            _polygonPoints.Clear();
            _pointMarkers.Clear();
            _lineRendererPoints.Clear();
            _createArea = false;
            _areaInitialized = false;
        }

        /// <summary>
        /// True only when all three coordinates lie in [-size, size]; the bounds are inclusive, so
        /// a coordinate equal to size passes.
        /// </summary>
        bool InBound(Vertex3 v)
        {
            if (v.X < -size || v.X > size) return false;
            if (v.Y < -size || v.Y > size) return false;
            if (v.Z < -size || v.Z > size) return false;
            return true;
        }

        /// <summary>
        /// For each region whose cell circumcentres all pass InBound, the convex hull of those
        /// circumcentres becomes a flat-shaded mesh: three unshared vertices per hull triangle,
        /// each given that triangle's normal. Every region writes into the same _areaMesh, so
        /// afterwards it holds the last in-bound region; _areaMesh must already exist from
        /// ProjectToTerrain.
        /// </summary>
        void RegionsToMeshes()
        {
            foreach (var region in voronoi.Regions)
            {
                Debug.Log(region);

                // Check if all the voronoi cell circumcenters are within bounds
                var isInBound = true;
                var vertices = new List<Vertex3>();

                foreach (var cell in region.Cells)
                {
                    if (!InBound(cell.CircumCenter))
                    {
                        isInBound = false;
                        break;
                    }
                    vertices.Add(cell.CircumCenter);
                }
                if (!isInBound) continue;

                // Generate 3D polygon using convex hull
                var hull = new ConvexHull3();
                hull.Generate(vertices, false, false);

                var meshVertices = new List<Vector3>();
                var meshNormals = new List<Vector3>();
                var triangleEdgeIndices = new List<int>();

                for (int i = 0; i < hull.Simplexs.Count; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        var vertex = new Vector3();
                        vertex.x = hull.Simplexs[i].Vertices[j].X;
                        vertex.y = hull.Simplexs[i].Vertices[j].Y;
                        vertex.z = hull.Simplexs[i].Vertices[j].Z;
                        meshVertices.Add(vertex);
                    }

                    var normal = new Vector3();
                    normal.x = (float)hull.Simplexs[i].Normal[0];
                    normal.y = (float)hull.Simplexs[i].Normal[1];
                    normal.z = (float)hull.Simplexs[i].Normal[2];

                    // A flipped simplex gets reversed winding: for simplex i = 2 the indices 6, 7,
                    // 8 become 8, 7, 6.
                    if (hull.Simplexs[i].IsNormalFlipped)
                    {
                        triangleEdgeIndices.Add(i * 3 + 2);
                        triangleEdgeIndices.Add(i * 3 + 1);
                        triangleEdgeIndices.Add(i * 3);
                    }
                    else
                    {
                        triangleEdgeIndices.Add(i * 3);
                        triangleEdgeIndices.Add(i * 3 + 1);
                        triangleEdgeIndices.Add(i * 3 + 2);
                    }

                    meshNormals.Add(normal);
                    meshNormals.Add(normal);
                    meshNormals.Add(normal);
                }

                // This region's vertices, normals and triangles replace the previous contents of
                // _areaMesh, which is then assigned to the area's MeshFilter.
                _areaMesh.SetVertices(meshVertices);
                _areaMesh.SetNormals(meshNormals);
                _areaMesh.SetTriangles(triangleEdgeIndices, 0);
                _areaMesh.RecalculateBounds();
                _area.GetComponent<MeshFilter>().sharedMesh = _areaMesh;
            }
        }

        /// <summary>
        /// Unity calls this only on components attached to a camera, and the method reads that
        /// Camera through GetComponent. When drawLines is set it draws each in-bound region's
        /// Voronoi edges as red GL lines between the circumcentres of the cells each edge joins,
        /// using the same bound test as RegionsToMeshes.
        /// </summary>
        void OnPostRender()
        {
            if (!drawLines) return;

            if (voronoi == null || voronoi.Regions.Count == 0)
            {
                Debug.Log("Return");
                return;
            }

            Debug.Log("OnPostRender");
            GL.PushMatrix();
            GL.LoadIdentity();

            // Applies rotation on top of the camera view so the lines share the matrix Update
            // draws _areaMesh with.
            GL.MultMatrix(GetComponent<Camera>().worldToCameraMatrix * rotation);
            GL.LoadProjectionMatrix(GetComponent<Camera>().projectionMatrix);

            // SetPass must come before GL.Begin so the lines are drawn with lineMaterial.
            lineMaterial.SetPass(0);
            GL.Begin(GL.LINES);
            GL.Color(Color.red);

            foreach (var region in voronoi.Regions)
            {
                // Check if ALL voronoi cell circumcenters are within bounds.
                var isInBound = true;
                foreach (var cell in region.Cells)
                {
                    if (!InBound(cell.CircumCenter))
                    {
                        isInBound = false;
                        break;
                    }
                }
                if (!isInBound) continue;

                // Loop through all voronoi edges
                foreach (var edge in region.Edges)
                {
                    var from = edge.From.CircumCenter;
                    var to = edge.To.CircumCenter;

                    DrawLine(from, to);
                }
            }

            GL.End();
            GL.PopMatrix();
        }

        /// <summary>
        /// Emits one segment; valid only between GL.Begin(GL.LINES) and GL.End.
        /// </summary>
        void DrawLine(Vertex3 v0, Vertex3 v1)
        {
            GL.Vertex3(v0.X, v0.Y, v0.Z);
            GL.Vertex3(v1.X, v1.Y, v1.Z);
        }

        /// <summary>
        /// Builds a mesh from a 2D triangulation, makes it the current area's mesh, keeps its
        /// triangles and drapes it onto the terrain; _area must already exist.
        /// </summary>
        public void SetTriangulation(mattatz.Triangulation2DSystem.Triangulation2D triangulation)
        {
            Mesh mesh = triangulation.Build();
            _area.GetComponent<MeshFilter>().sharedMesh = mesh;
            _triangles = triangulation.Triangles;
            ProjectToTerrain();
        }

        /// <summary>
        /// Treats the mesh as lying in the XY plane: each vertex (x, y, z) becomes (x, z + 100, y)
        /// and a ray is cast 200 units down on the Terrain layer. A hit puts the vertex 1 unit
        /// above ground, then moves it into area space by subtracting only the area's position.
        /// Example: (10, 20, 0) starts at (10, 100, 20); ground at y 5 gives (10, 6, 20), and an
        /// area at (8, 0, 18) stores (2, 6, 2).
        /// </summary>
        private void ProjectToTerrain()
        {
            Vector3[] meshVertices = _area.GetComponent<MeshFilter>().sharedMesh.vertices;
            List<Vector3> newMeshVertices = new List<Vector3>();

            for (int i = 0; i < meshVertices.Length; i++)
            {
                Vector3 currentVertex = new Vector3(meshVertices[i].x, meshVertices[i].z + 100, meshVertices[i].y);
                newMeshVertices.Add(currentVertex);

                RaycastHit hit;
                // A vertex with no terrain below keeps its swapped position, height 100 included,
                // without the area offset.
                if (Physics.Raycast(currentVertex, Vector3.down, out hit, 200f, _terrainLayermask))
                {
                    newMeshVertices[i] = new Vector3(hit.point.x, hit.point.y + 1, hit.point.z);

                    newMeshVertices[i] = newMeshVertices[i] - _area.transform.position;
                }
            }
            // The draped mesh becomes _areaMesh, the mesh Update draws and RegionsToMeshes writes
            // to, and also the collider mesh so raycasts hit its new shape.
            _areaMesh = _area.GetComponent<MeshFilter>().sharedMesh;
            _areaMesh.vertices = newMeshVertices.ToArray();
            _area.GetComponent<MeshCollider>().sharedMesh = _areaMesh;
            _areaMesh.RecalculateBounds();
            // Records the area as last selected, so a later SelectArea or undragged right-click
            // deselects it.
            _previousSelectedArea = _area;
        }

        #endregion

        #region ---=== CREATE PATH ===---

        /// <summary>
        /// Points _lineRenderer at the new path's line and releases the PedestrianPath coroutine;
        /// unlike areas, paths are not selected.
        /// </summary>
        private void InitializePath()
        {
            _lineRenderer = _path.GetComponent<LineRenderer>();
            _lineRenderer.enabled = true;

            _pathInitialized = true;
        }

        #endregion

        #region ---=== CREATE OBJECT ===---

        /// <summary>
        /// Dispatches on _createObjectType; any other value places nothing.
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

        #endregion

        #region ---=== Events ===---

        /// <summary>
        /// These static events are raised without a null check, so each needs a subscriber before
        /// Update, ResidentialBuilding or Tree raises it.
        /// </summary>
        public delegate void SqmCounterDelegate(int sqm);
        public static event SqmCounterDelegate sqmCounterDelegate;

        public delegate void TreesCounterDelegate(int trees);
        public static event TreesCounterDelegate treesCounterDelegate;

        /// <summary>
        /// True asks for the zoom-closer popup, false dismisses it.
        /// </summary>
        public delegate void ZoomCloserDelegate(bool isActive);
        public static event ZoomCloserDelegate zoomCloserDelegate;

        #endregion

        #region ---=== BUTTON HANDLING ===---
        /// <summary>
        /// Area button handler. areaType 0, 1 or 2 starts a coroutine that names and colours the
        /// area once its first point exists; any other value still enters drawing mode, but the
        /// area keeps its prefab name, so object mode accepts nothing on it.
        /// </summary>
        private void StartCreateArea(int areaType)
        {
            ResetCursor();

            // A call while a cancel is pending resets the flags first, then starts drawing.
            if (!_areaCreationCancelled)
            {
                _createArea = true;
                _createType = 0;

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
                // The recursive call finds the flag clear, so it recurses only once.
                _createArea = false;
                _areaCreationCancelled = false;
                _areaInitialized = false;
                StartCreateArea(areaType);
            }
        }

        /// <summary>
        /// Enters path drawing and clears _areaCreationCancelled directly; only type 0 starts a
        /// coroutine, which just logs once the path exists.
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
        /// CreateBuilding runs first, yet the type and subtype set after it are in place when the
        /// cursor mesh is chosen, because ChangeCursorObjectMarker waits a frame before reading
        /// them.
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

        #endregion

        #region ---=== COROUTINE HANDLING ===---

        /// <summary>
        /// Waits until the first point creates the area, then gives it the residential material and
        /// the name ResidentialArea, the name object mode checks before allowing placement.
        /// </summary>
        private IEnumerator ResidentialArea()
        {
            yield return new WaitUntil(() => _areaInitialized);

            _area.GetComponent<MeshRenderer>().sharedMaterial = _residentialAreaMaterial;
            _area.gameObject.name = "ResidentialArea";
        }

        /// <summary>
        /// Same as ResidentialArea, with the services material and the name ServicesArea.
        /// </summary>
        private IEnumerator ServicesArea()
        {
            yield return new WaitUntil(() => _areaInitialized);

            _area.GetComponent<MeshRenderer>().sharedMaterial = _servicesAreaMaterial;
            _area.gameObject.name = "ServicesArea";
        }

        /// <summary>
        /// Same as ResidentialArea, with the green material and the name GreenArea, which accepts
        /// only trees.
        /// </summary>
        private IEnumerator GreenArea()
        {
            yield return new WaitUntil(() => _areaInitialized);

            _area.GetComponent<MeshRenderer>().sharedMaterial = _greenAreaMaterial;
            _area.gameObject.name = "GreenArea";
        }

        private IEnumerator PedestrianPath()
        {
            yield return new WaitUntil(() => _pathInitialized);
            Debug.Log("Pedestrian path");
        }

        /// <summary>
        /// Switches from drawing to object mode and schedules the cursor mesh swap for the next
        /// frame.
        /// </summary>
        private void CreateBuilding()
        {
            _createArea = false;
            _createObject = true;
            StartCoroutine(ChangeCursorObjectMarker());
        }

        /// <summary>
        /// Places the chosen residential prefab at the cursor marker and raises the sqm counter by
        /// 1600, 2880 or 5200 by subtype, the amounts Delete later subtracts by child name.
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
        /// Same placement for service prefabs; these add nothing to the sqm counter.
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
        /// The name Tree is set after FinalizeBuilding so Delete can count the tree by name; the
        /// tree counter rises by one per tree.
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

            FinalizeBuilding();
            _object.name = "Tree";
            treesCounterDelegate(1);
        }

        /// <summary>
        /// Parents the new object to _parentArea so it is destroyed with the area and counted by
        /// Delete, tags it Building and puts it on the Area layer. It then enables the collider the
        /// prefab carries, a BoxCollider for buildings and a CapsuleCollider for trees; the prefab
        /// must have that component.
        /// </summary>
        private void FinalizeBuilding()
        {
            _object.transform.parent = _parentArea.transform;
            _object.tag = "Building";
            _object.layer = LayerMask.NameToLayer("Area");

            if (_createObjectType != 2)
            {
                _object.GetComponent<BoxCollider>().enabled = true;
            }
            else
            {
                _object.GetComponent<CapsuleCollider>().enabled = true;
            }
        }

        /// <summary>
        /// Waits a frame so the caller's type and subtype are set, then shows the marker at scale
        /// one with the mesh of the prefab about to be placed. The same mesh goes to the marker's
        /// collider, whose enabled state is left as it was, and the marker turns white transparent.
        /// </summary>
        private IEnumerator ChangeCursorObjectMarker()
        {
            yield return null;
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
            }

            _cursorMarker.GetComponent<MeshCollider>().sharedMesh = _cursorMarkerMeshFilter.mesh;
            _cursorMarkerMeshRenderer.material = _buildingWhiteTransparentMaterial;
            _cursorObjectMarkerChanged = true;
        }
        #endregion
    }
}
