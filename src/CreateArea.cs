using UnityEngine;
using System.Collections.Generic;
using VirtualGreenPlanner.UI;

namespace VirtualGreenPlanner
{
    public class CreateArea : MonoBehaviour
    {
        // - - - - - VARIABLES - - - - - //
        private bool _create;

        // Mesh Related Variabales for Terrain and Area 
        private Mesh mesh;
        private MeshFilter meshFilter;
        private MeshCollider areaMeshCollider;
        private LayerMask terrainLayermask;

        private Vector3[] newVertices;
        private Vector2[] newUV;
        private int[] newTriangles;

        // Points for Polygon creation
        private List<Vector3> polygonPoints = new List<Vector3>();
        private List<GameObject> pointMarkers = new List<GameObject>();
        private LineRenderer lineRenderer;

        [SerializeField] private GameObject areaPrefab;
        private GameObject area;
        private Mesh areaMesh;
        private GameObject previousArea;

        // Selection of Area Material
        [SerializeField] private Material residentialAreaMaterial;
        [SerializeField] private Material greenAreaMaterial;

        [SerializeField] private bool areaInitialized = false;

        [SerializeField] private GameObject pointPrefab;
        private GameObject pointMarker;

        private Vector3 mousePosition;
        // - - - - - END - - - - - //



        // - - - - - START - - - - - //
        void Start()
        {
            lineRenderer = GetComponent<LineRenderer>();
            terrainLayermask = LayerMask.GetMask("Terrain");

            UIControllerUI.createAreaDelegate += StartCreateArea;
        }
        // - - - - - END - - - - - //



