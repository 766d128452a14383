// Stand-in for DOTween (DG.Tweening): tweens of a transform's scale and a material colour, advanced
// each frame by a "[DOTween]" object as DOTween does, OnComplete called when a tween ends, DOKill by
// target.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float elapsed;
        internal Action<float> apply;
        internal TweenCallback onComplete;
    }

    public sealed class Tweener : Tween { }

    /// <summary>Advances the running tweens by the frame's delta time.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        private static DOTweenComponent runner;
        private readonly List<Tween> tweens = new List<Tween>();

        internal static Tweener Add(object target, float duration, Action<float> apply)
        {
            if (!runner)
            {
                runner = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            }
            var tween = new Tweener { target = target, duration = duration, apply = apply };
            runner.tweens.Add(tween);
            return tween;
        }

        internal static int Kill(object target, bool complete)
        {
            if (!runner)
            {
                return 0;
            }
            List<Tween> killed = runner.tweens.FindAll(t => t.target == target);
            runner.tweens.RemoveAll(t => t.target == target);
            foreach (Tween t in killed)
            {
                if (complete) Finish(t);
            }
            return killed.Count;
        }

        private static void Finish(Tween tween)
        {
            tween.apply(1f);
            tween.onComplete?.Invoke();
        }

        void Update()
        {
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tweens.Contains(tween)) continue;
                tween.elapsed += Time.deltaTime;
                if (tween.elapsed < tween.duration)
                {
                    // Progress here is linear (elapsed over duration), unlike DOTween, where
                    // tweens follow its default OutQuad ease.
                    tween.apply(tween.elapsed / tween.duration);
                    continue;
                }
                tweens.Remove(tween);
                Finish(tween);
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.localScale;
            return DOTweenComponent.Add(target, duration, t => target.localScale = Vector3.Lerp(start, endValue, t));
        }

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
        {
            Color start = target.GetColor(property);
            return DOTweenComponent.Add(target, duration, t => target.SetColor(property, Color.Lerp(start, endValue, t)));
        }

        /// <summary>Kills the tweens whose target is this component; complete runs them to their end first.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTweenComponent.Kill(target, complete);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }
}
