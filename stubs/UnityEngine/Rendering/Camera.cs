// Stand-in for the Unity engine: Camera. It keeps its settings and renders nothing; Camera.main
// is the first enabled camera tagged "MainCamera".
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine {

    public enum DepthTextureMode { None = 0, Depth = 1 }

    public sealed class Camera : Behaviour {
        public static Camera main => World.GameObjects
            .Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public float farClipPlane { get; set; } = 1000f;
        public DepthTextureMode depthTextureMode { get; set; }
    }
}
