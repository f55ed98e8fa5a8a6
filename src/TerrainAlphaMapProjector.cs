/*
 * Rebuilds terrain splat maps from a top-down render: a coroutine aims an orthographic camera over
 * each terrain, waits one frame, then UpdateAlphamap renders into a texture sized like the
 * alphamap and turns each pixel's red value into one painted layer. The first run sets up the
 * camera and uses the Inspector list paintableTerrains; later runs, started by Project or the
 * startNow toggle, use paintedTerrains of the CreateAreaTriangulationCGAL on this object. The
 * camera is disabled when the coroutine ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VirtualGreenPlanner
{
    public class TerrainAlphaMapProjector : MonoBehaviour
    {
        private CreateAreaTriangulationCGAL planningScript;

        [SerializeField]
        private List<GameObject> paintableTerrains = new List<GameObject>();

        /// <summary>
        /// Chooses the branch in SetCamera; it becomes false after the first full pass, so the
        /// camera setup happens once.
        /// </summary>
        private bool firstRun = true;

        [SerializeField]
        private Camera terrainCamera;

        public float cameraHeight = 500;
        public bool startNow;

        private int numberOfAlphaChannels = 0;

        public LayerMask LayersToBeRendered;

        void Start()
        {
            planningScript = GetComponent<CreateAreaTriangulationCGAL>();
        }

        // Update is called once per frame
        void Update()
        {
            if (startNow)
            {
                // Cleared at once so that one tick of the Inspector box starts one projection.
                startNow = false;
                //project terrain to create alpha map.
                StartCoroutine(SetCamera());
            }
        }

        public void Project()
        {
            StartCoroutine(SetCamera());
        }

        IEnumerator SetCamera()
        {
            //used to init terrain to project

            if (firstRun)
            {
                terrainCamera.enabled = true;
                terrainCamera.orthographic = true;
                terrainCamera.farClipPlane = 2000;
                // Only objects on these layers are drawn; everything else shows the black clear
                // color.
                terrainCamera.cullingMask = LayersToBeRendered;
                terrainCamera.clearFlags = CameraClearFlags.Color;
                terrainCamera.backgroundColor = Color.black;

                foreach (GameObject currentTerrain in paintableTerrains)
                {
                    Terrain currentPaintedTerrain = currentTerrain.GetComponent<Terrain>();

                    // Orthographic size is half the view height, so half the terrain's x size
                    // frames its full width; a terrain 1000 wide gives 500.
                    terrainCamera.orthographicSize = (currentPaintedTerrain.terrainData.size.x) / 2;
                    // The camera sits above the terrain's center at cameraHeight and looks
                    // straight down with a pitch of 90.
                    terrainCamera.transform.position = currentTerrain.transform.position
                                                       + new Vector3(currentPaintedTerrain.terrainData.size.x / 2,
                                                           cameraHeight,
                                                           currentPaintedTerrain.terrainData.size.z / 2);
                    terrainCamera.transform.eulerAngles = new Vector3(90, 0, 0);

                    // Yields one frame between moving the camera and rendering, so each terrain is
                    // handled on its own frame.
                    yield return null;

                    UpdateAlphamap(terrainCamera, currentPaintedTerrain);
                }

                firstRun = false;
            }
            //alter to used when planning new object.
            else
            {
                foreach (GameObject currentTerrain in planningScript.paintedTerrains)
                {
                    Terrain currentPaintedTerrain = currentTerrain.GetComponent<Terrain>();

                    terrainCamera.orthographicSize = (currentPaintedTerrain.terrainData.size.x) / 2;
                    terrainCamera.transform.position = currentTerrain.transform.position
                                                       + new Vector3(currentPaintedTerrain.terrainData.size.x / 2,
                                                           cameraHeight,
                                                           currentPaintedTerrain.terrainData.size.z / 2);
                    terrainCamera.transform.eulerAngles = new Vector3(90, 0, 0);

                    yield return null;

                    UpdateAlphamap(terrainCamera, currentPaintedTerrain);
                }
            }

            terrainCamera.enabled = false;
        }

        void UpdateAlphamap(Camera terrainCamera, Terrain currentTerrain)
        {
            //create the target texture for camera
            RenderTexture paintMap = new RenderTexture(currentTerrain.terrainData.alphamapWidth,
                currentTerrain.terrainData.alphamapHeight, 16, RenderTextureFormat.ARGB32);
            paintMap.wrapMode = TextureWrapMode.Clamp;
            paintMap.Create();

            //apply the target texture to camera
            terrainCamera.targetTexture = paintMap;

            //force camera to render the target texture and read the data into an alpha map
            terrainCamera.forceIntoRenderTexture = true;

            terrainCamera.Render();

            numberOfAlphaChannels = currentTerrain.terrainData.alphamapLayers;

            float[,,] pixelAlphaMap = new float[currentTerrain.terrainData.alphamapWidth, currentTerrain.terrainData.alphamapHeight, numberOfAlphaChannels];

            Texture2D tex = GetRTPixels(paintMap);

            for (int i = 0; i < currentTerrain.terrainData.alphamapHeight; i++)
            {
                for (int j = 0; j < currentTerrain.terrainData.alphamapWidth; j++)
                {
                    float awidth = j * 1.0f / currentTerrain.terrainData.alphamapWidth;
                    float aheight = i * 1.0f / currentTerrain.terrainData.alphamapHeight;

                    // The texture's y follows j and its x follows i, matching the [j, i] store
                    // below, whose first index is the alphamap row.
                    Color col = tex.GetPixel((int) (tex.width * aheight), (int) (tex.height * awidth));
                    // Red bands of 24 pick the layer: r from 0 to 23 gives layer 0, which covers
                    // the black background, and r 72 gives layer 3.
                    int layerId = ((Color32) col).r / 24;
                    if (layerId < numberOfAlphaChannels)
                    {
                        // The array starts zeroed, so each texel ends with exactly one layer at
                        // weight 1 and the others at 0.
                        pixelAlphaMap[j, i, layerId] = 1; 
                    }
                    else pixelAlphaMap[j, i, 0] = 1;
                }
            }

            //release render target
            paintMap.Release();
            terrainCamera.targetTexture = null;
            Destroy(paintMap);
            Destroy(tex);

            // Writes the whole map from the origin, replacing every earlier painted weight on this
            // terrain.
            currentTerrain.terrainData.SetAlphamaps(0, 0, pixelAlphaMap);
        }

        /// <summary>
        /// Copies a render texture into a new Texture2D; the caller owns the result and destroys
        /// it, as UpdateAlphamap does.
        /// </summary>
        public static Texture2D GetRTPixels(RenderTexture rt)
        {
            // Remember currently active render texture
            RenderTexture currentActiveRT = RenderTexture.active;

            // Set the supplied RenderTexture as the active one
            RenderTexture.active = rt;

            // Create a new Texture2D and read the RenderTexture image into it
            Texture2D tex = new Texture2D(rt.width, rt.height);
            // ReadPixels reads from RenderTexture.active, which is why rt is made active first and
            // the previous one restored after.
            tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);

            // Restore previously active render texture
            RenderTexture.active = currentActiveRT;
            return tex;
        }
    }
}
