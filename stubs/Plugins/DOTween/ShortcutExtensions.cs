// Stand-in for DOTween (DG.Tweening): the shortcut tweens on Transform, UI graphics and any component.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {

    public static partial class ShortcutExtensions {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            new ValueTweener<Vector3>(target, () => target.position, v => target.position = snapping ? Snap(v) : v, endValue, duration, Lerp.Vector);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.position.y, v => { Vector3 p = target.position; p.y = v; target.position = p; }, endValue, duration, Lerp.Float);

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.position.z, v => { Vector3 p = target.position; p.z = v; target.position = p; }, endValue, duration, Lerp.Float);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            new ValueTweener<Vector3>(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Lerp.Vector);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.localPosition.x, v => { Vector3 p = target.localPosition; p.x = v; target.localPosition = p; }, endValue, duration, Lerp.Float);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.localPosition.y, v => { Vector3 p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration, Lerp.Float);

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.localPosition.z, v => { Vector3 p = target.localPosition; p.z = v; target.localPosition = p; }, endValue, duration, Lerp.Float);

        // Moves by an amount, adding only its own change each frame, so that several can run together.
        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration) {
            Vector3 applied = Vector3.zero;
            return new ValueTweener<Vector3>(target, () => Vector3.zero, v => { target.localPosition += v - applied; applied = v; }, byValue, duration, Lerp.Vector);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp.Vector);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);

        // Fast takes the shortest way to the end rotation; FastBeyond360 turns the Euler angles
        // through the whole difference; LocalAxisAdd turns by the value about the local axes.
        static Tweener Rotate(Transform target, System.Func<Quaternion> get, System.Action<Quaternion> set, Vector3 endValue, float duration, RotateMode mode) {
            switch (mode) {
                case RotateMode.FastBeyond360:
                    return new ValueTweener<Vector3>(target, () => get().eulerAngles, v => set(Quaternion.Euler(v)), endValue, duration, Lerp.Vector);
                case RotateMode.LocalAxisAdd:
                    return new ValueTweener<Quaternion>(target, get, set, Quaternion.identity, duration, (s, e, t) => s * Quaternion.Euler(endValue * t));
                default:
                    return new ValueTweener<Quaternion>(target, get, set, Quaternion.Euler(endValue), duration, (s, e, t) => Power(e * Quaternion.Inverse(s), t) * s);
            }
        }

        // The rotation q taken t times about its own axis, the short way round.
        static Quaternion Power(Quaternion q, float t) {
            if (q.w < 0f) q = new Quaternion(-q.x, -q.y, -q.z, -q.w);
            float angle = 2f * Mathf.Acos(Mathf.Clamp(q.w, -1f, 1f));
            if (angle < 1e-6f) return Quaternion.identity;
            return Quaternion.AngleAxis(angle * t * Mathf.Rad2Deg, new Vector3(q.x, q.y, q.z));
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v, punch, duration,
                (s, e, t) => s + e * Punch(t, vibrato, elasticity)).SetEase(Ease.Linear);

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            new ValueTweener<Vector3>(target, () => target.localEulerAngles, v => target.localEulerAngles = v, punch, duration,
                (s, e, t) => s + e * Punch(t, vibrato, elasticity)).SetEase(Ease.Linear);

        // A swing out to the punch and back, `vibrato` half swings fading to rest; each swing back
        // goes past the start by `elasticity` of the one before.
        static float Punch(float t, int vibrato, float elasticity) {
            if (t <= 0f || t >= 1f) return 0f;
            float s = t * Mathf.Max(1, vibrato);
            float swing = Mathf.Sin(s * Mathf.PI) * (1f - t);
            return ((int)s % 2 == 1) ? swing * Mathf.Clamp01(elasticity) : swing;
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            new ValueTweener<Color>(target, () => target.color, c => target.color = c, endValue, duration, Lerp.Color);

        public static int DOKill(this Component target, bool complete = false) => TweenManager.Kill(target, complete);

        // Sends the target's tweens back to their start values.
        public static int DORewind(this Component target, bool includeDelay = true) => TweenManager.Rewind(target);

        static Vector3 Snap(Vector3 v) => new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
    }
}
