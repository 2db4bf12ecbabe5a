// Engine stand-in: float math helpers.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only part of Unity's Mathf is here: members such as Epsilon, Floor, Round, Log, Exp, Acos
    /// and SmoothDamp are absent.
    /// </summary>
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float NegativeInfinity = float.NegativeInfinity;
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / Math.PI);

        private static readonly int[] _permutation = BuildPermutation();

        public static float Sin(float f)
        {
            return (float)Math.Sin(f);
        }

        public static float Cos(float f)
        {
            return (float)Math.Cos(f);
        }

        public static float Tan(float f)
        {
            return (float)Math.Tan(f);
        }

        public static float Asin(float f)
        {
            return (float)Math.Asin(f);
        }

        public static float Atan2(float y, float x)
        {
            return (float)Math.Atan2(y, x);
        }

        public static float Sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }

        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        public static float Min(params float[] values)
        {
            if (values.Length == 0)
            {
                return 0f;
            }
            float result = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] < result)
                {
                    result = values[i];
                }
            }
            return result;
        }

        public static int Min(int a, int b)
        {
            return a < b ? a : b;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static float Max(params float[] values)
        {
            if (values.Length == 0)
            {
                return 0f;
            }
            float result = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > result)
                {
                    result = values[i];
                }
            }
            return result;
        }

        public static int Max(int a, int b)
        {
            return a > b ? a : b;
        }

        public static float Sign(float f)
        {
            return f >= 0f ? 1f : -1f;
        }

        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }

        public static int CeilToInt(float f)
        {
            return (int)Math.Ceiling(f);
        }

        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f, MidpointRounding.ToEven);
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static float Clamp01(float value)
        {
            if (value < 0f)
            {
                return 0f;
            }
            return value > 1f ? 1f : value;
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        public static float LerpUnclamped(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        public static float LerpAngle(float a, float b, float t)
        {
            return a + DeltaAngle(a, b) * Clamp01(t);
        }

        public static float InverseLerp(float a, float b, float value)
        {
            if (a == b)
            {
                return 0f;
            }
            return Clamp01((value - a) / (b - a));
        }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta)
            {
                return target;
            }
            return current + Sign(target - current) * maxDelta;
        }

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = t * t * (3f - 2f * t);
            return from + (to - from) * t;
        }

        public static float PingPong(float t, float length)
        {
            t = Repeat(t, length * 2f);
            return length - Math.Abs(t - length);
        }

        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360f);
            if (delta > 180f)
            {
                delta -= 360f;
            }
            return delta;
        }

        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
        }

        // Two-dimensional gradient noise, about 0.5 on whole coordinates, kept within [0, 1].
        public static float PerlinNoise(float x, float y)
        {
            int cellX = (int)Math.Floor(x);
            int cellY = (int)Math.Floor(y);
            float fracX = x - cellX;
            float fracY = y - cellY;
            float fadeX = Fade(fracX);
            float fadeY = Fade(fracY);
            float n00 = GradientDot(cellX, cellY, fracX, fracY);
            float n10 = GradientDot(cellX + 1, cellY, fracX - 1f, fracY);
            float n01 = GradientDot(cellX, cellY + 1, fracX, fracY - 1f);
            float n11 = GradientDot(cellX + 1, cellY + 1, fracX - 1f, fracY - 1f);
            float bottom = n00 + (n10 - n00) * fadeX;
            float top = n01 + (n11 - n01) * fadeX;
            // The clamp into [0, 1] differs from Unity, whose PerlinNoise can return values
            // slightly below 0 or above 1; the seeded permutation and eight gradient directions
            // here are its own, so results don't match Unity's for the same coordinates.
            float noise = bottom + (top - bottom) * fadeY;
            // Unit gradients keep the noise within about +-0.71.
            return Clamp01(0.5f + noise * 0.7071f);
        }

        /// <summary>
        /// Private here, while Unity's Mathf.Repeat is public; the formula is the same as Unity's.
        /// </summary>
        private static float Repeat(float t, float length)
        {
            return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
        }

        private static float Fade(float t)
        {
            return t * t * t * (t * (t * 6f - 15f) + 10f);
        }

        private static float GradientDot(int cellX, int cellY, float offsetX, float offsetY)
        {
            int hash = _permutation[(_permutation[cellX & 255] + cellY) & 255];
            double angle = (hash & 7) * (Math.PI / 4.0);
            return (float)(Math.Cos(angle) * offsetX + Math.Sin(angle) * offsetY);
        }

        private static int[] BuildPermutation()
        {
            int[] table = new int[256];
            for (int i = 0; i < table.Length; i++)
            {
                table[i] = i;
            }
            // Fixed seed so the noise is the same on every run.
            System.Random random = new System.Random(1);
            for (int i = table.Length - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int swap = table[i];
                table[i] = table[j];
                table[j] = swap;
            }
            return table;
        }
    }
}
