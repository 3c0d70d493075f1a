// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;

namespace UnityEngine {

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction {
        internal bool done;
        public bool isDone => done;
        /// <summary>
        /// Progress jumps straight from 0 to 1 at completion, while Unity reports values in
        /// between; allowSceneActivation and priority are only stored in this class.
        /// </summary>
        public float progress => done ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal virtual void Complete() {
            done = true;
            completed?.Invoke(this);
        }
    }

    // A running coroutine: the routine, what it waits on, and the behaviour that owns it.
    public sealed class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator Root;
        internal string methodName;
        internal bool finished;
        object waitingOn;
        float waitUntil;
        int lastFrame = -1;
        readonly Coroutine parent;

        Coroutine(MonoBehaviour owner, IEnumerator routine, Coroutine parent) {
            this.owner = owner; Root = routine; this.parent = parent;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, Coroutine parent) {
            var co = new Coroutine(owner, routine, parent);
            owner.Coroutines.Add(co);
            co.Advance();
            return co;
        }

        internal void Stop() {
            finished = true;
            owner.Coroutines.Remove(this);
        }

        // Resumes the routine if what it waits on is over; `endOfFrame` is true only in the
        // end-of-frame pass.
        internal void Tick(bool endOfFrame) {
            if (finished) return;
            if (waitingOn is WaitForEndOfFrame != endOfFrame) return;
            if (!endOfFrame && lastFrame == Time.frameCount) return;
            if (!Ready()) return;
            Advance();
        }

        bool Ready() {
            switch (waitingOn) {
                case null: return true;
                case WaitForSeconds _: return Time.time >= waitUntil;
                case Coroutine child: return child.finished;
                case IEnumerator custom when custom is CustomYieldInstruction: return !custom.MoveNext();
                case AsyncOperation op: return op.isDone;
                // WaitForFixedUpdate falls into this case and resumes on the next frame's ordinary
                // pass, whereas Unity resumes it after the next physics step.
                default: return true;
            }
        }

        void Advance() {
            lastFrame = Time.frameCount;
            bool more;
            try {
                more = Root.MoveNext();
            } catch (Exception e) {
                Stop();
                Debug.LogException(e);
                return;
            }
            if (!more) { Stop(); return; }
            waitingOn = Root.Current;
            switch (waitingOn) {
                case WaitForSeconds w: waitUntil = Time.time + w.seconds; break;
                case CustomYieldInstruction c: if (!c.keepWaiting) waitingOn = null; break;
                case IEnumerator nested: waitingOn = Start(owner, nested, this); break;
            }
        }
    }
}
