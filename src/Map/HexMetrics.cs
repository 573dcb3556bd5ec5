using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.Map
{
    /// <summary>
    /// Measures of the hex grid and the helpers the generator and the mesh builder share. Cells
    /// are pointy-topped with an outer radius of 10: neighbours in a row are 2 * innerRadius
    /// apart, rows are 1.5 * outerRadius apart. Each cell keeps a solid hexagon (solidFactor of
    /// its size); the rest is the blend region bridged to the neighbours.
    /// </summary>
    public static class HexMetrics
    {
        private const float outerToInner = 0.866025404f;
        public const float innerToOuter = 1f / outerToInner;

        public const float outerRadius = 10f;
        public const float innerRadius = outerRadius * outerToInner;

        public const float solidFactor = 0.8f;
        private const float blendFactor = 1f - solidFactor;

        // Open water covers this part of a water cell; the coast quad joins it to the land.
        private const float waterFactor = 0.6f;
        // The shore foam reaches the cell's outline, where the land begins.
        private const float shoreFactor = 1f;

        // Two terraces per slope: odd steps climb, even steps are flat, step terraceSteps is the end.
        private const int terracesPerSlope = 2;
        public const int terraceSteps = terracesPerSlope * 2 + 1;
        private const float horizontalTerraceStepSize = 1f / terraceSteps;
        private const float verticalTerraceStepSize = 1f / (terracesPerSlope + 1);

        // Perturbation: the noise is sampled at world x/z times noiseScale and moves a vertex up to
        // cellPerturbStrength sideways.
        public const float cellPerturbStrength = 3f;
        private const float noiseScale = 0.003f;

        /// <summary>
        /// Set by MapGeneration.InitializeMap from its serialized texture. Without one a fixed,
        /// seed-independent noise texture is made on first use.
        /// </summary>
        public static Texture2D noiseSource;
        private static Texture2D generatedNoise;

        // Corner i lies between the edges i - 1 and i; corner 0 points north (+z). Corner 6
        // repeats corner 0 so that corner d + 1 exists for NW.
        private static readonly Vector3[] corners =
        {
            new Vector3(0f, 0f, outerRadius),
            new Vector3(innerRadius, 0f, 0.5f * outerRadius),
            new Vector3(innerRadius, 0f, -0.5f * outerRadius),
            new Vector3(0f, 0f, -outerRadius),
            new Vector3(-innerRadius, 0f, -0.5f * outerRadius),
            new Vector3(-innerRadius, 0f, 0.5f * outerRadius),
            new Vector3(0f, 0f, outerRadius)
        };

        #region Geometry
        public static Vector3 GetFirstCorner(HexDirection direction) => corners[(int)direction];

        public static Vector3 GetFirstSolidCorner(HexDirection direction) => corners[(int)direction] * solidFactor;

        public static Vector3 GetSecondSolidCorner(HexDirection direction) => corners[(int)direction + 1] * solidFactor;

        public static Vector3 GetSolidEdgeMiddle(HexDirection direction) =>
            (corners[(int)direction] + corners[(int)direction + 1]) * (0.5f * solidFactor);

        /// <summary>
        /// From a solid corner of this cell to the matching solid corner of the neighbour in that
        /// direction.
        /// </summary>
        public static Vector3 GetBridge(HexDirection direction) =>
            (corners[(int)direction] + corners[(int)direction + 1]) * blendFactor;

        public static Vector3 GetFirstWaterCorner(HexDirection direction) => corners[(int)direction] * waterFactor;

        public static Vector3 GetSecondWaterCorner(HexDirection direction) => corners[(int)direction + 1] * waterFactor;

        public static Vector3 GetFirstShoreCorner(HexDirection direction) => corners[(int)direction] * shoreFactor;

        public static Vector3 GetSecondShoreCorner(HexDirection direction) => corners[(int)direction + 1] * shoreFactor;

        /// <summary>
        /// Equal heights are flat, one step is a slope, more is a cliff.
        /// </summary>
        public static HexEdgeType GetEdgeType(int elevation1, int elevation2)
        {
            int delta = Mathf.Abs(elevation2 - elevation1);
            if (delta == 0)
            {
                return HexEdgeType.Flat;
            }
            return delta == 1 ? HexEdgeType.Slope : HexEdgeType.Cliff;
        }

        /// <summary>
        /// A point on the terraced way from a to b: x/z move on every step, y only on odd steps.
        /// </summary>
        public static Vector3 TerraceLerp(Vector3 a, Vector3 b, int step)
        {
            float h = step * horizontalTerraceStepSize;
            a.x += (b.x - a.x) * h;
            a.z += (b.z - a.z) * h;
            float v = ((step + 1) / 2) * verticalTerraceStepSize;
            a.y += (b.y - a.y) * v;
            return a;
        }

        public static Vector3 TerraceLerp(Vector3 a, Vector3 b, int step, bool perturb)
        {
            Vector3 point = TerraceLerp(a, b, step);
            return perturb ? Perturb(point) : point;
        }

        public static Color TerraceLerp(Color a, Color b, int step)
        {
            return Color.Lerp(a, b, step * horizontalTerraceStepSize);
        }

        /// <summary>
        /// Shifts a vertex sideways by the noise at its position; the height stays.
        /// </summary>
        public static Vector3 Perturb(Vector3 position)
        {
            Color sample = SampleNoise(position);
            position.x += (sample.r * 2f - 1f) * cellPerturbStrength;
            position.z += (sample.g * 2f - 1f) * cellPerturbStrength;
            return position;
        }

        /// <summary>
        /// Bilinear sample of the noise texture, repeated over the plane.
        /// </summary>
        private static Color SampleNoise(Vector3 position)
        {
            Texture2D source = noiseSource;
            if (source == null)
            {
                if (generatedNoise == null)
                {
                    generatedNoise = CreateNoiseTexture();
                }
                source = generatedNoise;
            }

            int width = source.width;
            int height = source.height;
            float px = position.x * noiseScale * width - 0.5f;
            float py = position.z * noiseScale * height - 0.5f;
            int x0 = Mathf.FloorToInt(px);
            int y0 = Mathf.FloorToInt(py);
            float tx = px - x0;
            float ty = py - y0;

            Color bottom = Color.Lerp(GetWrappedPixel(source, x0, y0), GetWrappedPixel(source, x0 + 1, y0), tx);
            Color top = Color.Lerp(GetWrappedPixel(source, x0, y0 + 1), GetWrappedPixel(source, x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        private static Color GetWrappedPixel(Texture2D texture, int x, int y)
        {
            x %= texture.width;
            y %= texture.height;
            return texture.GetPixel(x < 0 ? x + texture.width : x, y < 0 ? y + texture.height : y);
        }

        /// <summary>
        /// Smooth noise in red and green (and blue), the same on every run.
        /// </summary>
        private static Texture2D CreateNoiseTexture()
        {
            const int size = 256;
            const float frequency = 1f / 16f;
            Texture2D texture = new Texture2D(size, size);
            texture.name = "Generated Noise";
            Color[] pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float u = x * frequency;
                    float v = y * frequency;
                    pixels[y * size + x] = new Color(
                        Mathf.PerlinNoise(u, v),
                        Mathf.PerlinNoise(u + 101.3f, v + 47.9f),
                        Mathf.PerlinNoise(u + 211.7f, v + 13.1f),
                        1f);
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Turn of a prop or feature in degrees: one of the six hex orientations, drawn from the
        /// seeded UnityEngine.Random so a map looks the same for the same seed.
        /// </summary>
        public static float RandomHexRotation()
        {
            return Random.Range(0, 6) * 60f;
        }
        #endregion

        #region Map arrays
        /// <summary>
        /// Grey image of the array: pixel (x, y) is value [x, y], in red, green and blue.
        /// </summary>
        public static Texture2D ArrayToImage(float[,] data)
        {
            int width = data.GetLength(0);
            int height = data.GetLength(1);
            Texture2D texture = new Texture2D(width, height);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            Color[] pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float value = data[x, y];
                    pixels[y * width + x] = new Color(value, value, value);
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        public static float[,] MultiplyMaps(float[,] a, float[,] b)
        {
            int width = a.GetLength(0);
            int height = a.GetLength(1);
            float[,] result = new float[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    result[x, y] = a[x, y] * b[x, y];
                }
            }
            return result;
        }

        public static float[,] AddMap(float[,] a, float[,] b)
        {
            int width = a.GetLength(0);
            int height = a.GetLength(1);
            float[,] result = new float[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    result[x, y] = a[x, y] + b[x, y];
                }
            }
            return result;
        }

        /// <summary>
        /// 1 where the value reaches the threshold, else 0.
        /// </summary>
        public static float[,] ConvertArrayToBinary(float[,] data, float threshold)
        {
            int width = data.GetLength(0);
            int height = data.GetLength(1);
            float[,] result = new float[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    result[x, y] = data[x, y] >= threshold ? 1f : 0f;
                }
            }
            return result;
        }

        /// <summary>
        /// Maps value from the range inMin..inMax onto outMin..outMax (not clamped).
        /// </summary>
        public static float RescaleValue(float value, float inMin, float inMax, float outMin, float outMax)
        {
            return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
        }

        /// <summary>
        /// 0 at edge0, 1 at edge1 with a smooth curve between; edge0 may be the larger edge, which
        /// turns the curve round (1 near the centre of a radial gradient, 0 outside).
        /// </summary>
        public static float Smoothstep(float edge0, float edge1, float x)
        {
            if (edge0 == edge1)
            {
                return x < edge0 ? 0f : 1f;
            }
            float t = Mathf.Clamp01((x - edge0) / (edge1 - edge0));
            return t * t * (3f - 2f * t);
        }
        #endregion
    }
}
