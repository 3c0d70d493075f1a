// Stand-in for the Unity engine: GameObject, a named, taggable holder of components that can be
// switched on and off and lives in a scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine {

    public sealed class GameObject : Object {
        internal readonly List<Component> ComponentList = new List<Component>();
        bool activeSelfFlag = true;
        internal Scene sceneRef;

        public Transform transform { get; private set; }
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
        /// in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Scene scene => sceneRef;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components) : this(name, true) {
            foreach (Type t in components) AddComponent(t);
        }

        // Registers the object; a clone is built inactive and activated once complete.
        internal GameObject(string name, bool addTransform, Type transformType = null) {
            this.name = name;
            sceneRef = SceneManager.GetActiveScene();
            World.Register(this);
            if (addTransform) {
                transform = (Transform)Activator.CreateInstance(transformType ?? typeof(Transform), true);
                transform.Attach(this);
                ComponentList.Add(transform);
            }
        }
        internal void SetTransform(Transform t) { transform = t; }

        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeSelfFlag && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }
        [Obsolete("Use activeSelf or activeInHierarchy.")]
        public bool active => activeInHierarchy;

        public void SetActive(bool value) {
            if (activeSelfFlag == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive) World.PropagateActivation(this, isActive);
        }

        internal void ActivateClone() {
            if (activeInHierarchy) World.PropagateActivation(this, true);
        }
        internal void SetActiveQuiet(bool value) { activeSelfFlag = value; }

        internal void MoveToScene(Scene s) {
            sceneRef = s;
            foreach (Transform child in transform) child.gameObject.MoveToScene(s);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) {
            if (typeof(Transform).IsAssignableFrom(type)) {
                if (type == transform.GetType()) return transform;
                // A RectTransform replaces the plain Transform.
                var rt = (Transform)Activator.CreateInstance(type, true);
                rt.TakeOver(transform);
                ComponentList[ComponentList.IndexOf(transform)] = rt;
                transform = rt;
                return rt;
            }
            foreach (var req in type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            ComponentList.Add(c);
            World.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => ComponentList.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public Component GetComponent(string type) => ComponentList.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
        public T[] GetComponents<T>() => ComponentList.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => ComponentList.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            Descendants(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Descendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            Descendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public T GetComponentInParent<T>() => (T)(object)Ancestors().Where(g => g.activeInHierarchy).Select(g => g.GetComponent(typeof(T))).FirstOrDefault(c => c != null);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) =>
            Ancestors().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        // Depth first, this object first; inactive branches only when asked.
        internal IEnumerable<GameObject> Descendants(bool includeInactive) {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform)
                foreach (GameObject g in child.gameObject.Descendants(includeInactive)) yield return g;
        }
        IEnumerable<GameObject> Ancestors() {
            for (Transform t = transform; t != null; t = t.parent) yield return t.gameObject;
        }

        public bool CompareTag(string t) => tag == t;

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            bool received = false;
            foreach (Component c in ComponentList.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) received |= Messages.Send(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            // The options are ignored and every object gets DontRequireReceiver, so no error is
            // logged when nothing receives the message; with RequireReceiver, Unity logs an error
            // in that case.
            foreach (GameObject g in Descendants(false).ToArray()) g.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        // ---- find ----
        public static GameObject Find(string name) {
            if (name.Contains('/')) {
                string[] parts = name.TrimStart('/').Split('/', 2);
                foreach (GameObject root in World.GameObjects.Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == parts[0])) {
                    Transform t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return World.GameObjects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined simply gives null here, and an empty array below, whereas
        /// Unity throws a UnityException for a tag the project does not define.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => World.GameObjects.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => World.GameObjects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        internal override void DestroyNow() {
            if (destroyed) return;
            foreach (Transform child in transform.Cast<Transform>().ToArray()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (Component c in ComponentList.ToArray().Reverse()) World.TearDown(c, wasActive);
            destroyed = true;
            foreach (Component c in ComponentList) c.destroyed = true;
            transform.SetParent(null, false);
            World.Unregister(this);
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
