// Stand-in for the Unity engine: Mesh, MeshFilter and CombineInstance. A mesh keeps its arrays and
// gives them back; bounds, normals and combining are computed as the engine does, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

    public struct CombineInstance {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Color[] cols = new Color[0];
        Vector4[][] uvs = new Vector4[8][];
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Bounds bounds { get; set; }
        public Rendering.IndexFormat indexFormat { get; set; }
        public int vertexCount => verts.Length;

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])value.Clone(); }
        public Vector2[] uv { get => UV2(0); set => uvs[0] = value.Select(v => (Vector4)v).ToArray(); }
        public Vector2[] uv2 { get => UV2(1); set => uvs[1] = value.Select(v => (Vector4)v).ToArray(); }
        Vector2[] UV2(int channel) => (uvs[channel] ?? new Vector4[0]).Select(v => new Vector2(v.x, v.y)).ToArray();

        // All submeshes' triangles; setting them makes one submesh and recalculates the bounds.
        public int[] triangles {
            get => subMeshes.SelectMany(s => s).ToArray();
            // The indices are not checked against the vertex count; Unity refuses, with an error,
            // a triangle array that points past the vertices.
            set { subMeshes = new List<int[]> { (int[])value.Clone() }; RecalculateBounds(); }
        }

        public void SetVertices(List<Vector3> inVertices) => verts = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => norms = inNormals.ToArray();
        public void SetUVs(int channel, List<Vector4> inUVs) => uvs[channel] = inUVs.ToArray();
        public void GetUVs(int channel, List<Vector4> outUVs) { outUVs.Clear(); outUVs.AddRange(uvs[channel] ?? new Vector4[0]); }
        public void SetTriangles(int[] inTriangles, int submesh) {
            while (subMeshes.Count <= submesh) subMeshes.Add(new int[0]);
            subMeshes[submesh] = (int[])inTriangles.Clone();
            RecalculateBounds();
        }
        public void SetTriangles(List<int> inTriangles, int submesh) => SetTriangles(inTriangles.ToArray(), submesh);

        void Clear() {
            verts = new Vector3[0]; norms = new Vector3[0]; cols = new Color[0];
            uvs = new Vector4[8][]; subMeshes = new List<int[]> { new int[0] }; bounds = default;
        }

        public void RecalculateBounds() {
            if (verts.Length == 0) { bounds = default; return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each vertex gets the sum of its triangles' area-weighted normals, normalized.
        public void RecalculateNormals() {
            var n = new Vector3[verts.Length];
            int[] tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3) {
                Vector3 a = verts[tris[i + 1]] - verts[tris[i]], b = verts[tris[i + 2]] - verts[tris[i]];
                var face = new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
                n[tris[i]] += face; n[tris[i + 1]] += face; n[tris[i + 2]] += face;
            }
            norms = n.Select(v => v.normalized).ToArray();
        }

        // Tangents feed only the shader, which does not run here.
        public void RecalculateTangents() { }

        /// <summary>
        /// hasLightmapData is ignored here; in Unity it makes each instance's uv2 take that
        /// instance's lightmap scale and offset.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false) {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var c = new List<Color>();
            var u = new List<Vector4>[8];
            var subs = new List<int[]>();
            foreach (CombineInstance ci in combine) {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int offset = v.Count;
                Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
                v.AddRange(m.verts.Select(p => mat.MultiplyPoint(p)));
                n.AddRange(m.norms.Select(d => mat.MultiplyVector(d).normalized));
                c.AddRange(m.cols);
                for (int k = 0; k < 8; k++)
                    if (m.uvs[k] != null) (u[k] ??= new List<Vector4>()).AddRange(m.uvs[k]);
                // An index past the last submesh takes the last one; Unity reports such an index
                // as invalid.
                subs.Add(m.subMeshes[Math.Min(ci.subMeshIndex, m.subMeshes.Count - 1)].Select(i => i + offset).ToArray());
            }
            Clear();
            verts = v.ToArray(); norms = n.ToArray(); cols = c.ToArray();
            for (int k = 0; k < 8; k++) uvs[k] = u[k]?.ToArray();
            subMeshes = mergeSubMeshes ? new List<int[]> { subs.SelectMany(s => s).ToArray() } : subs;
            RecalculateBounds();
        }

        internal override Object CloneObject() {
            var copy = (Mesh)base.CloneObject();
            copy.uvs = (Vector4[][])uvs.Clone();
            copy.subMeshes = new List<int[]>(subMeshes);
            return copy;
        }
    }

    public sealed class MeshFilter : Component {
        Mesh shared, own;

        public Mesh sharedMesh { get => shared; set => shared = value; }
        // The filter's own mesh: a copy of the assigned one (or a new mesh), made when first read.
        public Mesh mesh {
            get {
                if (shared == null) shared = own = new Mesh();
                else if (shared != own) { own = Instantiate(shared); own.name = shared.name + " Instance"; shared = own; }
                return own;
            }
            set => shared = value;
        }

        internal override Component CloneComponent() {
            var copy = (MeshFilter)base.CloneComponent();
            copy.own = null;
            return copy;
        }
    }
}

namespace UnityEngine.Rendering {

    public enum IndexFormat { UInt16, UInt32 }
}
