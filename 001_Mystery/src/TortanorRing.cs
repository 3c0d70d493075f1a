using UnityEngine;

/// <summary>
/// The stillness ring: a flat band in the local xy plane, from radius inward by width, drawn with
/// the renderer's own copy of its material, whose _Alpha fades it.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class TortanorRing : MonoBehaviour {
    public float radius = 1f;
    public int segments = 64;

    float bandWidth = -1f;
    Mesh mesh;

    public Material material {
        get { return GetComponent<MeshRenderer>().material; }
    }

    public float width {
        get { return bandWidth; }
        set {
            if (value == bandWidth) return;
            bandWidth = value;
            Build();
        }
    }

    void Build() {
        if (mesh == null) {
            mesh = new Mesh();
            GetComponent<MeshFilter>().mesh = mesh;
        }
        var vertices = new Vector3[segments * 2];
        var triangles = new int[segments * 6];
        float inner = Mathf.Max(0f, radius - bandWidth);
        for (int i = 0; i < segments; i++) {
            float angle = 2f * Mathf.PI * i / segments;
            var direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
            vertices[i * 2] = direction * radius;
            vertices[i * 2 + 1] = direction * inner;
            int next = (i + 1) % segments;
            int[] quad = { i * 2, next * 2, i * 2 + 1, i * 2 + 1, next * 2, next * 2 + 1 };
            quad.CopyTo(triangles, i * 6);
        }
        mesh.vertices = vertices;
        mesh.triangles = triangles;
    }
}
