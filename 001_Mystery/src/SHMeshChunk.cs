using UnityEngine;

public class SHMeshChunk : MonoBehaviour
{

    public Sky sky;
    // Start is called before the first frame update
    void Start()
    {
        // Calling Update here sets the sky properties before the first frame renders.
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        var block = new MaterialPropertyBlock();
        block.SetFloatArray("coefficientsR", sky.coefficientsR.ToArray());
        block.SetFloatArray("coefficientsG", sky.coefficientsG.ToArray());
        block.SetFloatArray("coefficientsB", sky.coefficientsB.ToArray());

        // Accessing .material gives this renderer its own material copy.
        GetComponent<MeshRenderer>().material.SetTexture("_Sky", sky.skyTexture);
        GetComponent<MeshRenderer>().material.SetFloat("_HueShift", sky.hueShift);

        GetComponent<MeshRenderer>().SetPropertyBlock(block);
    }
}
