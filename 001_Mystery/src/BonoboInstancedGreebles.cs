/*
 * Creates decoration objects from an inspector button, each with the shared mesh and material and
 * a BonoboIlluminated wired to the same lights.
 */
using UnityEngine;

public class BonoboInstancedGreebles : MonoBehaviour
{
    public  Mesh            greebleMesh;
    public  BonoboLights    lights;
    public  Material        material;


	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
	}

    [InspectorButton("AddNewGreeble")]
    public bool doAddNewGreeble;
    public void AddNewGreeble()
    {
        Vector3 newPos = Random.onUnitSphere * 5f;

        GameObject newGO = new GameObject();
        newGO.transform.localPosition = newPos;
            
        MeshFilter meshFilter = newGO.AddComponent<MeshFilter>();
        meshFilter.mesh = greebleMesh;

        MeshRenderer meshRenderer = newGO.AddComponent<MeshRenderer>();
        meshRenderer.material = material;
        
        // mode keeps its default, MeshRendererMode, which matches the MeshRenderer added above;
        // calling Update now applies lighting before the first frame.
        BonoboIlluminated illuminated = newGO.AddComponent<BonoboIlluminated>();
        illuminated.lights = lights;
        illuminated.Update();

        // worldPositionStays false keeps the random localPosition, so the object lands on a
        // radius-5 sphere in this object's local space.
        newGO.transform.SetParent(this.gameObject.transform, false);
    }
}
