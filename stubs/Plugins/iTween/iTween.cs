// Stand-in for iTween: MoveTo, RotateTo, RotateBy and ValueTo driven by hashtables of settings,
// each an iTween component on the target that interpolates over frames, reports by SendMessage
// ("onupdate", "oncomplete") and removes itself at the end; PutOnPath places on a path.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour {
    public enum EaseType { linear, easeOutQuad, easeInOutQuad, easeInCubic, easeInOutCubic, easeOutExpo }

    enum Kind { Move, Rotate, Value }

    Kind kind;
    Hashtable args;
    Func<Func<float, object>> setup;
    Func<float, object> apply;
    float time, elapsed;
    EaseType easeType;
    bool done;

    // Moves to "position", or through the points of "path", in world space.
    public static void MoveTo(GameObject target, Hashtable args) {
        Transform t = target.transform;
        Launch(target, Kind.Move, args, () => {
            Vector3 from = t.position;
            if (args["path"] is Vector3[] path) {
                var points = new Vector3[path.Length + 1];
                points[0] = from;
                path.CopyTo(points, 1);
                return e => t.position = PathPoint(points, e);
            }
            var to = (Vector3)args["position"];
            return e => t.position = from + (to - from) * e;
        });
    }

    // Turns to "rotation", a Transform's rotation or Euler angles.
    public static void RotateTo(GameObject target, Hashtable args) {
        Transform t = target.transform;
        Launch(target, Kind.Rotate, args, () => {
            Quaternion from = t.rotation;
            Quaternion to = args["rotation"] is Transform r ? r.rotation : Quaternion.Euler((Vector3)args["rotation"]);
            return e => t.rotation = Quaternion.Lerp(from, to, e);
        });
    }

    // Turns by "x", "y" and "z", in whole turns, about the local axes.
    public static void RotateBy(GameObject target, Hashtable args) {
        Transform t = target.transform;
        Launch(target, Kind.Rotate, args, () => {
            Quaternion from = t.localRotation;
            Vector3 amount = new Vector3(Number(args, "x", 0f), Number(args, "y", 0f), Number(args, "z", 0f)) * 360f;
            return e => t.localRotation = from * Quaternion.Euler(amount * e);
        });
    }

    // Runs a number or a Color from "from" to "to", handing each value to "onupdate".
    public static void ValueTo(GameObject target, Hashtable args) {
        Launch(target, Kind.Value, args, () => {
            if (args["from"] is Color a) {
                var b = (Color)args["to"];
                return e => new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e);
            }
            float from = Number(args, "from", 0f), to = Number(args, "to", 0f);
            return e => from + (to - from) * e;
        });
    }

    public static void PutOnPath(GameObject target, Transform[] path, float percent) {
        var points = new Vector3[path.Length];
        for (int i = 0; i < path.Length; i++) points[i] = path[i].position;
        target.transform.position = PathPoint(points, percent);
    }

    // A new tween of a kind replaces the one of that kind running on the object.
    static void Launch(GameObject target, Kind kind, Hashtable args, Func<Func<float, object>> setup) {
        foreach (iTween other in target.GetComponents<iTween>())
            if (other.kind == kind && !other.done) { other.done = true; Destroy(other); }
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.args = args;
        tween.setup = setup;
        tween.time = Number(args, "time", 1f);
        tween.easeType = args["easetype"] is EaseType ease ? ease : EaseType.easeOutExpo;
    }

    void Update() {
        if (done || setup == null) return;
        apply ??= setup();
        elapsed += Time.deltaTime;
        float p = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
        object value = apply(Ease(easeType, p));
        if (args["onupdate"] is string onUpdate) Target("onupdatetarget").SendMessage(onUpdate, value, SendMessageOptions.DontRequireReceiver);
        if (p < 1f || done) return;
        done = true;
        if (args["oncomplete"] is string onComplete) Target("oncompletetarget").SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
        Destroy(this);
    }

    GameObject Target(string key) => args[key] as GameObject ?? gameObject;

    static float Number(Hashtable args, string key, float fallback) => args[key] is IConvertible n ? Convert.ToSingle(n) : fallback;

    static float Ease(EaseType ease, float x) {
        switch (ease) {
            case EaseType.easeOutQuad: return 1f - (1f - x) * (1f - x);
            case EaseType.easeInOutQuad: return x < 0.5f ? 2f * x * x : 1f - (2f - 2f * x) * (2f - 2f * x) / 2f;
            case EaseType.easeInCubic: return x * x * x;
            case EaseType.easeInOutCubic: return x < 0.5f ? 4f * x * x * x : 1f - (2f - 2f * x) * (2f - 2f * x) * (2f - 2f * x) / 2f;
            case EaseType.easeOutExpo: return x >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * x);
            default: return x;
        }
    }

    // A Catmull-Rom curve through the points, its ends extended by their last step.
    static Vector3 PathPoint(Vector3[] points, float t) {
        int n = points.Length;
        if (n == 1) return points[0];
        float u = Mathf.Clamp01(t) * (n - 1);
        int i = Mathf.Min((int)u, n - 2);
        float s = u - i;
        Vector3 p0 = i > 0 ? points[i - 1] : points[0] * 2f - points[1];
        Vector3 p1 = points[i], p2 = points[i + 1];
        Vector3 p3 = i + 2 < n ? points[i + 2] : points[n - 1] * 2f - points[n - 2];
        return 0.5f * (2f * p1 + (p2 - p0) * s + (2f * p0 - 5f * p1 + 4f * p2 - p3) * s * s + (3f * p1 - p0 - 3f * p2 + p3) * s * s * s);
    }
}
