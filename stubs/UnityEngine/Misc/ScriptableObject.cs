// Stand-in for the Unity engine: ScriptableObject, a data asset. Instantiate copies it as the
// engine's serializer does: a fresh object whose serialized fields are deep copies.
using System;
using UnityEngine.StandIn;

namespace UnityEngine {

    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);

        internal override Object CloneObject() {
            ScriptableObject copy = CreateInstance(GetType());
            ObjectCloner.CopyAsset(this, copy);
            return copy;
        }
    }
}
