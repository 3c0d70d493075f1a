/*
 * Keeps a pool of greebleLimit mesh objects, built in Start and hidden at zero scale. Every
 * greebleGenerationFrameInterval frames, while sands reports positive maxZ and y, one pooled
 * object moves to the front at a random x and scale. Active greebles scroll by main's speed, sit
 * on the sand height facing its normal, take the glow and noise settings, and return to the pool
 * once past back.
 */
using UnityEngine;
using System.Collections.Generic;

public class BonoboSandGreebles : MonoBehaviour {
	private class Greeble {
		public float x;
		public float z;

		public GameObject gameObject;
		public MeshRenderer renderer;

		public Greeble( float x_, float z_, GameObject gameObject_, MeshRenderer renderer_ )
		{
			x = x_;
			z = z_;
			gameObject = gameObject_;
			renderer = renderer_;
		}
	}

	public BonoboMain main;

	public float front;
	public float back;

	public float left;
	public float right;

	public List<Mesh> meshes;

	public BonoboSands sands;
	public BonoboLights lights;
	public BonoboGlowWave glowWave;
	public Material material;

	public float glowBoost = 2f;
	public float scaleVariance = 0.2f;
	public float greebleScale = 2f;

	[Header("Greeble noise inactive")]
	public float greebleNoiseStrength = 1f;
	public float greebleNoiseFrequency = 1f;
	public float greebleNoiseOffset = 1f;
	public float greebleNoiseOffsetSpeed = 0.1f;

	public int greebleGenerationFrameInterval = 30;

	public int greebleLimit = 64;


	/// <summary>
	/// A greeble is in exactly one of these lists; Start fills the second.
	/// </summary>
	List<Greeble> activeGreebles = new List<Greeble>();
	List<Greeble> availableGreebles = new List<Greeble>();

	[InspectorButton("TriggerWave")]
	public bool doTriggerWave;

	/// <summary>
	/// Picks a random mesh, zero scale hides it until use, and SetParent keeps its world position.
	/// </summary>
	void CreateGreeble()
	{
		float x = Random.Range( left, right );
		GameObject newObj = new GameObject();
		newObj.transform.localPosition = new Vector3( 0f, 0f, 0f );
		Mesh mesh = meshes[Random.Range(0,meshes.Count)];
		MeshFilter mf = newObj.AddComponent<MeshFilter>();
		mf.mesh = mesh;
		MeshRenderer renderer = newObj.AddComponent<MeshRenderer>();
		renderer.material = material;
		BonoboIlluminated illuminated = newObj.AddComponent<BonoboIlluminated>();
		illuminated.lights = lights;
		illuminated.Update();
		newObj.transform.position = new Vector3( x, 0f, front );
		newObj.transform.localScale = Vector3.zero;
		newObj.transform.SetParent(this.gameObject.transform , true);
		availableGreebles.Add( new Greeble( x, front, newObj, renderer ) );
	}

	void Start()
	{
		for (int i = 0; i < greebleLimit; ++i)
		{
			CreateGreeble();
		}
	}

    void Update() {
        // Example: with an interval of 30, at most one greeble is placed every 30 frames.
        if (Time.frameCount % this.greebleGenerationFrameInterval == 0 && sands.maxZ > 0f && sands.y > 0f) {
            float greebleGenerationX = Random.Range( left, right );
  		    if (availableGreebles.Count > 0)
			  {
				  Greeble greeble = availableGreebles[0];
				  greeble.gameObject.transform.position = new Vector3( greebleGenerationX, 0f, front );
				  // Example: greebleScale 2, scaleVariance 0.2 gives a scale between 1.6 and 2.4.
				  greeble.gameObject.transform.localScale = Vector3.one * greebleScale * (1f + Random.Range( -scaleVariance, scaleVariance ));
				  greeble.x = greebleGenerationX;
				  greeble.z = front;
				  availableGreebles.Remove( greeble );
				activeGreebles.Add( greeble );
			}
		}

        this.greebleNoiseOffset += greebleNoiseOffsetSpeed * Time.deltaTime;

        foreach (Greeble greeble in activeGreebles) {
            var speed = -this.main.GetSpeed();
            // Scrolls by a per-frame amount, not scaled by deltaTime.
            greeble.z += speed;
            float y = this.sands.EvaluateHeight(greeble.x, greeble.z);
            Vector3 normal = this.sands.EvaluateNormal(greeble.x, greeble.z);
            greeble.gameObject.transform.position = new Vector3(greeble.x, y, greeble.z);
            // Looking at a point far along the normal points the object's forward axis along the
            // surface normal.
            greeble.gameObject.transform.LookAt(new Vector3(greeble.x, y, greeble.z) + normal * 999f);
            this.glowWave.SetMaterialParams(greeble.renderer.sharedMaterial, glowBoost);
            greeble.renderer.sharedMaterial.SetFloat("_NoiseStrength", greebleNoiseStrength);
            greeble.renderer.sharedMaterial.SetFloat("_NoiseFrequency", greebleNoiseFrequency );
            greeble.renderer.sharedMaterial.SetFloat("_NoiseOffset", greebleNoiseOffset);
        }

        // Walking backwards keeps RemoveAt from skipping the next element.
        for (int i = activeGreebles.Count - 1; i >= 0; --i) {
            Greeble greeble = activeGreebles[i];
            if (greeble.z < back) {
                activeGreebles.RemoveAt( i );
                availableGreebles.Add( greeble );
                // Zero scale hides it until it is placed again.
                greeble.gameObject.transform.localScale = Vector3.zero;
            }
        }
	}
}
