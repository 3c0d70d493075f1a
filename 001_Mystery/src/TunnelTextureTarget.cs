using UnityEngine;

public class TunnelTextureTarget : MonoBehaviour
{
    public TunnelTexture source;
    public GameObject target;
    Material targetMat;

    // Start is called before the first frame update
    void Start()
    {
        // .material clones the renderer's material once; all later updates go to that copy.
        targetMat = target.GetComponent<MeshRenderer>().material;
    }

    // Update is called once per frame
    void Update()
    {
        // Set every frame because the source creates its texture in its own Start and moves its
        // offset on every Splat.
        targetMat.SetTexture("_MainTex", source.texture);
        targetMat.SetTextureOffset("_MainTex", source.textureOffset);
    }
}
