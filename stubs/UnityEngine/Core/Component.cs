// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour, with coroutines and
// Invoke; the messages themselves are called by the world (UnityEngine.StandIn).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine {

    public class Component : Object {
        GameObject owner;

        internal virtual void Attach(GameObject go) { owner = go; }

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string t) => owner.CompareTag(t);

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public Component GetComponent(string type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public Component[] GetComponents(Type type) => owner.GetComponents(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => owner.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => owner.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => owner.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => owner.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => owner.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => owner.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.BroadcastMessage(methodName, value, options);

        internal override void DestroyNow() {
            if (destroyed || owner == null) { destroyed = true; return; }
            // Destroying the Transform here destroys its whole GameObject, whereas Unity refuses
            // to destroy a Transform component and logs an error instead.
            if (this is Transform) { owner.DestroyNow(); return; }
            World.TearDown(this, owner.activeInHierarchy);
            destroyed = true;
            owner.ComponentList.Remove(this);
        }

        // Engine components copy their own state; project scripts copy their serialized fields.
        internal virtual Component CloneComponent() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component {
        bool enabledFlag = true;
        public bool enabled {
            get => enabledFlag;
            set {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (gameObject != null && gameObject.activeInHierarchy) World.EnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled => enabledFlag && gameObject != null && gameObject.activeInHierarchy;
        internal void SetEnabledQuiet(bool value) { enabledFlag = value; }
    }

    public class MonoBehaviour : Behaviour {
        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal readonly List<InvokeEntry> Invokes = new List<InvokeEntry>();
        internal bool awoken, started, startQueued;

        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy) {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value) {
            var m = Messages.Find(GetType(), methodName);
            if (m == null) throw new MissingMethodException(GetType().Name, methodName);
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            var co = StartCoroutine(routine);
            if (co != null) co.methodName = methodName;
            return co;
        }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopCoroutine(IEnumerator routine) {
            foreach (Coroutine c in Coroutines.ToArray()) if (c.Root == routine) c.Stop();
        }
        public void StopCoroutine(string methodName) {
            foreach (Coroutine c in Coroutines.ToArray()) if (c.methodName == methodName) c.Stop();
        }
        public void StopAllCoroutines() {
            foreach (Coroutine c in Coroutines.ToArray()) c.Stop();
        }

        public void Invoke(string methodName, float time) => Invokes.Add(new InvokeEntry(methodName, Time.time + time, -1f));
        /// <summary>
        /// The repeat rate is not checked here, so a rate of zero or below is stored as given;
        /// Unity rejects such a rate with an exception.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Invokes.Add(new InvokeEntry(methodName, Time.time + time, repeatRate));
        public void CancelInvoke() => Invokes.Clear();
        public void CancelInvoke(string methodName) => Invokes.RemoveAll(i => i.method == methodName);
        public bool IsInvoking() => Invokes.Count > 0;
        public bool IsInvoking(string methodName) => Invokes.Exists(i => i.method == methodName);

        public static void print(object message) => Debug.Log(message);

        internal override Component CloneComponent() => ObjectCloner.CloneScript(this);
    }

    internal sealed class InvokeEntry {
        public readonly string method;
        public float due;
        public readonly float repeat;
        public InvokeEntry(string method, float due, float repeat) { this.method = method; this.due = due; this.repeat = repeat; }
    }
}
