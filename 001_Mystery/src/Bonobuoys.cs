/*
 * Keeps a fixed ring of buoys drifting over the ocean. Start spawns them spacing apart from back.
 * Each frame, Update moves every buoy toward back by speed, with no frame-time scaling, and wraps
 * any buoy that passes back to the far end at a new random x. It sets the buoy on the ocean
 * surface aligned with the normal, and places its light above the surface and dims the light as
 * the camera goes underwater.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bonobuoys : MonoBehaviour
{
    public BonoboLights lights;

    public Bonobocean ocean;

    public GameObject camera;

    public float speed;

    public float left;

    public float right;

    public float spacing;

    public float back;

    public Mesh buoyMesh;

    public Material buoyMaterial;

    public float buoyHeight;

    public Mesh lighthouseMesh;

    public Material lightMaterial;

    public Color lightColor = new Color(0.2f, 0.6f, 0.9f);

    /// <summary>
    /// Used both for spawning and for the wrap distance, so the buoys stay evenly spaced.
    /// </summary>
    private static int BUOY_COUNT = 4;

    public class Buoy
    {
        public BonoboLights.Light light;

        public Vector3 color;

        public float x;

        public float z;

        public GameObject gameObject;

        public Buoy(BonoboLights.Light light_, float x_, float z_, Vector3 color_, GameObject object_)
        {
            this.light = light_;
            this.x = x_;
            this.z = z_;
            this.color = color_;
            this.gameObject = object_;
        }
    }

    public List<Buoy> buoys = new List<Buoy>();

    public void SpawnBuoy(float z)
    {
        var x = Random.Range(left, right);

        // Starts at the origin with zero colour, and Update overwrites both every frame.
        var light = new BonoboLights.Light(new Vector3(0.0f, 0.0f, 0.0f), new Vector3(0.0f, 0.0f, 0.0f));
        var color = new Vector3(lightColor.r, lightColor.g, lightColor.b);

        var lighthouse = new GameObject();
        var renderer = lighthouse.AddComponent<MeshRenderer>();
        renderer.material = buoyMaterial;
        var meshFilter = lighthouse.AddComponent<MeshFilter>();
        meshFilter.mesh = buoyMesh;

        var illuminated = lighthouse.AddComponent<BonoboIlluminated>();
        illuminated.lights = lights;

        buoys.Add(new Buoy(light, x, z, color, lighthouse));
    }

    void Start()
    {
        for (var i = 0; i < BUOY_COUNT; i++)
        {
            SpawnBuoy(back + i * spacing);
        }
    }

    void Update()
    {
        foreach (var b in buoys)
        {
            b.z += -speed;



            if (b.z < back)
            {
                // Jumps one full cycle ahead. With back 0, spacing 10 and 4 buoys, a buoy at -0.5
                // moves to 39.5.
                b.z = b.z + spacing * BUOY_COUNT;

                b.x = Random.Range(left, right);
            }

            var y = ocean.EvaluateHeight(b.x, b.z);

            var normal = ocean.EvaluateNormal(b.x, b.z);

            b.gameObject.transform.position = new Vector3(b.x, y, b.z);

            // Looking at a distant point along the normal aligns the buoy's forward axis with the
            // surface normal.
            b.gameObject.transform.LookAt(new Vector3(b.x, y, b.z) + normal * 999);

            // The light sits buoyHeight along the surface normal, not straight up.
            b.light.position = new Vector3(b.x, y, b.z) + normal * buoyHeight;

            // Fade with depth.
            b.light.color = b.color * MathfUtils.Smoothstep(-ocean.underwaterFalloff, -ocean.underwaterFalloff + 5.0f,
                                 camera.transform.position.y);
        }
    }
}
