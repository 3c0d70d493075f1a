// Stand-in for DOTween (DG.Tweening): tweens, tweeners and sequences that interpolate over frames,
// with eases, delay, loops, callbacks and kill.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core {
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening {
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>
    /// Holds only some of DOTween's eases. The library also has others, such as InBack, OutBounce
    /// and InOutElastic, which cannot be named here.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, OutCubic, InOutCubic, OutBack, InCirc }
    /// <summary>
    /// DOTween also has LoopType.Incremental, which this stub lacks.
    /// </summary>
    public enum LoopType { Restart, Yoyo }
    /// <summary>
    /// DOTween also has RotateMode.WorldAxisAdd, which this stub lacks.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }

    public abstract class Tween {
        internal object target;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        internal TweenCallback onComplete, onUpdate;
        internal bool active = true, started, completed;
        internal Sequence parent;
        float elapsed;

        internal abstract float Duration { get; }
        internal float FullDuration => delay + (loops < 0 ? float.PositiveInfinity : Duration * loops);

        internal virtual void Startup() { }
        // Sets the values for position p (0..1) of the given loop.
        internal abstract void Evaluate(int loop, float p);
        internal virtual void Rewind() { completed = false; }

        // A root tween: the runner moves it on by the frame's time.
        internal void Tick(float deltaTime) {
            elapsed += deltaTime;
            SeekTo(elapsed);
            if (completed) Kill(false);
        }

        // Moves to `time` since the tween was placed, its delay included.
        internal void SeekTo(float time) {
            if (!active || completed || time < delay) return;
            if (!started) { started = true; Startup(); }
            float t = time - delay, duration = Duration;
            bool done = loops >= 0 && (duration <= 0f || t >= duration * loops);
            int loop;
            float p;
            if (done) { loop = Math.Max(loops - 1, 0); p = 1f; }
            else if (duration <= 0f) { loop = 0; p = 1f; }
            else { loop = (int)(t / duration); p = (t - loop * duration) / duration; }
            Evaluate(loop, p);
            if (!active) return;
            onUpdate?.Invoke();
            if (done && active) {
                completed = true;
                onComplete?.Invoke();
            }
        }

        internal float Eased(float x) => easeCurve != null ? easeCurve.Evaluate(x) : EaseFunctions.Evaluate(ease, x);

        internal void Kill(bool complete) {
            if (!active) return;
            if (complete && loops >= 0 && !completed) SeekTo(FullDuration);
            active = false;
            OnKilled();
            TweenManager.Remove(this);
        }

        internal virtual void OnKilled() { }
    }

    public abstract class Tweener : Tween { }

    // A tweener over any value: `evaluate` gives the value from the start, the end and the eased position.
    internal sealed class ValueTweener<T> : Tweener {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly T end;
        readonly Func<T, T, float, T> evaluate;
        readonly float duration;
        T start;

        internal ValueTweener(object target, Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> evaluate) {
            this.target = target; this.getter = getter; this.setter = setter; this.end = end;
            this.duration = duration; this.evaluate = evaluate;
            TweenManager.Add(this);
        }

        internal override float Duration => duration;

        internal override void Startup() => start = getter();

        internal override void Evaluate(int loop, float p) {
            // A tween whose target was destroyed stops.
            if (target is UnityEngine.Object o && !o) { Kill(false); return; }
            float x = loopType == LoopType.Yoyo && loop % 2 == 1 ? 1f - p : p;
            setter(evaluate(start, end, Eased(x)));
        }

        internal override void Rewind() {
            base.Rewind();
            if (started) setter(evaluate(start, end, Eased(0f)));
        }
    }

    public sealed class Sequence : Tween {
        sealed class Item { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
        readonly List<Item> items = new List<Item>();
        int currentLoop = -1;

        internal Sequence() { ease = Ease.Linear; TweenManager.Add(this); }

        internal override float Duration {
            get {
                float d = 0f;
                foreach (Item i in items) d = Math.Max(d, i.at + (i.tween != null ? i.tween.FullDuration : 0f));
                return d;
            }
        }

        public Sequence Insert(float atPosition, Tween t) {
            TweenManager.Remove(t);
            t.parent = this;
            items.Add(new Item { at = atPosition, tween = t });
            return this;
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback) {
            items.Add(new Item { at = atPosition, callback = callback });
            return this;
        }

        // Sequences loop by restarting: the previous loop is played to its end, then everything rewinds.
        internal override void Evaluate(int loop, float p) {
            // The sequence's loopType is never read, so a sequence set to Yoyo restarts each loop
            // as with Restart. DOTween instead plays the odd loops of a Yoyo sequence backwards.
            float duration = Duration;
            if (loop != currentLoop) {
                if (currentLoop >= 0) {
                    Seek(duration);
                    foreach (Item i in items) { i.fired = false; i.tween?.Rewind(); }
                }
                currentLoop = loop;
            }
            Seek(p * duration);
        }

        void Seek(float time) {
            foreach (Item i in items.ToArray()) {
                if (!active) return;
                if (time < i.at) continue;
                if (i.tween != null) i.tween.SeekTo(time - i.at);
                else if (!i.fired) { i.fired = true; i.callback?.Invoke(); }
            }
        }

        internal override void Rewind() {
            base.Rewind();
            currentLoop = -1;
            foreach (Item i in items) { i.fired = false; i.tween?.Rewind(); }
        }

        internal override void OnKilled() {
            foreach (Item i in items) if (i.tween != null) i.tween.active = false;
        }
    }

    internal static class EaseFunctions {
        internal static float Evaluate(Ease ease, float x) {
            switch (ease) {
                case Ease.InSine: return 1f - Mathf.Cos(x * Mathf.PI / 2f);
                case Ease.OutSine: return Mathf.Sin(x * Mathf.PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * x) - 1f) / 2f;
                case Ease.InQuad: return x * x;
                case Ease.OutQuad: return 1f - (1f - x) * (1f - x);
                case Ease.InOutQuad: return x < 0.5f ? 2f * x * x : 1f - (2f - 2f * x) * (2f - 2f * x) / 2f;
                case Ease.OutCubic: return 1f - (1f - x) * (1f - x) * (1f - x);
                case Ease.InOutCubic: return x < 0.5f ? 4f * x * x * x : 1f - (2f - 2f * x) * (2f - 2f * x) * (2f - 2f * x) / 2f;
                case Ease.OutBack: {
                    const float s = 1.70158f;
                    float u = x - 1f;
                    return 1f + (s + 1f) * u * u * u + s * u * u;
                }
                case Ease.InCirc: return 1f - Mathf.Sqrt(1f - x * x);
                default: return x;
            }
        }
    }

    // Holds the live root tweens and runs them from a hidden behaviour, created on demand.
    internal static class TweenManager {
        static readonly List<Tween> tweens = new List<Tween>();
        static TweenRunner runner;

        static TweenManager() {
            UnityEngine.StandIn.World.ResetStatics += () => { tweens.Clear(); runner = null; };
        }

        internal static void Add(Tween t) {
            tweens.Add(t);
            if (runner) return;
            var go = new GameObject("[DOTween]") { hideFlags = HideFlags.HideAndDontSave };
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<TweenRunner>();
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        internal static void Update(float deltaTime) {
            foreach (Tween t in tweens.ToArray()) {
                if (!t.active || t.parent != null) continue;
                try {
                    t.Tick(deltaTime);
                } catch (Exception e) {
                    Debug.LogException(e);
                    t.Kill(false);
                }
            }
        }

        /// <summary>
        /// DOTween's Rewind rewinds and pauses. This stub sets started tweens back to their start
        /// values but neither pauses them nor resets their elapsed time, so a root tween's next
        /// Tick seeks on from where it was. DORewind also does not pass its includeDelay argument
        /// on.
        /// </summary>
        internal static int Rewind(object target) {
            int count = 0;
            foreach (Tween t in tweens.ToArray())
                if (t.active && ReferenceEquals(t.target, target)) { t.Rewind(); count++; }
            return count;
        }

        internal static int Kill(object target, bool complete) {
            int count = 0;
            foreach (Tween t in tweens.ToArray())
                if (t.active && ReferenceEquals(t.target, target)) { t.Kill(complete); count++; }
            return count;
        }
    }

    internal sealed class TweenRunner : MonoBehaviour {
        void Update() => TweenManager.Update(Time.deltaTime);
    }
}
