// Stand-in for the Unity engine: Instantiate's copy of a GameObject tree. Scripts get their
// serialized fields deep-copied, as the engine's serializer does; references to objects inside
// the tree point at their clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn {

    internal static class ObjectCloner {
        [ThreadStatic] static Dictionary<Object, Object> map;

        internal static GameObject CloneTree(GameObject source) {
            map = new Dictionary<Object, Object>();
            try {
                GameObject clone = Build(source, null);
                foreach (var pair in map.ToArray()) {
                    if (pair.Key is MonoBehaviour src) CopySerialized(src, pair.Value);
                    else if (pair.Key is Component && !(pair.Key is Transform)) Remap(pair.Value);
                }
                return clone;
            } finally {
                map = null;
            }
        }

        static GameObject Build(GameObject source, Transform parent) {
            var go = new GameObject(source.name, false) { tag = source.tag, layer = source.layer };
            go.SetActiveQuiet(source.activeSelf);
            map[source] = go;
            foreach (Component c in source.ComponentList) {
                if (c.destroyed) continue;
                Component copy = c.CloneComponent();
                copy.AssignNewID();
                copy.Attach(go);
                go.ComponentList.Add(copy);
                if (copy is Transform t) go.SetTransform(t);
                if (copy is MonoBehaviour mb) { mb.SetEnabledQuiet(((MonoBehaviour)c).enabled); World.Behaviours.Add(mb); }
                map[c] = copy;
            }
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Transform child in source.transform) Build(child.gameObject, go.transform);
            return go;
        }

        internal static Component CloneScript(MonoBehaviour source) =>
            (Component)Activator.CreateInstance(source.GetType(), true);

        static IEnumerable<FieldInfo> Fields(Type type, Type stop) {
            for (Type t = type; t != null && t != stop; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static bool Serialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        static void CopySerialized(MonoBehaviour source, Object target) {
            foreach (FieldInfo f in Fields(source.GetType(), typeof(MonoBehaviour)).Where(Serialized))
                if (TryCopy(f.GetValue(source), f.FieldType, out object value)) f.SetValue(target, value);
        }

        // An asset's copy (Instantiate of a ScriptableObject) gets its serialized fields deep-copied.
        internal static void CopyAsset(Object source, Object target) {
            map = new Dictionary<Object, Object> { [source] = target };
            try {
                foreach (FieldInfo f in Fields(source.GetType(), typeof(ScriptableObject)).Where(Serialized))
                    if (TryCopy(f.GetValue(source), f.FieldType, out object value)) f.SetValue(target, value);
            } finally {
                map = null;
            }
        }

        // Engine components are copied member by member; only their object references move.
        static void Remap(Object target) {
            foreach (FieldInfo f in Fields(target.GetType(), typeof(Component)))
                if (f.GetValue(target) is Object o && map.TryGetValue(o, out Object clone)) f.SetValue(target, clone);
        }

        static bool TryCopy(object value, Type type, out object copy) {
            copy = value;
            // A null value stays null in the clone. The engine's serializer gives a null field of
            // a serializable class, list or array an empty instance, so the engine's copy is never
            // null there.
            if (value == null) return true;
            if (value is Object o) { copy = map.TryGetValue(o, out Object c) ? c : o; return true; }
            Type vt = value.GetType();
            // Any value whose type is in the UnityEngine namespace is passed through as is.
            // Structs such as Vector3 are copied by value anyway, but a class instance is shared
            // by source and clone, where the engine's serializer gives the clone its own copy.
            if (vt.IsPrimitive || vt.IsEnum || value is string || vt.Namespace == "UnityEngine") return true;
            if (value is Array array) {
                Type et = vt.GetElementType();
                var result = Array.CreateInstance(et, array.Length);
                for (int i = 0; i < array.Length; i++) { TryCopy(array.GetValue(i), et, out object e); result.SetValue(e, i); }
                copy = result;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>)) {
                Type et = vt.GetGenericArguments()[0];
                var result = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value) { TryCopy(item, et, out object e); result.Add(e); }
                copy = result;
                return true;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(vt)) {
                object result = vt.IsValueType ? value : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
                // The copy follows the value's runtime type and takes all of its instance fields,
                // private ones included. The engine's serializer uses the field's declared type
                // and only public or [SerializeField] fields, so a subclass or a private unmarked
                // field survives here but not there.
                foreach (FieldInfo f in Fields(vt, null).Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false)))
                    if (TryCopy(f.GetValue(value), f.FieldType, out object e)) f.SetValue(result, e);
                copy = result;
                return true;
            }
            return false;
        }
    }
}
