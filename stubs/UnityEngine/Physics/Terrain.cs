// Stand-in for Unity's physics: the terrain as physics and scripts see it. TerrainData (a heightmap with its size, and
// splat alphamaps), Terrain (SampleHeight, activeTerrain) and TerrainCollider (the heightmap surface, solid below it,
// for rays, sweeps and contacts). Each heightmap cell is two triangles, so SampleHeight and ray hits agree.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        int resolution = 33;
        float[,] heights = new float[33, 33];
        Vector3 sizeValue = new Vector3(1000f, 600f, 1000f);
        int alphamapResolutionValue = 512;
        float[,,] alphamaps;
        SplatPrototype[] splats = new SplatPrototype[0];

        public int heightmapResolution
        {
            get { return resolution; }
            set
            {
                int r = 33;
                while (r - 1 < Mathf.Clamp(value, 33, 4097) - 1) r = (r - 1) * 2 + 1;
                resolution = r;
                heights = new float[r, r];
            }
        }

        public int heightmapWidth { get { return resolution; } }
        public int heightmapHeight { get { return resolution; } }

        public Vector3 size
        {
            get { return sizeValue; }
            set { sizeValue = value; }
        }

        public Vector3 heightmapScale
        {
            get { return new Vector3(sizeValue.x / (resolution - 1), sizeValue.y, sizeValue.z / (resolution - 1)); }
        }

        public Bounds bounds
        {
            get
            {
                float lo = 1f, hi = 0f;
                foreach (float h in heights)
                {
                    if (h < lo) lo = h;
                    if (h > hi) hi = h;
                }
                Vector3 min = new Vector3(0f, lo * sizeValue.y, 0f), max = new Vector3(sizeValue.x, hi * sizeValue.y, sizeValue.z);
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        // Height in world units (above the terrain's position) of the sample at column x, row y.
        public float GetHeight(int x, int y)
        {
            x = Mathf.Clamp(x, 0, resolution - 1);
            y = Mathf.Clamp(y, 0, resolution - 1);
            return heights[y, x] * sizeValue.y;
        }

        // Normalized heights (0..1), indexed [row, column].
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > resolution || yBase + height > resolution)
                throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
            float[,] result = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result[y, x] = heights[yBase + y, xBase + x];
            return result;
        }

        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            if (values == null) throw new NullReferenceException();
            int rows = values.GetLength(0), cols = values.GetLength(1);
            if (xBase < 0 || yBase < 0 || xBase + cols > resolution || yBase + rows > resolution)
                throw new ArgumentException("X or Y base out of bounds. Setting up to " + (xBase + cols) + "x" + (yBase + rows) + " while map size is " + resolution + "x" + resolution);
            for (int y = 0; y < rows; y++)
                for (int x = 0; x < cols; x++)
                    heights[yBase + y, xBase + x] = Mathf.Clamp01(values[y, x]);
        }

        // Bilinear height at normalized coordinates (0..1 across the terrain), in world units.
        public float GetInterpolatedHeight(float x, float y)
        {
            float gx = Mathf.Clamp01(x) * (resolution - 1), gy = Mathf.Clamp01(y) * (resolution - 1);
            int i = Mathf.Min((int)gx, resolution - 2), j = Mathf.Min((int)gy, resolution - 2);
            float fu = gx - i, fv = gy - j;
            float h0 = Mathf.Lerp(heights[j, i], heights[j, i + 1], fu);
            float h1 = Mathf.Lerp(heights[j + 1, i], heights[j + 1, i + 1], fu);
            return Mathf.Lerp(h0, h1, fv) * sizeValue.y;
        }

        public Vector3 GetInterpolatedNormal(float x, float y)
        {
            float ex = 1f / (resolution - 1), ey = 1f / (resolution - 1);
            float dx = (GetInterpolatedHeight(x + ex, y) - GetInterpolatedHeight(x - ex, y)) / (2f * ex * sizeValue.x);
            float dz = (GetInterpolatedHeight(x, y + ey) - GetInterpolatedHeight(x, y - ey)) / (2f * ey * sizeValue.z);
            return new Vector3(-dx, 1f, -dz).normalized;
        }

        // Slope in degrees at normalized coordinates.
        public float GetSteepness(float x, float y)
        {
            return Vector3.Angle(GetInterpolatedNormal(x, y), Vector3.up);
        }

        // Height (above the terrain's position) of the triangulated surface at local metres (lx, lz), and its normal.
        internal float SurfaceHeight(float lx, float lz, out Vector3 normal)
        {
            float cx = sizeValue.x / (resolution - 1), cz = sizeValue.z / (resolution - 1);
            float gx = cx > 0f ? Mathf.Clamp(lx / cx, 0f, resolution - 1) : 0f;
            float gz = cz > 0f ? Mathf.Clamp(lz / cz, 0f, resolution - 1) : 0f;
            int i = Mathf.Min((int)gx, resolution - 2), j = Mathf.Min((int)gz, resolution - 2);
            float fu = gx - i, fv = gz - j;
            float h00 = heights[j, i], h10 = heights[j, i + 1], h01 = heights[j + 1, i], h11 = heights[j + 1, i + 1];
            float h, du, dv;
            if (fu >= fv)
            {
                h = h00 + (h10 - h00) * fu + (h11 - h10) * fv;
                du = h10 - h00;
                dv = h11 - h10;
            }
            else
            {
                h = h00 + (h01 - h00) * fv + (h11 - h01) * fu;
                du = h11 - h01;
                dv = h01 - h00;
            }
            float sy = sizeValue.y;
            normal = new Vector3(cx > 0f ? -du * sy / cx : 0f, 1f, cz > 0f ? -dv * sy / cz : 0f).normalized;
            return h * sy;
        }

        // ---- Splat maps ----

        public SplatPrototype[] splatPrototypes
        {
            get { return (SplatPrototype[])splats.Clone(); }
            set
            {
                splats = value == null ? new SplatPrototype[0] : (SplatPrototype[])value.Clone();
                alphamaps = null;
            }
        }

        public int alphamapLayers { get { return Mathf.Max(1, splats.Length); } }

        public int alphamapResolution
        {
            get { return alphamapResolutionValue; }
            set
            {
                alphamapResolutionValue = Mathf.Clamp(value, 16, 2048);
                alphamaps = null;
            }
        }

        public int alphamapWidth { get { return alphamapResolutionValue; } }
        public int alphamapHeight { get { return alphamapResolutionValue; } }

        float[,,] Alphamaps()
        {
            if (alphamaps == null || alphamaps.GetLength(2) != alphamapLayers)
            {
                alphamaps = new float[alphamapResolutionValue, alphamapResolutionValue, alphamapLayers];
                for (int y = 0; y < alphamapResolutionValue; y++)
                    for (int x = 0; x < alphamapResolutionValue; x++)
                        alphamaps[y, x, 0] = 1f;
            }
            return alphamaps;
        }

        // Weights of each splat layer, indexed [row, column, layer].
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            float[,,] maps = Alphamaps();
            if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > alphamapResolutionValue || y + height > alphamapResolutionValue)
                throw new ArgumentException("Invalid alphamap region");
            int layers = maps.GetLength(2);
            float[,,] result = new float[height, width, layers];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < layers; l++)
                        result[j, i, l] = maps[y + j, x + i, l];
            return result;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            float[,,] maps = Alphamaps();
            int rows = map.GetLength(0), cols = map.GetLength(1), layers = Mathf.Min(map.GetLength(2), maps.GetLength(2));
            if (x < 0 || y < 0 || x + cols > alphamapResolutionValue || y + rows > alphamapResolutionValue)
                throw new ArgumentException("Invalid alphamap region");
            for (int j = 0; j < rows; j++)
                for (int i = 0; i < cols; i++)
                    for (int l = 0; l < layers; l++)
                        maps[y + j, x + i, l] = map[j, i, l];
        }
    }

    [Serializable]
    public sealed class SplatPrototype
    {
        public Texture2D texture;
        public Texture2D normalMap;
        public Vector2 tileSize = new Vector2(15f, 15f);
        public Vector2 tileOffset = Vector2.zero;
        public float metallic;
        public float smoothness;
    }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData;
        public Material materialTemplate;
        public float heightmapPixelError = 5f;
        public int heightmapMaximumLOD;
        public float basemapDistance = 1000f;
        public float treeDistance = 5000f;
        public float treeBillboardDistance = 50f;
        public float detailObjectDistance = 80f;
        public float detailObjectDensity = 1f;
        public bool drawHeightmap = true;
        public bool drawTreesAndFoliage = true;
        public bool castShadows = true;
        public bool collectDetailPatches = true;

        // The first enabled terrain that has data, in the loaded scenes.
        public static Terrain activeTerrain
        {
            get
            {
                Terrain[] all = activeTerrains;
                return all.Length > 0 ? all[0] : null;
            }
        }

        public static Terrain[] activeTerrains
        {
            get
            {
                List<Terrain> result = new List<Terrain>();
                foreach (Terrain t in FindObjectsOfType<Terrain>())
                    if (t.enabled && t.terrainData != null) result.Add(t);
                return result.ToArray();
            }
        }

        // Height of the surface below worldPosition, relative to the terrain's own height (its position's y);
        // positions off the terrain take its nearest edge.
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 p = GetPosition();
            Vector3 n;
            return terrainData.SurfaceHeight(worldPosition.x - p.x, worldPosition.z - p.z, out n);
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// An empty body here. In Unity this applies pending terrain changes.
        /// </summary>
        public void Flush() { }

        /// <summary>
        /// An empty body here, so the neighbours are ignored. Unity uses them to join the
        /// level-of-detail seams along shared edges.
        /// </summary>
        public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom) { }

        public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
        {
            GameObject go = new GameObject("Terrain");
            Terrain terrain = go.AddComponent<Terrain>();
            terrain.terrainData = assignTerrain;
            TerrainCollider collider = go.AddComponent<TerrainCollider>();
            collider.terrainData = assignTerrain;
            return go;
        }
    }

    public class TerrainCollider : Collider
    {
        TerrainData terrainDataValue;
        [NonSerialized] TerrainData savedData;
        [NonSerialized] Vector3 savedSize;

        internal override bool SameParams()
        {
            TerrainData d = terrainData;
            return ReferenceEquals(d, savedData) && (d == null || Same(d.size, savedSize));
        }

        internal override void SaveParams()
        {
            savedData = terrainData;
            savedSize = savedData == null ? Vector3.zero : savedData.size;
        }

        // Unset, it is the data of the Terrain beside it.
        public TerrainData terrainData
        {
            get
            {
                if (terrainDataValue == null && gameObject != null)
                {
                    Terrain t = GetComponent<Terrain>();
                    if (t != null) return t.terrainData;
                }
                return terrainDataValue;
            }
            set { terrainDataValue = value; }
        }

        internal override Shape WorldShape()
        {
            TerrainData data = terrainData;
            if (data == null) return new Shape();
            Shape s = new Shape();
            s.kind = ShapeKind.Terrain;
            s.terrain = this;
            s.c = transform.position;
            s.h = data.size;
            return s;
        }

        // Signed distance to the surface (negative below it, where the terrain is solid). Off the terrain's
        // footprint it is the distance to the surface's nearest edge.
        internal float DistanceWorld(ref Shape s, Vector3 p, out Vector3 closest, out Vector3 normal)
        {
            TerrainData data = terrainData;
            Vector3 size = s.h;
            float lx = p.x - s.c.x, lz = p.z - s.c.z;
            float cx = Mathf.Clamp(lx, 0f, size.x), cz = Mathf.Clamp(lz, 0f, size.z);
            Vector3 n;
            float hy = s.c.y + data.SurfaceHeight(cx, cz, out n);
            if (cx != lx || cz != lz)
            {
                closest = new Vector3(s.c.x + cx, hy, s.c.z + cz);
                Vector3 diff = p - closest;
                float d = diff.magnitude;
                normal = d > 1e-7f ? diff / d : n;
                return d;
            }
            float sd = (p.y - hy) * n.y;
            closest = p - n * sd;
            normal = n;
            return sd;
        }

        // Marches a sphere (radius rad; 0 is a ray) along d over the heightmap, no more than half a cell sideways a
        // step, and finds the first crossing from above the surface to below it by bisection.
        internal bool SweepWorld(ref Shape s, Vector3 o, float rad, Vector3 d, float maxDist, ref RaycastHit hit)
        {
            TerrainData data = terrainData;
            Vector3 size = s.h;
            Vector3 grow = new Vector3(rad, rad + 1e-3f, rad);
            float t0, t1;
            if (!PhysicsGeometry.RayAabb(o, d, s.c - grow, s.c + size + grow, out t0, out t1)) return false;
            t0 = Mathf.Max(t0, 0f);
            t1 = Mathf.Min(t1, maxDist);
            if (t0 > t1) return false;
            int res = data.heightmapResolution;
            float cell = Mathf.Max(1e-4f, Mathf.Min(size.x, size.z) / (res - 1));
            float across = Mathf.Sqrt(d.x * d.x + d.z * d.z);
            float maxStep = across > 1e-6f ? 0.5f * cell / across : float.PositiveInfinity;
            float minStep = Mathf.Max(cell * 1e-3f, 1e-4f);
            float t = t0;
            float f = Gap(ref s, o + d * t, rad);
            for (int guard = 0; guard < 200000 && t < t1; guard++)
            {
                float step = Mathf.Clamp(Mathf.Abs(f), minStep, maxStep);
                float tPrev = t, fPrev = f;
                t = Mathf.Min(t + step, t1);
                f = Gap(ref s, o + d * t, rad);
                if (fPrev > 0f && f <= 0f)
                {
                    float lo = tPrev, hi = t;
                    for (int i = 0; i < 40; i++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        if (Gap(ref s, o + d * mid, rad) > 0f) lo = mid;
                        else hi = mid;
                    }
                    float th = (lo + hi) * 0.5f;
                    Vector3 centre = o + d * th;
                    Vector3 cp, n;
                    DistanceWorld(ref s, centre, out cp, out n);
                    hit.m_Point = cp;
                    hit.m_Normal = n;
                    hit.m_Distance = th;
                    hit.m_Triangle = -1;
                    hit.m_UV = new Vector2(size.x > 0f ? (cp.x - s.c.x) / size.x : 0f, size.z > 0f ? (cp.z - s.c.z) / size.z : 0f);
                    return true;
                }
            }
            return false;
        }

        float Gap(ref Shape s, Vector3 p, float rad)
        {
            Vector3 cp, n;
            return DistanceWorld(ref s, p, out cp, out n) - rad;
        }
    }
}
