using System;
using System.Collections.Generic;

/// <summary>
/// Null-safe event dispatch and list helpers.
/// </summary>
public static class ExtensionMethods {

    public static void Dispatch(this Action action) {
        if (action != null) action();
    }

    public static void Dispatch<T>(this Action<T> action, T arg) {
        if (action != null) action(arg);
    }

    public static void Dispatch<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2) {
        if (action != null) action(arg1, arg2);
    }

    /// <summary>
    /// The index of the last item, -1 when the list is empty.
    /// </summary>
    public static int LastIndex<T>(this List<T> list) {
        return list.Count - 1;
    }

    /// <summary>
    /// Shuffles the list in place (Fisher-Yates), with Unity's random generator.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list) {
        for (int i = list.Count - 1; i > 0; i--) {
            int j = UnityEngine.Random.Range(0, i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }
}
