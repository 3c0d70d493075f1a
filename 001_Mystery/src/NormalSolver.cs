/*
 * Recomputes a mesh's normals with a crease angle, grouping triangles by corner position rather
 * than vertex index, so split vertices at one place still smooth across each other. The first pass
 * finds each face normal and indexes faces by corner position; the second sums, for each corner,
 * the normals of faces there within the angle.
 */
using System.Collections.Generic;
using UnityEngine;

public static class NormalSolver {

    /// <summary>
    /// Each vertex gets the normal of its triangle smoothed with the triangles that meet it at the
    /// same position and face within angleDegrees of it; 0 gives faceted normals.
    /// </summary>
    public static void RecalculateNormalsWithAngle(Mesh mesh, float angleDegrees) {
        Vector3[] vertices = mesh.vertices;
        int[] triangles = mesh.triangles;
        Vector3[] faceNormals = new Vector3[triangles.Length / 3];
        Dictionary<Vector3, List<int>> facesAt = new Dictionary<Vector3, List<int>>();
        for (int f = 0; f < faceNormals.Length; f++) {
            Vector3 a = vertices[triangles[f * 3]], b = vertices[triangles[f * 3 + 1]], c = vertices[triangles[f * 3 + 2]];
            // The winding order sets which side the normal faces; a degenerate triangle gives a
            // zero normal.
            faceNormals[f] = Vector3.Cross(b - a, c - a).normalized;
            for (int k = 0; k < 3; k++) {
                List<int> faces;
                if (!facesAt.TryGetValue(vertices[triangles[f * 3 + k]], out faces)) facesAt[vertices[triangles[f * 3 + k]]] = faces = new List<int>();
                faces.Add(f);
            }
        }
        float minDot = Mathf.Cos(angleDegrees * Mathf.Deg2Rad);
        Vector3[] normals = new Vector3[vertices.Length];
        for (int f = 0; f < faceNormals.Length; f++) {
            for (int k = 0; k < 3; k++) {
                int v = triangles[f * 3 + k];
                Vector3 sum = Vector3.zero;
                foreach (int other in facesAt[vertices[v]]) {
                    if (other == f || Vector3.Dot(faceNormals[f], faceNormals[other]) >= minDot) sum += faceNormals[other];
                }
                // A vertex used by several triangles is written once per triangle, so the last
                // triangle's sum wins.
                normals[v] = sum.normalized;
            }
        }
        mesh.normals = normals;
    }
}
