// Stand-in for the Unity engine: the world that holds every GameObject and calls the scripts'
// messages (Awake, OnEnable, Start, Update, ...) as the engine's player loop does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn {

    internal static class World {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<(Object target, float due)> pendingDestroy = new List<(Object, float)>();

        // Hooks for the other stand-ins: the end of each frame, the audio pass, and Reset.
        internal static event Action FrameEnded;
        internal static event Action<float> AudioPass;
        internal static event Action ResetStatics;

        internal static void Register(GameObject go) => GameObjects.Add(go);
        internal static void Unregister(GameObject go) => GameObjects.Remove(go);

        internal static void ScheduleDestroy(Object target, float due) => pendingDestroy.Add((target, due));

        internal static void ComponentAdded(Component c) {
            if (!(c is MonoBehaviour mb)) return;
            Behaviours.Add(mb);
            if (mb.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb) {
            if (!mb.awoken) {
                mb.awoken = true;
                Messages.Call(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnEnable");
        }

        // The object's active state in the hierarchy changed: wake or put to sleep every script
        // under it that follows it.
        internal static void PropagateActivation(GameObject go, bool active) {
            foreach (Component c in go.ComponentList.ToArray()) {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (!Behaviours.Contains(mb)) Behaviours.Add(mb);
                if (active) Wake(mb);
                else {
                    if (mb.enabled && mb.awoken) Messages.Call(mb, "OnDisable");
                    foreach (Coroutine co in mb.Coroutines.ToArray()) co.Stop();
                }
            }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) PropagateActivation(child.gameObject, active);
        }

        internal static void EnabledChanged(Behaviour b, bool enabled) {
            if (!(b is MonoBehaviour mb)) return;
            // Enabling a script calls Awake through Wake if it has not run yet, even while its
            // GameObject is inactive. The engine waits for the object to become active before
            // calling Awake; in both cases OnEnable waits for an active object.
            if (enabled) Wake(mb);
            else if (mb.awoken) Messages.Call(mb, "OnDisable");
        }

        internal static void TearDown(Component c, bool wasActive) {
            if (!(c is MonoBehaviour mb)) return;
            if (mb.awoken) {
                if (wasActive && mb.enabled) Messages.Call(mb, "OnDisable");
                Messages.Call(mb, "OnDestroy");
            }
            foreach (Coroutine co in mb.Coroutines.ToArray()) co.Stop();
            mb.Invokes.Clear();
            Behaviours.Remove(mb);
        }

        static IEnumerable<MonoBehaviour> Running() =>
            Behaviours.ToArray().Where(b => !b.destroyed && b.isActiveAndEnabled);

        internal static void RunStarts() {
            bool any = true;
            while (any) {
                any = false;
                foreach (MonoBehaviour mb in Running().Where(b => !b.started && b.awoken)) {
                    if (mb.started || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    any = true;
                    object result = Messages.Call(mb, "Start");
                    if (result is IEnumerator routine && mb.isActiveAndEnabled) mb.StartCoroutine(routine);
                }
            }
        }

        internal static void RunMessage(string message) {
            foreach (MonoBehaviour mb in Running()) if (mb.started) Messages.Call(mb, message);
        }

        internal static void RunCoroutines(bool endOfFrame) {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                foreach (Coroutine co in mb.Coroutines.ToArray()) co.Tick(endOfFrame);
        }

        internal static void RunInvokes() {
            foreach (MonoBehaviour mb in Behaviours.ToArray()) {
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                foreach (InvokeEntry entry in mb.Invokes.ToArray()) {
                    if (Time.time < entry.due || !mb.Invokes.Contains(entry)) continue;
                    if (entry.repeat > 0f) entry.due += entry.repeat; else mb.Invokes.Remove(entry);
                    Messages.Call(mb, entry.method);
                }
            }
        }

        internal static void RunAudio(float deltaTime) => AudioPass?.Invoke(deltaTime);

        internal static void RunDestroys() {
            foreach (var entry in pendingDestroy.ToArray()) {
                if (entry.due > Time.time) continue;
                pendingDestroy.Remove(entry);
                if (entry.target) entry.target.DestroyNow();
            }
        }

        internal static void EndFrame() => FrameEnded?.Invoke();

        internal static void Clear() {
            foreach (GameObject go in GameObjects.ToArray()) if (go && go.transform.parent == null) go.DestroyNow();
            GameObjects.Clear();
            Behaviours.Clear();
            pendingDestroy.Clear();
            ResetStatics?.Invoke();
        }
    }

    // Finds and calls the scripts' messages by reflection, private ones too.
    internal static class Messages {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name) {
            if (cache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            cache[(type, name)] = m;
            return m;
        }

        internal static object Call(MonoBehaviour mb, string name) {
            MethodInfo m = Find(mb.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return null;
            return Invoke(mb, m, null);
        }

        internal static bool Send(MonoBehaviour mb, string name, object value) {
            MethodInfo m = Find(mb.GetType(), name);
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            object result = Invoke(mb, m, args);
            if (result is IEnumerator routine) mb.StartCoroutine(routine);
            return true;
        }

        internal static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args) {
            try {
                return m.Invoke(mb, args);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }
}
