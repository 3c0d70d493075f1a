// Stand-in for the Unity engine's UI: VertexHelper and UIVertex, the vertices and triangles a
// Graphic builds, kept as they were added.
using System.Collections.Generic;

namespace UnityEngine.UI {

    public struct UIVertex {
        public Vector3 position;
        public Color32 color;

        public static UIVertex simpleVert => new UIVertex { color = new Color32(255, 255, 255, 255) };
    }

    public class VertexHelper {
        readonly List<UIVertex> vertices = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;
        public int currentIndexCount => indices.Count;

        public void Clear() {
            vertices.Clear();
            indices.Clear();
        }
        public void AddVert(UIVertex v) => vertices.Add(v);
        public void AddTriangle(int idx0, int idx1, int idx2) => indices.AddRange(new[] { idx0, idx1, idx2 });

        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = vertices[i];

        // Three vertices per triangle, in index order.
        public void GetUIVertexStream(List<UIVertex> stream) {
            stream.Clear();
            foreach (int i in indices) stream.Add(vertices[i]);
        }
    }
}
