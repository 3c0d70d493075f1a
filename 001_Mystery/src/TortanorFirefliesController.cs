using UnityEngine;

/// <summary>
/// Tints fireflies with the hue of the averaged sky, using fixed saturation and brightness.
/// </summary>
public class TortanorFirefliesController : MonoBehaviour
{
    public PreethamSky sky;
    public ParticleSystem particles;

    public float skyH;
    private float skyS;
    private float skyB;

    [Range(0, 1)]
    public float saturation = 0.5f;
    [Range(0, 1)]
    public float lightness = 0.5f;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Only the hue is used; the sky saturation and brightness are overwritten each frame.
        Color.RGBToHSV(sky.averagedSky, out skyH, out skyS, out skyB);

        particles.startColor = Color.HSVToRGB(skyH, saturation, lightness);
    }
}
