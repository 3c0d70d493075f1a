/*
 * Turns a byte resource of per-vertex data into a Unity mesh carrying nine coefficients per
 * vertex. Each frame it also passes matching RGB coefficient sets from a TunnelSH to the material.
 * Start builds the mesh through the static LoadMesh, then attaches a MeshRenderer using the given
 * material and a MeshFilter holding the mesh. LoadMesh copies positions, normals and colours
 * directly and spreads the nine coefficients over three UV channels. Update repacks tunnelSH's
 * coefficientsR, coefficientsG and coefficientsB into two matrices and a vector, so per-vertex and
 * per-frame sets line up by index.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

public class CarSHMesh : MonoBehaviour
{
    public string resourceName;
    public Material material;
    public TunnelSH tunnelSH;
    public bool reverseWindingOrder;
    
	// Use this for initialization
    void Start()
    {
		Mesh newMesh = LoadMesh(resourceName, reverseWindingOrder);

		MeshRenderer thisRenderer = this.gameObject.AddComponent<MeshRenderer>();
		thisRenderer.material = this.material;

        MeshFilter thisFilter = this.gameObject.AddComponent<MeshFilter>();
		thisFilter.mesh = newMesh;
    }

    /// <summary>
    /// The SH mesh of the named resource, its nine coefficients packed into uv0, uv1 and uv2.x.
    /// </summary>
    public static Mesh LoadMesh(string resourceName, bool reverseWindingOrder)
    {
        // The resource must load as a TextAsset. Its raw bytes go to SHMesh.loadMeshVertices with
        // a factor of 1.
        TextAsset textFile = Resources.Load(resourceName) as TextAsset;

		byte[] fileData = textFile.bytes;

		List<SHMesh.MeshVertex> loadedMeshVertices = SHMesh.loadMeshVertices(fileData, 1f);

		Mesh newMesh = new Mesh();

		List<Vector3> newVertices = new List<Vector3>();
		List<Vector3> newNormals = new List<Vector3>();
		List<Color> newColors = new List<Color>();

		List<Vector4> finalCoefficientsVec04 = new List<Vector4>();
		List<Vector4> finalCoefficientsVec47 = new List<Vector4>();
		List<Vector4> finalCoefficientsVec8 = new List<Vector4>();

		for (int i = 0; i < loadedMeshVertices.Count; i++) {
			SHMesh.MeshVertex thisMeshVertex = loadedMeshVertices[i];

			newVertices.Add(thisMeshVertex.position);
			newNormals.Add(thisMeshVertex.normal);

			// Only the first three colour components are kept, and alpha takes the Color
			// constructor's default of 1.
			newColors.Add(new Color(thisMeshVertex.color.x, thisMeshVertex.color.y, thisMeshVertex.color.z));

			finalCoefficientsVec04.Add(new Vector4(thisMeshVertex.coefficients[0], thisMeshVertex.coefficients[1], thisMeshVertex.coefficients[2], thisMeshVertex.coefficients[3]));
			finalCoefficientsVec47.Add(new Vector4(thisMeshVertex.coefficients[4], thisMeshVertex.coefficients[5], thisMeshVertex.coefficients[6], thisMeshVertex.coefficients[7]));
			// Each vertex needs at least nine coefficients. Coefficient 8 sits in uv2.x, and the
			// remaining components are zero.
			finalCoefficientsVec8.Add(new Vector4(thisMeshVertex.coefficients[8], 0f, 0f, 0f));
		}

		List<int> newTriangles = new List<int>();

		// Vertices are not shared: each consecutive triple forms one triangle, so the vertex count
		// is expected to be a multiple of three. Reversing the index order flips which side counts
		// as the front face.
		for (int i = 0; i < newVertices.Count; i += 3) {
			if (!reverseWindingOrder) {
				newTriangles.Add(i+0);
				newTriangles.Add(i+1);
				newTriangles.Add(i+2);
			} else {
				newTriangles.Add(i+2);
				newTriangles.Add(i+1);
				newTriangles.Add(i+0);
			}
		}

		// Vertices are assigned before triangles, because Unity checks triangle indices against
		// the vertex array present at that moment.
		newMesh.vertices = newVertices.ToArray();
		newMesh.normals = newNormals.ToArray();
		newMesh.colors = newColors.ToArray();

		newMesh.SetUVs(0, finalCoefficientsVec04);
		newMesh.SetUVs(1, finalCoefficientsVec47);
		newMesh.SetUVs(2, finalCoefficientsVec8);

		newMesh.triangles = newTriangles.ToArray();
		return newMesh;
    }
    
    void Update()
    {
		// Rows hold the R, G and B channels, and columns hold coefficients 0–3 here and 4–7 in the
		// next matrix. Row 3 is zero, and coefficient 8 of each channel goes into one vector's x,
		// y and z.
		Matrix4x4 coefficientsRGB03 = new Matrix4x4();
		coefficientsRGB03.SetRow(0, new Vector4(tunnelSH.coefficientsR[0], tunnelSH.coefficientsR[1], tunnelSH.coefficientsR[2], tunnelSH.coefficientsR[3]));
		coefficientsRGB03.SetRow(1, new Vector4(tunnelSH.coefficientsG[0], tunnelSH.coefficientsG[1], tunnelSH.coefficientsG[2], tunnelSH.coefficientsG[3]));
		coefficientsRGB03.SetRow(2, new Vector4(tunnelSH.coefficientsB[0], tunnelSH.coefficientsB[1], tunnelSH.coefficientsB[2], tunnelSH.coefficientsB[3]));
		coefficientsRGB03.SetRow(3, new Vector4(0f, 0f, 0f, 0f));

		Matrix4x4 coefficientsRGB47 = new Matrix4x4();
		coefficientsRGB47.SetRow(0, new Vector4(tunnelSH.coefficientsR[4], tunnelSH.coefficientsR[5], tunnelSH.coefficientsR[6], tunnelSH.coefficientsR[7]));
		coefficientsRGB47.SetRow(1, new Vector4(tunnelSH.coefficientsG[4], tunnelSH.coefficientsG[5], tunnelSH.coefficientsG[6], tunnelSH.coefficientsG[7]));
		coefficientsRGB47.SetRow(2, new Vector4(tunnelSH.coefficientsB[4], tunnelSH.coefficientsB[5], tunnelSH.coefficientsB[6], tunnelSH.coefficientsB[7]));
		coefficientsRGB47.SetRow(3, new Vector4(0f, 0f, 0f, 0f));

		Vector4 coefficientsRGB8 = new Vector4(tunnelSH.coefficientsR[8], tunnelSH.coefficientsG[8], tunnelSH.coefficientsB[8], 0f);

		// The values are written to the Material object held in the field, so any renderer using
		// that object sees them.
		material.SetMatrix("skyCoefficients03", coefficientsRGB03);
		material.SetMatrix("skyCoefficients47", coefficientsRGB47);
		material.SetVector("skyCoefficients8", coefficientsRGB8);
    }
}
