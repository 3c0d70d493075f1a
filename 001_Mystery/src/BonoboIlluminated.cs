/*
 * Feeds lighting values from a shared BonoboLights object into this object's renderer material
 * every frame. While no renderer is cached, Update looks one up with the component type chosen by
 * mode, then passes its material and lightSet to lights.SetMaterialProperties.
 */
using UnityEngine;

public class BonoboIlluminated : MonoBehaviour {

    public BonoboLights lights;

    public RendererMode mode;
    public enum RendererMode
    {
        MeshRendererMode,
        TrailRendererMode,
        ParticleMode,
        LineRendererMode
    }

    public  BonoboLights.LightSet   lightSet;

    private Renderer cachedRenderer;

	// Use this for initialization
	void Start ()
    {
    }

	// Update is called once per frame
	public void Update()
    {
        if (cachedRenderer == null)
        {
            switch (mode)
            {
                case RendererMode.MeshRendererMode:
                    cachedRenderer = this.GetComponent<MeshRenderer>();
                    break;
                case RendererMode.TrailRendererMode:
                    cachedRenderer = this.GetComponent<TrailRenderer>();
                    break;
                case RendererMode.ParticleMode:
                    cachedRenderer = this.GetComponent<ParticleSystemRenderer>();
                    break;
                case RendererMode.LineRendererMode:
                    cachedRenderer = this.GetComponent<LineRenderer>();
                    break;
            }
        }

        // Renderer.material returns this renderer's own material instance, so the properties
        // change only this object and not others that share the asset.
        lights.SetMaterialProperties(cachedRenderer.material, lightSet);
	}
}
