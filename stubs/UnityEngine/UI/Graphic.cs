// Stand-in for the Unity engine's UI: Graphic and its kin. They keep what is set and draw nothing;
// a Graphic marked dirty builds its mesh in OnPopulateMesh at the frame's end, as the canvas
// rebuild does, and the host reads it back through UnityEngine.StandIn.Canvases.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.UI {

    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : MonoBehaviour {
        static readonly HashSet<Graphic> dirty = new HashSet<Graphic>();

        static Graphic() {
            World.FrameEnded += Rebuild;
            World.ResetStatics += dirty.Clear;
        }

        internal VertexHelper mesh;

        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform ?? (RectTransform)gameObject.AddComponent(typeof(RectTransform));

        public virtual void SetVerticesDirty() => dirty.Add(this);

        protected virtual void OnEnable() => SetVerticesDirty();

        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        static void Rebuild() {
            foreach (Graphic g in new List<Graphic>(dirty)) {
                if (g && !g.isActiveAndEnabled) continue;
                dirty.Remove(g);
                if (!g) continue;
                var vh = new VertexHelper();
                try {
                    g.OnPopulateMesh(vh);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
                g.mesh = vh;
            }
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { }

    public class Text : MaskableGraphic {
        public virtual string text { get; set; } = "";
    }
}

namespace UnityEngine.StandIn {

    // Host API: the mesh each UI Graphic built at its last rebuild (null before the first).
    public static class Canvases {
        public static UI.VertexHelper Mesh(UI.Graphic graphic) => graphic.mesh;
    }
}
