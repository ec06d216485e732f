// Stand-in for DOTween (DG.Tweening): the tweens that the game's scripts start. Each runs on the
// engine stand-in's frame loop over its duration from the value it finds when it starts, sets
// the end value and then calls OnComplete. A tween whose target is gone stops.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        static readonly List<Tween> running = new List<Tween>();

        readonly UnityEngine.Object target;
        readonly float duration;
        readonly Action<float> start;
        readonly Action<float> apply;
        float elapsed = -1f;
        internal TweenCallback onComplete;

        internal Tween(UnityEngine.Object target, float duration, Action<float> start, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.start = start;
            this.apply = apply;
            running.Add(this);
        }

        /// <summary>Steps every running tween; a negative step drops them all.</summary>
        internal static void UpdateAll(float deltaTime)
        {
            if (deltaTime < 0f)
            {
                running.Clear();
                return;
            }
            foreach (Tween tween in running.ToArray())
            {
                if (tween.target == null)
                {
                    running.Remove(tween);
                    continue;
                }
                if (tween.elapsed < 0f)
                {
                    tween.start(0f);
                    tween.elapsed = 0f;
                }
                tween.elapsed += deltaTime;
                // Progress here is linear, while DOTween's default ease is OutQuad, so in-between
                // values differ from the real library's, though the end value is the same.
                float t = tween.duration <= 0f ? 1f : Mathf.Clamp01(tween.elapsed / tween.duration);
                tween.apply(t);
                if (t < 1f) continue;
                running.Remove(tween);
                if (tween.onComplete != null) tween.onComplete();
            }
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(UnityEngine.Object target, float duration, Action<float> start, Action<float> apply)
            : base(target, duration, start, apply)
        {
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.localScale;
            return new Tweener(target, duration, t => from = target.localScale,
                t => target.localScale = new Vector3(Lerp(from.x, endValue.x, t), Lerp(from.y, endValue.y, t), Lerp(from.z, endValue.z, t)));
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            float from = target.localScale.y;
            return new Tweener(target, duration, t => from = target.localScale.y,
                t => target.localScale = new Vector3(target.localScale.x, Lerp(from, endValue, t), target.localScale.z));
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 from = target.anchoredPosition;
            return new Tweener(target, duration, t => from = target.anchoredPosition, t =>
            {
                Vector2 position = new Vector2(Lerp(from.x, endValue.x, t), Lerp(from.y, endValue.y, t));
                target.anchoredPosition = snapping ? new Vector2((float)Math.Round(position.x), (float)Math.Round(position.y)) : position;
            });
        }

        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 from = new Vector2(target.preferredWidth, target.preferredHeight);
            return new Tweener(target, duration, t => from = new Vector2(target.preferredWidth, target.preferredHeight), t =>
            {
                target.preferredWidth = Lerp(from.x, endValue.x, t);
                target.preferredHeight = Lerp(from.y, endValue.y, t);
            });
        }
    }
}
