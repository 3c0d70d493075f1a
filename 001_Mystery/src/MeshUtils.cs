using UnityEngine;

public static class MeshUtils {

    /// <summary>
    /// Bounds that hold everything, for meshes that the shader places.
    /// </summary>
    public static Bounds InfiniteBounds() {
        return new Bounds(Vector3.zero, Vector3.one * float.MaxValue);
    }

    /// <summary>
    /// The meshes one after another in one mesh of one submesh, as they are.
    /// </summary>
    public static Mesh CombineMeshes(Mesh[] meshes) {
        CombineInstance[] combine = new CombineInstance[meshes.Length];
        for (int i = 0; i < meshes.Length; i++) {
            combine[i].mesh = meshes[i];
            combine[i].transform = Matrix4x4.identity;
        }
        Mesh mesh = new Mesh();
        mesh.CombineMeshes(combine, true, false);
        return mesh;
    }
}
