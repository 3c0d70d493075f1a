// Stand-in for the Unity engine: Object, the base of every engine object, with Unity's
// "destroyed equals null" comparison, Instantiate, Destroy and the Find helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine {

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

    public class Object {
        static int nextInstanceID = 1;
        int instanceID = nextInstanceID++;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceID;
        public override int GetHashCode() => instanceID;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        /// <summary>
        /// Unlike Unity, which prints the type with its namespace (for example "Cube
        /// (UnityEngine.GameObject)"), this stub prints only the short type name ("Cube
        /// (GameObject)").
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b) {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) {
            if (IsNull(obj)) return;
            World.ScheduleDestroy(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj) {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }
        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.MoveToScene(SceneManagement.Scene.DontDestroyOnLoadScene);
        }

        internal virtual void DestroyNow() { destroyed = true; }

        // ---- Instantiate ----
        // Clones the object; a GameObject or Component clones its whole tree, and references
        // inside the tree point at the clones.
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => Clone(original, parent, worldPositionStays, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation) {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null) {
                Object copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject clone = ObjectCloner.CloneTree(sourceGo);
            clone.name = sourceGo.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) {
                t.SetParent(parent, worldPositionStays);
            }
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            clone.ActivateClone();
            if (original is GameObject) return clone;
            int index = Array.IndexOf(sourceGo.GetComponents<Component>(), (Component)original);
            return clone.GetComponents<Component>()[index];
        }

        // Non-GameObject objects (materials, meshes, assets) are copied member by member.
        internal virtual Object CloneObject() {
            // MemberwiseClone is shallow, so a list or array field stays shared between the
            // original and the copy. Unity's Instantiate copies serialized fields by value
            // instead.
            Object copy = (Object)MemberwiseClone();
            copy.AssignNewID();
            return copy;
        }
        internal void AssignNewID() => instanceID = nextInstanceID++;

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        /// <summary>
        /// Only GameObjects in the world and their components are searched here. Unity also returns
        /// loaded objects of other kinds, such as ScriptableObject instances.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type) {
            var found = new List<Object>();
            foreach (GameObject go in World.GameObjects) {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.ComponentList)
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            return found.ToArray();
        }
    }
}
