// Stand-in for the Unity engine: AOT.MonoPInvokeCallbackAttribute, which marks the static methods
// that native code calls back, for ahead-of-time compiled players.
using System;

namespace AOT {

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
