// Stand-in for the Unity engine: AnimationCurve, a curve through keys, linear between them.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        public float[] times = new float[0];
        public float[] values = new float[0];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { times = new[] { timeStart, timeEnd }, values = new[] { valueStart, valueEnd } };
        }

        /// <summary>The value at the time; a curve with no keys is 0.</summary>
        public float Evaluate(float time)
        {
            if (times.Length == 0) return 0f;
            if (time <= times[0]) return values[0];
            for (int i = 1; i < times.Length; i++)
                if (time <= times[i]) return Mathf.Lerp(values[i - 1], values[i], (time - times[i - 1]) / (times[i] - times[i - 1]));
            return values[values.Length - 1];
        }
    }
}
