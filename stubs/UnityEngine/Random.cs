// Stand-in for the Unity engine: Random, seeded again on every reset so runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_random = new System.Random(0);

        public static void InitState(int seed) { s_random = new System.Random(seed); }

        /// <summary>A float in [0, 1], both ends included, as Unity's.</summary>
        public static float value { get { return (float)(s_random.Next(0, 16777217) / 16777216.0); } }

        /// <summary>Both ends included.</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>The upper end is excluded.</summary>
        public static int Range(int min, int max) { return max <= min ? min : s_random.Next(min, max); }
    }
}
