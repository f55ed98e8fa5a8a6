using System;
using System.Linq;
using UnityEngine;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// Mouse-driven terrain brush. P toggles paint mode, and each left click applies one stroke of
    /// effectType under the cursor.
    /// </summary>
    public class TerrainPaint : MonoBehaviour
    {
        [SerializeField]
        private bool paintMode;

        private LayerMask terrainLayermask;
        [SerializeField]
        GameObject tree;
        [SerializeField]
        private Camera mainCamera;
        [SerializeField]
        private Terrain targetTerrain;
        private float[,] terrainHeightMap;
        private int terrainHeightMapWidth;
        private int terrainHeightMapHeight;

        private float[,] heights;
        private TerrainData targetTerrainData;

        /// <summary>
        /// Side length of the square brush, in samples. SetBrushSize clamps it to 1..50, but the
        /// serialized default of 100 stays in effect until the first change.
        /// </summary>
        public int areaOfEffectSize = 100;

        public Texture2D[] brushIMG;

        private float[,] brush;

        public int brushSelection = 0;

        [Range(0.01f, 1.0f)] public float strength;
        /// <summary>
        /// Divided by 600 in flatten to give a normalised height, so it equals metres only when the
        /// terrain is 600 tall.
        /// </summary>
        public float flattenHeight;


        public enum EffectType
        {
            raise,
            lower,
            flatten,
            smooth,
            paint,
        }

        public EffectType effectType = EffectType.raise;

        public TerrainLayer[] paints;
        public int paint = 0;

        private float[,,] splat;

        private void Awake()
        {
            // The brush is built here from the serialized size and selection, so
            // brushIMG[brushSelection] must exist before the first frame.
            brush = GenerateBrush(brushIMG[brushSelection], areaOfEffectSize);
        }

        // Start is called before the first frame update
        void Start()
        {
            // Raycasts hit only colliders on the Terrain layer.
            terrainLayermask = LayerMask.GetMask("Terrain");
        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.P))
            {
                paintMode = !paintMode;
            }

            // GetMouseButtonDown gives one stroke per click, not one per frame while the button is
            // held.
            if (paintMode && Input.GetMouseButtonDown(0))
            {
                Paint();
            }
        }

        private void Paint()
        {
            RaycastHit hit;

            if (Physics.Raycast(mainCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, terrainLayermask))
            {
                //Get the current terrain
                targetTerrain = GetTerrainAtObject(hit.transform.gameObject);
                //Set some of the varibles that we need from outside this script to work on the currently selected
                //terrain
                SetEditValues(targetTerrain);

                //do the editing calculations
                int x, z;
                //Did the user ray cast hit terrain?
                GetTerrainCoordinates(hit, out x, out z);
                //Go and make the changes
                ModifyTerrain(x, z);
            }
        }

        /// <summary>
        /// Returns null when the object itself has no Terrain; parents and children are not
        /// searched.
        /// </summary>
        public Terrain GetTerrainAtObject(GameObject gameObject)
        {
            if (gameObject.GetComponent<Terrain>())
            {
                return gameObject.GetComponent<Terrain>();
            }

            return null;
        }

        public TerrainData GetCurrentTerrainData()
        {
            if (targetTerrain)
            {
                return targetTerrain.terrainData;
            }

            return null;
        }

        public Terrain GetCurrentTerrain()
        {
            if (targetTerrain)
            {
                return targetTerrain;
            }

            return null;
        }

        /// <summary>
        /// Reads targetTerrain, so it must be assigned before this is called. The whole heightmap
        /// is copied on every stroke.
        /// </summary>
        public void SetEditValues(Terrain terrain)
        {
            //Sets all of the variables we need for us to be able to edit the terrain
            targetTerrainData = GetCurrentTerrainData();

            terrainHeightMap = GetCurrentTerrainHeightMap();
            // Paint edits the alphamap, whose resolution can differ from the heightmap's, so its
            // brush is placed and clipped in alphamap texels.
            terrainHeightMapWidth = effectType == EffectType.paint ? targetTerrainData.alphamapWidth : GetCurrentTerrainWidth();
            terrainHeightMapHeight = effectType == EffectType.paint ? targetTerrainData.alphamapHeight : GetCurrentTerrainHeight();
        }

        /// <summary>
        /// Returns the brush's lower-left corner in heightmap samples (alphamap texels for paint),
        /// centred on the hit. For example, resolution 513, a terrain 1000 wide, a hit 500 in and
        /// size 50 give 256 - 25 = 231. The corner can be negative.
        /// </summary>
        private void GetTerrainCoordinates(RaycastHit hit, out int x, out int z)
        {
            int appliedAreaOfEffectSize = areaOfEffectSize / 2;
            
            //Return the values for the terrain that has it has hit. Essentually a new coordinates system that is local to the 
            //terrain it has hit - i.e. 10,40 within this terrain. 

            //Location in world space then set to 0-1 by dividing it(3d) by the terrain world space size
            //Set it as  terrain shape coordinates so it can be multiplied by the terrain alpha map dimentions
            Vector3 terrainHitPoint = hit.point - hit.transform.position;
            Vector3 terrainHitPointNormalized = new Vector3((terrainHitPoint.x / GetTerrainSize().x),
                                                            (terrainHitPoint.y / GetTerrainSize().y),
                                                            (terrainHitPoint.z / GetTerrainSize().z));

            //Converting to local terrain coordinates. Setting where we hit inside the terrain according to 
            // the terrains dimentions
            Vector3 hitAlphamapLocation = new Vector3(
                (terrainHitPointNormalized.x * terrainHeightMapWidth),
                0,
                (terrainHitPointNormalized.z * terrainHeightMapHeight));

            x = (int) hitAlphamapLocation.x - appliedAreaOfEffectSize;
            z = (int) hitAlphamapLocation.z - appliedAreaOfEffectSize;
        }

        /// <summary>
        /// Averages the point with its in-bounds four neighbours. Out-of-range indices throw and
        /// the catch skips them, so a corner averages 3 values and an interior point averages 5.
        /// </summary>
        private float GetSurroundingHeights(float[,] height, int x, int z)
        {
            float neighbourHeight;
            float totalHeight = height[x, z];

            int numberOfSurroundingPoints = 1;

            for (int i = 0; i < 4; i++)
            {
                try
                {
                    if (i == 0)
                    {
                        neighbourHeight = height[x + 1, z];
                    }
                    else if (i == 1)
                    {
                        neighbourHeight = height[x - 1, z];
                    }
                    else if (i == 2)
                    {
                        neighbourHeight = height[x, z + 1];
                    }
                    else
                    {
                        neighbourHeight = height[x, z - 1];
                    }

                    numberOfSurroundingPoints++;
                    totalHeight = totalHeight + neighbourHeight;
                }
                
                catch (Exception)
                {
                    //ignored
                }
            }

            // The count starts at 1, so the division is never by zero.
            totalHeight = totalHeight / numberOfSurroundingPoints;

            return totalHeight;
        }

        public Vector3 GetTerrainSize()
        {
            if (targetTerrain)
            {
                return targetTerrain.terrainData.size;
            }

            return Vector3.zero;
        }

        public float[,] GetCurrentTerrainHeightMap()
        {
            if (targetTerrain)
            {
                return targetTerrain.terrainData.GetHeights(0, 0,
                    targetTerrain.terrainData.heightmapResolution, targetTerrain.terrainData.heightmapResolution);
            }

            return null;
        }

        /// <summary>
        /// Width and height both use heightmapResolution because Unity heightmaps are square.
        /// </summary>
        public int GetCurrentTerrainWidth()
        {
            if (targetTerrain)
            {
                return targetTerrain.terrainData.heightmapResolution;
            }

            return 0;
        }

        public int GetCurrentTerrainHeight()
        {
            if (targetTerrain)
            {
                return targetTerrain.terrainData.heightmapResolution;
            }

            return 0;
        }

        /// <summary>
        /// grayscale is already 0..1, so dividing by 255 leaves a white pixel at about 0.0039. At
        /// strength 0.5, one raise click adds about 0.002 of normalised height.
        /// </summary>
        public float[,] GenerateBrush(Texture2D texture, int size)
        {
            float[,] heightMap = new float[size, size];

            //Resize the brush
            Texture2D resizedTexture = ResizeBrush(texture, size, size);  

            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    Color col = resizedTexture.GetPixel(x, y);
                    heightMap[y, x] = col.grayscale / 255.0f;
                }
            }

            Destroy(resizedTexture);
            return heightMap;
        }

        /// <summary>
        /// Scales on the GPU by drawing src into a new render target and reading it back. That
        /// target is destroyed afterwards and no render texture is left active.
        /// </summary>
        public static Texture2D ResizeBrush(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear)
        {
            Rect texR = new Rect(0, 0, width, height);
            _gpu_scale(src, width, height, mode);

            //Get rendered data back to a new texture.
            var result = new Texture2D(width, height, TextureFormat.ARGB32, true);
            result.Reinitialize(width, height);
            // Reads from the target that _gpu_scale made active.
            result.ReadPixels(texR, 0, 0, true);
            Destroy(RenderTexture.active);
            RenderTexture.active = null;
            return result;
        }

        private static void _gpu_scale(Texture2D src, int width, int height, FilterMode fmode)
        {
            //We need the source texture in VRAM because we render with it
            src.filterMode = fmode;
            // Uploads src with mipmaps, which requires src to be readable.
            src.Apply(true);
            Graphics.SetRenderTarget(new RenderTexture(width, height, 32));

            // Maps 0..1 onto the target with Y running downward, so the 0..1 rect fills it
            // completely.
            GL.LoadPixelMatrix(0, 1, 1, 0);
            GL.Clear(true, true, new Color(0, 0, 0, 0));
            Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
        }

        public void SetPaint(int num)
        {
            paint = num;
        }

        public void SetLayers(TerrainData t)
        {
            t.terrainLayers = paints;
        }

        /// <summary>
        /// value is a change, not the new size: 45 + 10 is clamped to 50. The brush is rebuilt at
        /// the new size.
        /// </summary>
        public void SetBrushSize(int value)
        {
            areaOfEffectSize += value;

            if (areaOfEffectSize > 50)
            {
                areaOfEffectSize = 50;
            }
            else if (areaOfEffectSize < 1)
            {
                areaOfEffectSize = 1;
            }

            brush = GenerateBrush(brushIMG[brushSelection], areaOfEffectSize);
        }

        /// <summary>
        /// value is a change, clamped to the Range bounds of 0.01..1.
        /// </summary>
        public void SetBrushStrength(float value)
        {
            strength = (strength + value);

            if (strength > 1)
            {
                strength = 1;
            }
            else if (strength < 0.01f)
            {
                strength = 0.01f;
            }
        }

        /// <summary>
        /// num must be a valid index into brushIMG.
        /// </summary>
        public void SetBrush(int num)
        {
            brushSelection = num;
            brush = GenerateBrush(brushIMG[brushSelection], areaOfEffectSize);
        }

        /// <summary>
        /// x and z are the brush corner and may lie off the terrain. The start values hold the
        /// negative overhang and the end values the overhang past the far edge, and the edited
        /// rectangle shrinks to the part on the terrain. With x = -10 and size 50, reading starts
        /// at 0 with width 40 and brush columns 10..49.
        /// </summary>
        private void ModifyTerrain(int x, int z)
        {
            int startXOoB = 0;
            int startZOoB = 0;
            int EndXOoB = 0;
            int EndZOoB = 0;

            //Edge detection, Determine if the brush size extends off-terrain, and if so, limit our modifications
            if (x < 0)
            {
                startXOoB = x;
            }

            else if (x + areaOfEffectSize > terrainHeightMapWidth) //Hitting right edge
            {
                EndXOoB = (x + areaOfEffectSize) - terrainHeightMapWidth;
            }

            if (z < 0)
            {
                startZOoB = z;
            }
            else if (z + areaOfEffectSize > terrainHeightMapHeight) //Hitting right edge
            {
                EndZOoB = (z + areaOfEffectSize) - terrainHeightMapHeight;
            }

            // This sets the heights to the heights in the chosen terrainData so not needed for painting
            if (effectType != EffectType.paint)
            {
                // GetHeights returns rows by Z and columns by X, hence heights[i, j] with i
                // running along Z.
                heights = targetTerrainData.GetHeights(x - startXOoB, z - startZOoB,
                    areaOfEffectSize + startXOoB - EndXOoB, areaOfEffectSize + startZOoB - EndZOoB);
            }

            //Increasing Height
            if (effectType == EffectType.raise)
            {
                for (int i = 0; i < (areaOfEffectSize) + startZOoB - EndZOoB; i++)
                {
                    for (int j = 0; j < (areaOfEffectSize) + startXOoB - EndXOoB; j++)
                    {
                        heights[i, j] += brush[i - startZOoB, j - startXOoB] * strength;
                    }
                }

                //The heights is now changed and ready to be enflicted onto the chosen x, z coordinates of the 
                //target terrain
                targetTerrainData.SetHeights(x - startXOoB, z - startZOoB, heights);
            }

            //Dereasing Height
            else if (effectType == EffectType.lower)
            {
                for (int i = 0; i < (areaOfEffectSize) + startZOoB - EndZOoB; i++)
                {
                    for (int j = 0; j < (areaOfEffectSize) + startXOoB - EndXOoB; j++)
                    {
                        heights[i, j] -= brush[i - startZOoB, j - startXOoB] * strength;
                    }
                }

                //The heights is now changed and ready to be applied onto the chosen x, z coordinates of the 
                //target terrain
                targetTerrainData.SetHeights(x - startXOoB, z - startZOoB, heights);
            }
            else if (effectType == EffectType.flatten)
            {
                for (int i = 0; i < (areaOfEffectSize) + startZOoB - EndZOoB; i++)
                {
                    for (int j = 0; j < (areaOfEffectSize) + startXOoB - EndXOoB; j++)
                    {
                        // MoveTowards steps by at most brush × strength, so it never overshoots
                        // the target. flattenHeight 60 gives a target of 0.1.
                        heights[i, j] = Mathf.MoveTowards(heights[i, j], flattenHeight / 600,
                            brush[i - startZOoB, j - startXOoB] * strength);
                    }
                }

                //The heights is now changed and ready to be applied onto the chosen x, z coordinates of the 
                //target terrain
                targetTerrainData.SetHeights(x - startXOoB, z - startZOoB, heights);

            }
            else if (effectType == EffectType.smooth)
            {
                // averageHeights matches the patch size read above.
                float[,] averageHeights = new float[heights.GetLength(0), heights.GetLength(1)];

                //saving avg heights before changing them, while looping
                for (int i = 0; i < (areaOfEffectSize) + startZOoB - EndZOoB; i++)
                {
                    for (int j = 0; j < (areaOfEffectSize) + startXOoB - EndXOoB; j++)
                    {
                        // All averages are taken from unchanged heights before any write, so the
                        // result does not depend on loop order. Neighbours outside the patch are
                        // not included.
                        averageHeights[i, j] = GetSurroundingHeights(heights, i, j);
                    }
                }

                //changing heights to the generated average
                for (int i = 0; i < (areaOfEffectSize) + startZOoB - EndZOoB; i++)
                {
                    for (int j = 0; j < (areaOfEffectSize) + startXOoB - EndXOoB; j++)
                    {
                        heights[i, j] = Mathf.MoveTowards(heights[i, j], averageHeights[i, j], (brush[i - startZOoB, j - startXOoB] * strength));
                    }
                }

                //The heights is now changed and ready to be applied onto the chosen x, z coordinates of the 
                //target terrain
                targetTerrainData.SetHeights(x - startXOoB, z - startZOoB, heights);
            }

            else if (effectType == EffectType.paint)
            {
                //Get current splatmap
                splat = targetTerrain.terrainData.GetAlphamaps(x - startXOoB, z - startZOoB,
                    areaOfEffectSize + startXOoB - EndXOoB,
                    areaOfEffectSize + startZOoB - EndZOoB);

                //loop to apply brush
                for (int i = 0; i < (areaOfEffectSize) + startZOoB - EndZOoB; i++)
                {
                    for (int j = 0; j < (areaOfEffectSize) + startXOoB - EndXOoB; j++)
                    {
                        // One entry per layer, matching splat's third dimension. paint must be
                        // below this count.
                        float[] alphaValues = new float[targetTerrain.terrainData.alphamapLayers];
                        for (int k = 0; k < splat.GetLength(2); k++)
                        {
                            alphaValues[k] = splat[i, j, k];
                        }

                        //apply brush for current layer.
                        alphaValues[paint] += brush[i - startZOoB, j - startXOoB] * strength * 2000;

                        // Renormalising makes the layer weights sum to 1. A peak cell at strength
                        // 1 adds about 7.8, so weights (1, 0) become about (0.11, 0.89).
                        float totalWeight = alphaValues.Sum();
                        for (int k = 0; k < alphaValues.Length; k++)
                        {
                            alphaValues[k] /= totalWeight;
                            splat[i, j, k] = alphaValues[k];
                        }
                    }
                }

                targetTerrain.terrainData.SetAlphamaps(x - startXOoB, z - startZOoB, splat);
                // Pushes the changed alphamaps to the rendered terrain.
                targetTerrain.Flush();
            }
        }
    }
}
