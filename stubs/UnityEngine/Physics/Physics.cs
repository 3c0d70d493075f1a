// Stand-in for the Unity engine: Physics.Raycast against the live box and sphere colliders,
// nearest hit first, by layer; OnTriggerEnter when a trigger starts to overlap another
// collider; RaycastHit and LayerMask with a fixed table of layer names.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine {

    public struct RaycastHit {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
            hitInfo = default;
            bool found = false;
            foreach (Collider c in Colliders()) {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (!c.Raycast(ray, out float distance, out Vector3 normal) || distance > maxDistance) continue;
                if (found && distance >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = c };
                found = true;
            }
            return found;
        }

        static Collider[] Colliders() =>
            World.GameObjects.ToArray().SelectMany(g => g.ComponentList.OfType<Collider>()).Where(c => c.Live).ToArray();

        // Runs once the first collider exists.
        internal static void StartTriggerPass() {
            World.FrameEnded += TriggerPass;
            World.ResetStatics += touching.Clear;
        }

        // A pair overlaps when one of them is a trigger and one has a Rigidbody; a new pair gets
        // OnTriggerEnter on both objects and on their bodies' objects.
        static void TriggerPass() {
            Collider[] all = Colliders();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++) {
                    Collider a = all[i], b = all[j];
                    if (a.GetInstanceID() > b.GetInstanceID()) (a, b) = (b, a);
                    if (!(a.isTrigger || b.isTrigger) || a.attachedRigidbody == null && b.attachedRigidbody == null) continue;
                    if (Overlap(a, b)) now.Add((a, b));
                }
            foreach (var (a, b) in now) {
                if (touching.Contains((a, b))) continue;
                Send(a, b);
                Send(b, a);
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Send(Collider to, Collider other) {
            if (!to) return;
            to.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject)
                body.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
        }

        static bool Overlap(Collider a, Collider b) {
            if (b is SphereCollider) (a, b) = (b, a);
            if (a is SphereCollider s) return (b.ClosestPoint(s.WorldCenter) - s.WorldCenter).magnitude <= s.WorldRadius;
            return a is BoxCollider && b is BoxCollider && a.bounds.Intersects(b.bounds);
        }
    }

    public struct LayerMask {
        // The engine's built-in layers and the ones the project names.
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "TortanorCaveCollider" };

        public static int NameToLayer(string layerName) => layerName == null ? -1 : System.Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (string name in layerNames) {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
