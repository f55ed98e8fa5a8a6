// Plain stand-in for Unity's terrain: a square heightmap in [z, x] order with heights 0..1 of
// size.y, and splat alphamaps with one layer per terrain layer.
using System;

namespace UnityEngine
{
    public partial class TerrainLayer : Object
    {
        public Texture2D diffuseTexture;
    }

    public partial class TerrainData : Object
    {
        private float[,] heights = new float[33, 33];
        private float[,,] alphamaps = new float[16, 16, 1];
        private TerrainLayer[] layers = new TerrainLayer[0];
        private Vector3 _size = new Vector3(1000, 600, 1000);

        public Vector3 size
        {
            get => _size;
            set => _size = value;
        }

        public int heightmapResolution
        {
            get => heights.GetLength(0);
            // Any value is taken as it is and the heights start again at zero; Unity clamps the
            // resolution to one of 33, 65, 129, 257, 513, 1025, 2049 or 4097.
            set => heights = new float[value, value];
        }

        public int alphamapResolution
        {
            get => alphamaps.GetLength(0);
            set => alphamaps = NewAlphamaps(value, alphamapLayers);
        }

        public int alphamapWidth => alphamapResolution;
        public int alphamapHeight => alphamapResolution;
        public int alphamapLayers => alphamaps.GetLength(2);

        /// <summary>
        /// Setting the layers starts the alphamaps anew, all weight on the first layer.
        /// </summary>
        public TerrainLayer[] terrainLayers
        {
            get => (TerrainLayer[])layers.Clone();
            set
            {
                layers = (TerrainLayer[])value.Clone();
                alphamaps = NewAlphamaps(alphamapResolution, Math.Max(1, layers.Length));
            }
        }

        private static float[,,] NewAlphamaps(int resolution, int count)
        {
            float[,,] maps = new float[resolution, resolution, count];
            for (int z = 0; z < resolution; z++)
            {
                for (int x = 0; x < resolution; x++)
                {
                    maps[z, x, 0] = 1;
                }
            }
            return maps;
        }

        private static void CheckRange(int xBase, int yBase, int width, int height, int resolution)
        {
            if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > resolution || yBase + height > resolution)
            {
                throw new ArgumentException("Trying to access out-of-bounds terrain data");
            }
        }

