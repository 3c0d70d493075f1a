// Stand-in for the Unity engine: the colliders that Physics.Raycast and the trigger pass test,
// Rigidbody and Collision. Box and sphere have their real shapes.
using System;
using UnityEngine.StandIn;

namespace UnityEngine {

    public class Collider : Component {
        static Collider() { Physics.StartTriggerPass(); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // World-space box around the collider.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal bool Live => !destroyed && enabled && gameObject != null && gameObject.activeInHierarchy;

        // Where the ray enters the collider; a ray that starts inside does not hit it.
        internal virtual bool Raycast(Ray ray, out float distance, out Vector3 normal) {
            distance = 0f; normal = Vector3.zero;
            return false;
        }

        // The point of the collider nearest to p (p itself when inside).
        internal virtual Vector3 ClosestPoint(Vector3 p) => transform.position;
    }

    public class BoxCollider : Collider {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds {
            get {
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 e = size * 0.5f, lo = Vector3.zero, hi = Vector3.zero;
                for (int i = 0; i < 8; i++) {
                    Vector3 p = m.MultiplyPoint3x4(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                    lo = i == 0 ? p : Vector3.Min(lo, p);
                    hi = i == 0 ? p : Vector3.Max(hi, p);
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }

        // Slab test in the box's own space; the ray's parameter stays a world distance.
        internal override bool Raycast(Ray ray, out float distance, out Vector3 normal) {
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin) - center, d = toLocal.MultiplyVector(ray.direction), e = size * 0.5f;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            distance = 0f; normal = Vector3.zero;
            for (int a = 0; a < 3; a++) {
                float oa = a == 0 ? o.x : a == 1 ? o.y : o.z, da = a == 0 ? d.x : a == 1 ? d.y : d.z, ea = a == 0 ? e.x : a == 1 ? e.y : e.z;
                if (MathF.Abs(da) < 1e-12f) {
                    if (MathF.Abs(oa) > ea) return false;
                    continue;
                }
                float t1 = (-ea - oa) / da, t2 = (ea - oa) / da;
                if (MathF.Min(t1, t2) > enter) { enter = MathF.Min(t1, t2); axis = a; sign = t1 < t2 ? -1f : 1f; }
                exit = MathF.Min(exit, MathF.Max(t1, t2));
                if (enter > exit) return false;
            }
            if (axis < 0 || enter < 0f) return false;
            distance = enter;
            Vector3 n = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            // Normals go to world space by the inverse transpose.
            normal = new Vector3(toLocal.m00 * n.x + toLocal.m10 * n.y + toLocal.m20 * n.z,
                toLocal.m01 * n.x + toLocal.m11 * n.y + toLocal.m21 * n.z,
                toLocal.m02 * n.x + toLocal.m12 * n.y + toLocal.m22 * n.z).normalized;
            return true;
        }

        internal override Vector3 ClosestPoint(Vector3 p) {
            Vector3 l = transform.InverseTransformPoint(p) - center, e = size * 0.5f;
            l = new Vector3(Mathf.Clamp(l.x, -e.x, e.x), Mathf.Clamp(l.y, -e.y, e.y), Mathf.Clamp(l.z, -e.z, e.z));
            return transform.TransformPoint(l + center);
        }
    }

    public class SphereCollider : Collider {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius {
            get { Vector3 s = transform.lossyScale; return radius * MathF.Max(MathF.Abs(s.x), MathF.Max(MathF.Abs(s.y), MathF.Abs(s.z))); }
        }

        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius));

        internal override bool Raycast(Ray ray, out float distance, out Vector3 normal) {
            Vector3 c = WorldCenter, oc = ray.origin - c;
            float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            distance = 0f; normal = Vector3.zero;
            if (q < 0f || disc < 0f) return false;
            distance = -b - MathF.Sqrt(disc);
            if (distance < 0f) return false;
            normal = (ray.GetPoint(distance) - c).normalized;
            return true;
        }

        internal override Vector3 ClosestPoint(Vector3 p) {
            Vector3 c = WorldCenter, d = p - c;
            float r = WorldRadius;
            return d.magnitude <= r ? p : c + d.normalized * r;
        }
    }

    // Its mesh is not held, so the ray and the trigger pass skip it.
    public class MeshCollider : Collider {
        public Mesh sharedMesh { get; set; }
    }

    public class Rigidbody : Component { }

    // Handed to OnCollisionEnter; the stand-in simulates no solid bodies, so none is raised.
    public class Collision { }
}
