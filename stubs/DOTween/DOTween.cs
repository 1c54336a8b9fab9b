// Stand-in for DOTween (an outside tweening library): tweens advanced by the player loop, with their callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, OutQuad }

    public class Tween
    {
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve curve;
        internal Func<bool> targetAlive;
        internal Action<float> apply;
        internal Action start;
        internal TweenCallback onComplete;
        internal bool started;

        /// <summary>Moves the tween on by dt; true while it still runs.</summary>
        internal bool Advance(float dt)
        {
            if (!targetAlive()) return false;
            if (!started)
            {
                started = true;
                start?.Invoke();
            }
            elapsed += dt;
            float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
            apply(curve != null ? curve.Evaluate(t) : ease == Ease.Linear ? t : -t * (t - 2f));
            if (t < 1f) return true;
            onComplete?.Invoke();
            return false;
        }
    }

    public class Tweener : Tween { }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        /// <summary>Eases along the curve (time and value from 0 to 1).</summary>
        public static T SetEase<T>(this T tween, AnimationCurve curve) where T : Tween
        {
            tween.curve = curve;
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Moves the transform to the world position over the duration.</summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return Run(target, duration, () => from = target.position, t => target.position = Vector3.LerpUnclamped(from, endValue, t));
        }

        /// <summary>Moves the transform to the local position over the duration.</summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return Run(target, duration, () => from = target.localPosition, t => target.localPosition = Vector3.LerpUnclamped(from, endValue, t));
        }

        /// <summary>Turns the transform to the euler angles over the duration.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return Run(target, duration, () => from = target.eulerAngles, t => target.eulerAngles = Vector3.LerpUnclamped(from, endValue, t));
        }

        static Tweener Run(UnityEngine.Object target, float duration, Action start, Action<float> apply)
        {
            var tween = new Tweener { duration = duration, targetAlive = () => target, start = start, apply = apply };
            DOTweenRunner.Add(tween);
            return tween;
        }
    }

    /// <summary>The player-loop object that advances every running tween.</summary>
    internal class DOTweenRunner : MonoBehaviour
    {
        static DOTweenRunner s_instance;
        readonly List<Tween> m_tweens = new List<Tween>();

        internal static void Add(Tween tween)
        {
            if (s_instance == null)
            {
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<DOTweenRunner>();
            }
            s_instance.m_tweens.Add(tween);
        }

        void Update()
        {
            foreach (Tween tween in m_tweens.ToArray())
                if (!tween.Advance(Time.deltaTime)) m_tweens.Remove(tween);
        }
    }
}