        /// <summary>
        /// Rows by z, columns by x.
        /// </summary>
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            CheckRange(xBase, yBase, width, height, heightmapResolution);
            float[,] result = new float[height, width];
            for (int z = 0; z < height; z++)
            {
                for (int x = 0; x < width; x++)
                {
                    result[z, x] = heights[yBase + z, xBase + x];
                }
            }
            return result;
        }

        /// <summary>
        /// Values are clamped to 0..1.
        /// </summary>
        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            CheckRange(xBase, yBase, values.GetLength(1), values.GetLength(0), heightmapResolution);
            for (int z = 0; z < values.GetLength(0); z++)
            {
                for (int x = 0; x < values.GetLength(1); x++)
                {
                    heights[yBase + z, xBase + x] = Mathf.Clamp01(values[z, x]);
                }
            }
        }

        /// <summary>
        /// The height in metres at normalised position (x, z), bilinear between samples.
        /// </summary>
        public float GetInterpolatedHeight(float x, float y)
        {
            int last = heightmapResolution - 1;
            float fx = Mathf.Clamp01(x) * last, fz = Mathf.Clamp01(y) * last;
            int x0 = Math.Min((int)fx, last - 1), z0 = Math.Min((int)fz, last - 1);
            float tx = fx - x0, tz = fz - z0;
            float h = heights[z0, x0] * (1 - tx) * (1 - tz) + heights[z0, x0 + 1] * tx * (1 - tz)
                + heights[z0 + 1, x0] * (1 - tx) * tz + heights[z0 + 1, x0 + 1] * tx * tz;
            return h * _size.y;
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            CheckRange(x, y, width, height, alphamapResolution);
            float[,,] result = new float[height, width, alphamapLayers];
            for (int z = 0; z < height; z++)
            {
                for (int i = 0; i < width; i++)
                {
                    for (int l = 0; l < alphamapLayers; l++)
                    {
                        result[z, i, l] = alphamaps[y + z, x + i, l];
                    }
                }
            }
            return result;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            CheckRange(x, y, map.GetLength(1), map.GetLength(0), alphamapResolution);
            if (map.GetLength(2) != alphamapLayers)
            {
                throw new ArgumentException("X or Y base out of bounds. Setting up to " + map.GetLength(2) + " layers, but the terrain has " + alphamapLayers);
            }
            for (int z = 0; z < map.GetLength(0); z++)
            {
                for (int i = 0; i < map.GetLength(1); i++)
                {
                    for (int l = 0; l < alphamapLayers; l++)
                    {
                        alphamaps[y + z, x + i, l] = map[z, i, l];
                    }
                }
            }
        }
    }

    public partial class Terrain : Behaviour
    {
        public TerrainData terrainData;

        /// <summary>
        /// Empty here, as there is nothing to redraw; in Unity it makes pending terrain changes
        /// take effect.
        /// </summary>
        public void Flush()
        {
        }

        public float SampleHeight(Vector3 worldPosition)
        {
            Vector3 local = worldPosition - transform.position;
            return terrainData.GetInterpolatedHeight(local.x / terrainData.size.x, local.z / terrainData.size.z);
        }
    }

    /// <summary>
    /// Hits the heights of the Terrain on its object.
    /// </summary>
    public partial class TerrainCollider : Collider
    {
        public TerrainData terrainData;

        /// <summary>
        /// When terrainData is null, this falls back to the data of a Terrain on the same object;
        /// in Unity a TerrainCollider without its own terrainData collides with nothing.
        /// </summary>
        private TerrainData data => terrainData ?? GetComponent<Terrain>()?.terrainData;

        public override Bounds bounds => new Bounds { min = transform.position, max = transform.position + data.size };

        /// <summary>
        /// Steps along the ray over the terrain's box until it passes below the surface, then
        /// narrows the crossing down by halving.
        /// </summary>
        internal override bool Cast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            if (data == null)
            {
                return false;
            }
            Bounds box = bounds;
            float near = 0, far = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ray.direction[i]) < 1e-9f)
                {
                    if (ray.origin[i] < box.min[i] || ray.origin[i] > box.max[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (box.min[i] - ray.origin[i]) / ray.direction[i], t2 = (box.max[i] - ray.origin[i]) / ray.direction[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far)
            {
                return false;
            }
            float step = Math.Min(data.size.x, data.size.z) / (data.heightmapResolution - 1) / 2;
            // The surface tested is the bilinear blend from GetInterpolatedHeight, so hit points
            // and normals can differ slightly from Unity's, whose terrain collider is a mesh of
            // triangles over the height samples.
            Func<float, float> above = t => ray.GetPoint(t).y - Height(ray.GetPoint(t));
            float previous = near;
            for (float t = near; t <= far + step; t += step)
            {
                float clamped = Math.Min(t, far);
                if (above(clamped) <= 0)
                {
                    float lo = previous, hi = clamped;
                    for (int i = 0; i < 30 && above(lo) > 0; i++)
                    {
                        float mid = (lo + hi) / 2;
                        if (above(mid) > 0) lo = mid; else hi = mid;
                    }
                    Vector3 p = ray.GetPoint(hi);
                    float d = step;
                    Vector3 normal = new Vector3(Height(p - Vector3.right * d) - Height(p + Vector3.right * d), 2 * d,
                        Height(p - Vector3.forward * d) - Height(p + Vector3.forward * d));
                    return Hit(ray, hi, normal, out hit);
                }
                previous = clamped;
            }
            return false;
        }

        private float Height(Vector3 world)
        {
            Vector3 local = world - transform.position;
            return transform.position.y + data.GetInterpolatedHeight(local.x / data.size.x, local.z / data.size.z);
        }
    }
}
