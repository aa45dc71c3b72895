// Stand-in for DOTween (DG.Tweening): a tween reaches its end value at once and calls its callbacks; nothing animates.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InBack,
        OutElastic,
    }

    public class Tween
    {
        public bool isPlaying;
        public bool isComplete = true;
        public float delay;
        public int loops = 1;
        public Ease ease;

        /// <summary>
        /// The complete argument is ignored, so Kill(true) only stops the tween, whereas DOTween
        /// first completes it and fires its callbacks.
        /// </summary>
        public void Kill(bool complete = false)
        {
            isPlaying = false;
        }

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Restart(bool includeDelay = true, float changeDelayTo = -1)
        {
            isPlaying = true;
        }

        /// <summary>
        /// isComplete starts true and nothing here clears it, so this wait ends at once, whereas in
        /// DOTween it lasts until the tween completes or is killed.
        /// </summary>
        public CustomYieldInstruction WaitForCompletion()
        {
            return new TweenCompletion(this);
        }

        class TweenCompletion : CustomYieldInstruction
        {
            readonly Tween tween;

            public TweenCompletion(Tween t)
            {
                tween = t;
            }

            public override bool keepWaiting
            {
                get { return !tween.isComplete; }
            }
        }
    }

    public class Tweener : Tween
    {
    }

    public class Sequence : Tween
    {
        /// <summary>
        /// The tween passed in is dropped, unlike DOTween, which adds it at the sequence's end.
        /// </summary>
        public Sequence Append(Tween t)
        {
            return this;
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            target.position = endValue;
            return new Tweener();
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            target.localPosition = endValue;
            return new Tweener();
        }

        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            target.localPosition = endValue;
            return new Sequence();
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            target.localScale = new Vector3(endValue, endValue, endValue);
            return new Tweener();
        }

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            target.orthographicSize = endValue;
            return new Tweener();
        }

        // A shake ends where it started.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            return new Tweener();
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            return new Tweener();
        }
    }
}
