/*
 * Merges NUM_GREEBLES copies of the first mesh in meshes into one mesh, and every frame uploads
 * one random transform per copy, plus a colour matrix, to the material. The copies are combined
 * without matrices, so they all sit at the origin. Instead, each copy's vertices carry in uv2.x
 * the index of its matrix in greebleTransforms, the list Update sends as _GreebleTransforms.
 */
using System.Collections.Generic;
using UnityEngine;


	public class BonoboSingleMeshGreebles : MonoBehaviour
	{

		public const int NUM_GREEBLES = 64;

		public List<Matrix4x4> greebleTransforms;
		public List<Mesh> meshes;
		public Mesh combinedMesh;
		public Material material;

		MeshRenderer mr;
	    MeshFilter mf;

		public BonoboNormalColourSettings normalColourSettings;


	    // Use this for initialization
	    void Start()
	    {
	        mf = gameObject.AddComponent<MeshFilter>();
	        mr = gameObject.AddComponent<MeshRenderer>();
	        mr.material = material;

	        CombineInstance[] combine = new CombineInstance[NUM_GREEBLES];

	        for (int i = 0; i < NUM_GREEBLES; i++)
	        {
	            Mesh greebleMesh = CreateGreebleMesh();
	            combine[i] = new CombineInstance();
	            combine[i].mesh = greebleMesh;
	            combine[i].transform = Matrix4x4.identity;

	        }
	        mf.mesh = new Mesh();
	        mf.mesh.CombineMeshes(combine, true, false, false);
	        for (int i = 0; i < NUM_GREEBLES; i++)
	        {
	            // CombineMeshes has copied their data into the merged mesh, so the temporary
	            // copies can go.
	            Destroy(combine[i].mesh);
	        }
	        mf.mesh.RecalculateBounds();
	        mf.mesh.RecalculateNormals();
	        mf.mesh.RecalculateTangents();
	    }

	    // Update is called once per frame
	    void Update()
	    {
	        material.SetMatrixArray("_GreebleTransforms", greebleTransforms.ToArray());
	        material.SetMatrix("_NormalColourMatrix", normalColourSettings.getMatrix());
	    }

	    public Mesh CreateGreebleMesh()
	    {
	        // A random point at radius 0.5, with a random orientation and unit scale.
	        Vector3 position = Random.onUnitSphere * 0.5f;
	        Quaternion rotation = Random.rotation;
	        Matrix4x4 mtx = Matrix4x4.TRS(position, rotation, Vector3.one);

	        Mesh greebleMesh = Instantiate(meshes[0], Vector3.zero, Quaternion.identity);

	        // Read before the Add below, so the index equals this matrix's position in the list.
	        float greebleIndex = greebleTransforms.Count;

	        List<Vector2> uvs = new List<Vector2>();
	        for (int i=0; i<greebleMesh.vertexCount; i++)
	        {
	            uvs.Add(Vector2.right * greebleIndex);
	        }
	        greebleMesh.uv2 = uvs.ToArray();

	        greebleTransforms.Add(mtx);
	        return greebleMesh;


	    }
	}
