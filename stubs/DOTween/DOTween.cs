// Stand-in for DOTween (an outside tweening library): tweens advanced by the player loop, with their callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, OutBack }

    public class Tween
    {
        internal float duration, elapsed;
        internal Ease ease;
        internal AnimationCurve curve;
        internal Func<bool> targetAlive;
        internal Action<float> apply;
        internal Action start;
        internal TweenCallback onComplete, onUpdate;
        internal bool started;
        internal float delay;

        /// <summary>Moves the tween on by dt; true while it still runs.</summary>
        internal bool Advance(float dt)
        {
            if (!targetAlive()) return false;
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f) return true;
                dt = -delay;
            }
            if (!started)
            {
                started = true;
                start?.Invoke();
            }
            elapsed += dt;
            float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
            apply(curve != null ? curve.Evaluate(t) : Eased(t));
            onUpdate?.Invoke();
            if (t < 1f) return true;
            onComplete?.Invoke();
            return false;
        }

        float Eased(float t)
        {
            switch (ease)
            {
                case Ease.OutBack: { const float c = 1.70158f; float u = t - 1f; return 1f + (c + 1f) * u * u * u + c * u * u; }
                default: return -t * (t - 2f);   // out quad, DOTween's default ease
            }
        }
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        /// <summary>Tweens a whole number from the getter's value to the end value, through the setter.</summary>
        public static Tweener To(Func<int> getter, Action<int> setter, int endValue, float duration)
        {
            int from = 0;
            var tween = new Tweener { duration = duration, targetAlive = () => true, start = () => from = getter(), apply = t => setter(Mathf.RoundToInt(from + (endValue - from) * t)) };
            DOTweenRunner.Add(tween);
            return tween;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        public static T OnUpdate<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onUpdate = action;
            return tween;
        }

        public static T SetDelay<T>(this T tween, float delay) where T : Tween
        {
            tween.delay = delay;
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

        /// <summary>Moves the transform to the world x over the duration.</summary>
        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            float from = 0f;
            return Run(target, duration, () => from = target.position.x, t => target.position = new Vector3(from + (endValue - from) * t, target.position.y, target.position.z));
        }

        /// <summary>Scales the transform to the local scale over the duration.</summary>
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return Run(target, duration, () => from = target.localScale, t => target.localScale = Vector3.LerpUnclamped(from, endValue, t));
        }

        /// <summary>Moves the UI transform to the anchored position over the duration.</summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            Vector2 from = Vector2.zero;
            return Run(target, duration, () => from = target.anchoredPosition, t => target.anchoredPosition = from + (endValue - from) * t);
        }

        /// <summary>Fades the group to the alpha over the duration.</summary>
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0f;
            return Run(target, duration, () => from = target.alpha, t => target.alpha = from + (endValue - from) * t);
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