        // - - - - - UPDATE - - - - - //
        void Update()
        {
            // Polygon creation
            if (_create)
            {
                // The press position is stored so a release counts as a click only if the cursor
                // has not moved; a release after dragging adds no point.
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                {
                    mousePosition = Input.mousePosition;
                }
                // Mouse Currsor click and realease on same spot, so not considered as click and drag
                else if (Input.GetMouseButtonUp(0) && Input.mousePosition == mousePosition)
                {
                    // Disable LineRenderer of previously selected area
                    DisableLineRenderer();

                    // Create Vertices at Left Mouse Button Click
                    RaycastHit hit;
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity))
                    {
                        if (hit.collider.CompareTag("Terrain"))
                        {
                            polygonPoints.Add(hit.point + (Vector3.up * 1f));
                            
                            // The area object is created on the first valid terrain click, not
                            // when creation starts, so the material coroutines must wait for this.
                            if(!areaInitialized)
                            {
                                area = Instantiate(areaPrefab, Vector3.zero, Quaternion.identity);
                                area.tag = "Area";

                                Debug.Log("Create new polygon");
                                InitializeArea();
                            }

                            pointMarker = Instantiate(pointPrefab, hit.point + (Vector3.up * 1f), Quaternion.identity);
                            pointMarkers.Add(pointMarker);

                            UpdateLineRenderer();
                            UpdateMesh();
                        }
                    }
                }
                // Create Polygon at Right Mouse Button Click
                else if (Input.GetMouseButtonUp(1) && Input.mousePosition == mousePosition && polygonPoints.Count > 2)
                {
                    ClosePolygon();

                    //Adjust MeshCollider of the Area
                    areaMeshCollider.sharedMesh = null;                                 // Reset the collider
                    areaMeshCollider.sharedMesh = areaMesh;                             // Update the MeshCollider
                    areaMeshCollider.gameObject.isStatic = true;                        // make Static to Integract with the Nav Mesh
                    
                    UpdateLineRenderer();
                    UpdateMesh();

                    // Clearing points and resetting the flags below makes the next left click
                    // start a new area rather than extend this one.
                    polygonPoints.Clear();
                    // The finished area's outline stays hidden until the area is selected.
                    lineRenderer.enabled = false;

                    // Resetting point markers
                    foreach(GameObject pointMarker in pointMarkers)
                    {
                        Destroy(pointMarker);
                    }
                    pointMarkers.Clear();

                    areaInitialized = false;
                    _create = false;
                }
            }
            else
            {
                // Selection of Scene Area

                // Check if Left Mouse Button Clicked
                if(Input.GetMouseButtonDown(0))
                {
                    RaycastHit hit;
                    if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity))
                    {
                        if(hit.collider.CompareTag("Area"))
                        {
                            SelectArea(hit.collider.gameObject);
                        }
                    }
                }
            }
        }
        // - - - - - END - - - - - //



        // - - - - - START OF FUNTIONALITY - - - - - //
        private void InitializeArea()
        {
            DisableLineRenderer();

            // Initialize the MeshFilter, MeshCollider and MeshRenderer
            area.AddComponent<MeshFilter>();
            area.AddComponent<MeshRenderer>();

            areaMesh = area.GetComponent<MeshFilter>().mesh;
            areaMeshCollider = area.AddComponent<MeshCollider>();
            // From here on UpdateLineRenderer draws on the new area's LineRenderer, so the area
            // prefab needs that component.
            lineRenderer = area.GetComponent<LineRenderer>();

            areaInitialized = true;
        }

        // Start Coroutine for creating new Area
        // parameter = 0 -> residential Area
        // parameter = 1 -> Green Area
        private void StartCreateArea(int areaType)
        {
            _create = true;
            Debug.Log(areaType);
            // Any value other than 0 or 1 still turns on creation but assigns no material.
            if(areaType == 0)
            {
                StartCoroutine(ResidentialArea());
            }
            else if (areaType == 1)
            {
                StartCoroutine(GreenArea());
            }
        }

        private System.Collections.IEnumerator ResidentialArea()
        {
            // Polls each frame until the first point has created the area, then assigns the
            // material once.
            yield return new WaitUntil(() => areaInitialized);
            area.GetComponent<MeshRenderer>().material = residentialAreaMaterial;
        }

        private System.Collections.IEnumerator GreenArea()
        {
            yield return new WaitUntil(() => areaInitialized);
            area.GetComponent<MeshRenderer>().material = greenAreaMaterial;
        }

        // Select an existing Area and show its outline
        private void SelectArea(GameObject selectedArea)
        {
            // Disable LineRenderer of previously selected area
            DisableLineRenderer();

            // Load Vertices positions of selected area
            foreach (Vector3 vertex in selectedArea.GetComponent<MeshFilter>().mesh.vertices)
            {
                // These vertices include the duplicated closing point added by ClosePolygon.
                polygonPoints.Add(vertex);
            }

            // Enable LineRenderer of current area
            lineRenderer = selectedArea.GetComponent<LineRenderer>();
            lineRenderer.enabled = true;
            

            UpdateLineRenderer();

            // Clear polygon points values, so previous Vertices are not used for the current area
            polygonPoints.Clear();

            // Remembered so the next selection or the next creation click hides this outline.
            previousArea = selectedArea;
        }

        private void DisableLineRenderer()
        {
            if(previousArea != null)
            {
                previousArea.GetComponent<LineRenderer>().enabled = false;
            }
        }

        void UpdateMesh()
        {
            AlignNormals(area.GetComponent<MeshFilter>().mesh);

            Vector3[] vertices = polygonPoints.ToArray();
            // Vertices are set before triangles; the list only grows while drawing, so existing
            // indices stay within the new vertex count.
            area.GetComponent<MeshFilter>().mesh.vertices = vertices;

            // Below three points there is no triangle, so the mesh keeps only its vertices.
            if (polygonPoints.Count > 2)
            {
                // Fan triangulation from point 0: every triangle is (0, i-1, i). With 5 points
                // that gives 3 triangles and 9 indices: 0,1,2 / 0,2,3 / 0,3,4.
                int[] triangles = new int[(polygonPoints.Count - 2) * 3];
                int index = 0;
                for (int i = 2; i < polygonPoints.Count; i++)
                {
                    triangles[index++] = 0;
                    triangles[index++] = i - 1;
                    triangles[index++] = i;
                }
                area.GetComponent<MeshFilter>().mesh.triangles = triangles;
            }
        }

        private void ClosePolygon()
        {
            // The closing point duplicates point 0, so the outline and vertex list both end where
            // they start.
            polygonPoints.Add(polygonPoints[0]);    // close poylgon by connecting last vertice with first one
            UpdateMesh();
        }

        void AlignNormals(Mesh mesh)
        {
        }

        // Update the linerenderer of the polygon after vertice position changed
        private void UpdateLineRenderer()
        {
            lineRenderer.positionCount = polygonPoints.Count;
            for (int i = 0; i < polygonPoints.Count; i++)
            {
                lineRenderer.SetPosition(i, polygonPoints[i]);
            }
            // Looping draws the closing segment while the shape is still open.
            lineRenderer.loop = true;
        }
        // - - - - - END OF FUNTIONALITY - - - - - //
    }
}
