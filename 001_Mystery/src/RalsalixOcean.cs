/*
 * Renders an animated surface on the same staggered triangle grid as RalsalixLandscape. A shader
 * receives WAVE_COUNT random wave parameter sets through a MaterialPropertyBlock. Start builds the
 * mesh and the wave list, then calls Update once so the block is set before the first frame. Every
 * Update advances each wave's phase from its speed, speedScale and the frame time, then re-uploads
 * all the arrays. OnDrop raises a flag that the next Update turns into a single tripling of
 * speedScale. The controller orientation is passed along as glitchDirection.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the values for one wave. Update sends each field except speed to the shader as an array
/// entry and uses speed only to advance phase.
/// </summary>
class RalsalixGerstnerWave{
    public Vector2 D;
    public float omega;
    public float Q;
    public float amplitude;
    public float phase;
    public float speed;

    public RalsalixGerstnerWave(Vector2 D, float omega, float Q, float amplitude, float phase, float speed) {
        this.D = D;
        this.omega = omega;
        this.Q = Q;
        this.amplitude = amplitude;
        this.phase = phase;
        this.speed = speed;
    }
}

public class RalsalixOcean : MonoBehaviour {

    public int xSteps;
    public int zSteps;
    public Material material;
    private List<RalsalixGerstnerWave> waves;
    float left = -1;
    float right = 1;
    float bottom = -1;
    float top = 1;

    public float speedScale;
    public static int WAVE_COUNT = 10;

    bool dropping = false;
    float dropTime;

    public double warpRadius = 100;

    private static Vector2 randomDirection() {
        // The angle is drawn from 0 to pi, so directions are unit vectors in the upper half
        // circle, with y never negative.
        float t = Random.Range(0.0f, Mathf.PI);
        return new Vector2(Mathf.Cos(t), Mathf.Sin(t));
    }
    
    private static double DoubleLerp(double a, double b, double t) {
        return (1 - t) * a + t * b;
    }

    private static double easeOutBounce(double t, double b, double c, double d) {
 
        if ((t/=d) < (1/2.75)) {
			return c*(7.5625*t*t) + b;
		} else if (t < (2/2.75)) {
			return c*(7.5625*(t-=(1.5/2.75))*t + .75) + b;
		} else if (t < (2.5/2.75)) {
			return c*(7.5625*(t-=(2.25/2.75))*t + .9375) + b;
		} else {
			return c*(7.5625*(t-=(2.625/2.75))*t + .984375) + b;
		}
	}

    void Start () {

        MeshFilter terrainD = this.gameObject.AddComponent<MeshFilter>();


        Mesh terrainMesh = new Mesh();
        terrainD.mesh = terrainMesh;
        var terrainRend = this.gameObject.AddComponent<MeshRenderer>();
        terrainRend.material = material;


        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();

        // This uses the same staggered, unshared-vertex grid as RalsalixLandscape.
        for (int j = 0; j < zSteps - 1; j++)
        {
            float y = (top - bottom) * (j + 0) / zSteps + bottom;
            float y2 = (top - bottom) * (j + 1) / zSteps + bottom;
            for (int i = 0; i < xSteps - 1; i++)
            {
                float x = (right - left) * i / xSteps + left;
                float x2 = (right - left) * (i + 1) / xSteps + left;

                Vector3 p1, p2, p3, p4;
                
                bool pairRow = j%2 == 0;

                float offset = 0.5f*(right - left) / xSteps;

                if(pairRow) {
                    p1 = new Vector3(x, 0, y);
                    p2 = new Vector3(x2, 0, y);
                    p3 = new Vector3(x+offset, 0, y2);
                    p4 = new Vector3(x2 + offset, 0, y2);

                    vertices.Add(p1);
                    vertices.Add(p3);
                    vertices.Add(p2);
                    vertices.Add(p2);
                    vertices.Add(p3);
                    vertices.Add(p4);
                }else {
                    p1 = new Vector3(x + offset, 0, y);
                    p2 = new Vector3(x2 + offset, 0, y);
                    p3 = new Vector3(x, 0, y2);
                    p4 = new Vector3(x2, 0, y2);

                    vertices.Add(p1);
                    vertices.Add(p3);
                    vertices.Add(p4);
                    vertices.Add(p2);
                    vertices.Add(p1);
                    vertices.Add(p4);
                }
              

                Vector3 c = pairRow ? (p1 + p2 + p3)/3 : (p1 + p3 + p4)/3;
                Vector3 c2 = pairRow ? (p4 + p2 + p3) /3 : (p2 + p1 + p4)/3;

                for(int t=0; t<3; t++) {
                uvs.Add(new Vector3(c.x, c.z));
                }
                for(int t=0; t<3; t++) {
                uvs.Add(new Vector3(c2.x, c2.z));
                }
            }
        }

        List<int> indices = new List<int>();
        for (int i = 0; i < vertices.Count; i++)
        {
            indices.Add(i);
        }

        terrainMesh.vertices = vertices.ToArray();
        terrainMesh.triangles = indices.ToArray();
        terrainMesh.uv = uvs.ToArray();

        waves = new List<RalsalixGerstnerWave>();

        for (int i = 0; i < WAVE_COUNT; i++)
        {
            // Every wave shares omega 60, Q 1.5 and amplitude 0.002. Only the direction, the
            // starting phase (0 to 10) and the speed (0.5 to 2) are random.
            RalsalixGerstnerWave wave = new RalsalixGerstnerWave(randomDirection(), 60, 1.5f, 0.002f, Random.Range(0.0f, 10.0f), Random.Range(0.5f, 2.0f));
            waves.Add(wave);
        }
        Update();
    }

   public void OnDrop() {
        dropping = true;
        // This only records the request, so several calls before the next Update still triple
        // speedScale just once.
        dropTime = Time.fixedTime;
    }

    public void OnBreakdown() {
        
    }

	public void Update () {

        if (dropping)
        {
            // The drop triples the scale once.
            speedScale *= 3;
            dropping = false;
        }

        // Each phase grows by speed*speedScale per second; with speed 1 and speedScale 1 at 60
        // frames per second it gains 1/60 per frame. waves holds the WAVE_COUNT entries made in
        // Start, so WAVE_COUNT must not be raised afterwards.
        for (int i = 0; i < WAVE_COUNT; i++)
        {
            var wave = waves[i];
            wave.phase += wave.speed * speedScale * Time.deltaTime;
        }

        // A fresh block each frame applies the values to this renderer only and leaves the shared
        // material untouched.
        MaterialPropertyBlock mpb = new MaterialPropertyBlock();

        // The six lists are filled in the same wave order, so index i in every array belongs to
        // the same wave.
        List <float> Dx = new List<float>(), Dy = new List<float>();
        List<float> omega = new List<float>();
        List<float> Q = new List<float>();
        List<float> amplitude = new List<float>();
        List<float> phase = new List<float>();

        for (int i = 0; i < WAVE_COUNT; i++)
        {
            var wave = waves[i];
            Dx.Add(wave.D.x);
            Dy.Add(wave.D.y);
            omega.Add(wave.omega);
            Q.Add(wave.Q);
            amplitude.Add(wave.amplitude);
            phase.Add(wave.phase);
        }

        mpb.SetFloatArray("Dx", Dx.ToArray());
        mpb.SetFloatArray("Dy", Dy.ToArray());
        mpb.SetFloatArray("omega", omega.ToArray());
        mpb.SetFloatArray("Q", Q.ToArray());
        mpb.SetFloatArray("amplitude", amplitude.ToArray());
        mpb.SetFloatArray("phase", phase.ToArray());
        // Passes 10000, which is 100 squared.
        mpb.SetFloat("sphereRadius", 100 * 100);

        // Rotating world up by the controller orientation gives the direction of the controller's
        // up axis. w is 0 because the value is a direction.
        var gd = GvrController.Orientation * new Vector3(0, 1, 0);
        mpb.SetVector("glitchDirection", new Vector4(gd.x, gd.y, gd.z, 0));

        gameObject.GetComponent<MeshRenderer>().SetPropertyBlock(mpb);
    }
}
