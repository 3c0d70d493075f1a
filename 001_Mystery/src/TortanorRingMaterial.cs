using UnityEngine;

public class TortanorRingMaterial : MonoBehaviour
{

    public Material targetMaterial;
    public Sky sourceSky;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Refreshed every frame so the ring matcap tracks the current sky texture.
        targetMaterial.SetTexture("_MatCap", sourceSky.skyTexture);
    }
}
