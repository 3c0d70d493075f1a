// Stand-in for DOTween (DG.Tweening): the static entry points and the settings chained on tweens.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening {

    public static class DOTween {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            new ValueTweener<float>(null, () => getter(), v => setter(v), endValue, duration, Lerp.Float);

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            new ValueTweener<Color>(null, () => getter(), v => setter(v), endValue, duration, Lerp.Color);

        // The virtual form: from a start value, with no getter.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            new ValueTweener<float>(null, () => startValue, v => setter(v), endValue, duration, Lerp.Float);

        public static Sequence Sequence() => new Sequence();

        /// <summary>
        /// This stub matches only a tween's target, while DOTween's Kill also matches tweens whose
        /// id equals the object.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false) => TweenManager.Kill(targetOrId, complete);
    }

    public static class DOVirtual {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) {
            float value = from;
            Tweener t = DOTween.To(v => value = v, from, to, duration);
            t.onUpdate = () => onVirtualUpdate(value);
            return t;
        }

        public static Tween DelayedCall(float delay, TweenCallback callback) =>
            new Sequence().InsertCallback(delay, callback);
    }

    public static class TweenSettingsExtensions {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.easeCurve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.easeCurve = animCurve; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
    }

    public static class TweenExtensions {
        // Safe on a null tween, as callers kill tweens that may not have been made yet.
        public static void Kill(this Tween t, bool complete = false) => t?.Kill(complete);
    }

    // Unclamped interpolations, so that eases that overshoot (OutBack) go past the end.
    internal static class Lerp {
        internal static float Float(float a, float b, float t) => a + (b - a) * t;
        internal static Vector3 Vector(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        internal static Color Color(Color a, Color b, float t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
