/*
 * Builds one mesh holding a small strip for every boid and drives its shader each frame. Start
 * makes a 14-vertex, 6-quad strip template and copies it once per texel of a square boidTexSize
 * grid, with each vertex carrying that boid's texture lookup coordinates. It then attaches a
 * MeshFilter and a MeshRenderer with a new material. Update advances the flap and size-variation
 * phases and fills a MaterialPropertyBlock from sourceBoids, textureGenerator and the tuning
 * fields. It then lets glowWave add its values, applies the block, and picks the illuminator's
 * light set from whether the camera is underwater.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BonoboidsGPU : MonoBehaviour
{
    public BoidParams boidParams;
    int boidTexSize;

    public Shader shader;
    Material material;

    public float flapSpeed;
    [Range(0f, 1f)]
    public float flapScale = 1f;
    public float fishFlapScale = 20f;
    float flapOffset;

    [Range(0f, 1f)]
    public float boidSize = 0.01f;
    public Color baseColor;
    public float alignmentSpeed;

    public BonoboidsTexture textureGenerator;

    [Range(0f, 1f)]
    public float colourMapMode;

    public float sizeVariationAmplitude;
    public float sizeVariationSpread;
    public float sizeVariationOffset;
    public float sizeVariationOffsetSpeed = 0.1f;

    public BonoboidSourceTransform sourceTransformA;
    public BonoboidSourceTransform sourceTransformB;
    public GPUBoidsSource sourceBoids;

    RenderTexture debugPositions;

    public BonoboGlowWave glowWave;
    public BonoboIlluminated illuminator;
    public BonoboMain main;

    void Start()
    {
        boidTexSize = Mathf.FloorToInt(Mathf.Sqrt(boidParams.NUM_BOIDS));

        // init vertices and related boid-coords (uvs)
        List<Vector4> uvs = new List<Vector4>(); // xy = point on boid, w = index of the boid this vert belongs to
        List<int> inds = new List<int>(); // progressive indices

        // i runs from -3 to 3, giving 7 columns of 2 vertices (14 in all) with x stepping from -1
        // to 1 in thirds.
        int length = 3;
        for (int i = -length; i <= length; i++)
        {
            float f = ((float)i) / ((float)length); /// 2d point on boid
            uvs.Add(new Vector4(f, -1f, 0f, 0f));
            uvs.Add(new Vector4(f, 1f, 0f, 0f));
        }

        // One quad between each pair of neighbouring columns: 6 quads of two triangles each, 36
        // indices per boid.
        for (int i = 0; i < length * 2 + 1 - 1; i++)
        {
            // Column i's bottom vertex is 2i and its top is 2i+1, so the triangles are (t, t+2,
            // t+3) and (t+3, t+1, t).
            int t = i * 2;
            inds.Add(t);
            inds.Add(t + 2);
            inds.Add(t + 3);
            inds.Add(t + 3);
            inds.Add(t + 1);
            inds.Add(t);
        }

        List<Vector3> outVertices = new List<Vector3>();
        List<Vector4> outUvs = new List<Vector4>();
        List<int> outIndices = new List<int>();

        for (int i = 0; i < boidTexSize; i++)
        {
            for (int j = 0; j < boidTexSize; j++)
            {
                // Row-major boid index, matching the texel order of the position texture.
                int indIndex = i * boidTexSize + j;

                // The +0.5 samples the texel centre: with boidTexSize 4, j = 0 gives u = 0.125.
                float u = ((float)j + 0.5f) / (float)boidTexSize; // lookup coords
                float v = ((float)i + 0.5f) / (float)boidTexSize;
                // randomly assigned to draw earlier/later (so flying towards camera doesn't look all the same)
                float w = UnityEngine.Random.Range(0f, 1f);

                // set the lookup coords in uvs, so all verts belonging to the boid have some lookup coords
                for (int k = 0; k < uvs.Count; k++)
                {
                    // The vertex position stores lookup data rather than a place in space: xy are
                    // the texel coordinates and z is the random draw-order value.
                    outVertices.Add(new Vector3(u, v, w));
                    // override the second uv (.zw)) from the uvs vertices. Thus assigning boidData index to each vert
                    uvs[k] = new Vector4(uvs[k].x, uvs[k].y, 0, indIndex);
                }

                // add the indices for each boid
                outUvs.AddRange(uvs);
                // Each boid appended 14 vertices in order, so boid n's vertices start at n × 14.
                int offset = indIndex * uvs.Count;
                for (int i2 = 0; i2 < inds.Count; i2++)
                {
                    outIndices.Add(offset + inds[i2]);
                }
            }
        }

        // make mesh
        Mesh mesh = new Mesh();
        // 16-bit indices reach only 65535 vertices, 4681 boids of 14 vertices each.
        if (outVertices.Count > 65535) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.vertices = outVertices.ToArray();
        mesh.SetUVs(0, outUvs);
        mesh.triangles = outIndices.ToArray();

        // Huge bounds stop frustum culling from hiding the mesh, because the stored vertex
        // coordinates all lie inside the unit cube.
        float max = 10000f;
        mesh.bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(max, max, max));

        MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
        meshFilter.mesh = mesh;

        // make mesh renderer
        MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();

        // The material is created once here; per-frame values go through a property block in
        // Update.
        meshRenderer.material = new Material(shader);

        // setup debug position texture
        debugPositions = GPUtils.GPUtils.createFloatTex(boidTexSize);
        float[] data = new float[boidParams.NUM_BOIDS * 4];
        int byteIndex = 0;
        for (int j = 0; j < boidTexSize; j++)
        {
            for (int i = 0; i < boidTexSize; i++)
            {
                Vector3 pos = UnityEngine.Random.onUnitSphere * 20f;
                data[byteIndex] = pos.x;
                data[byteIndex + 1] = pos.y;
                data[byteIndex + 2] = pos.z;
                data[byteIndex + 3] = 0;

                byteIndex += 4;
            }
        }
        GPUtils.GPUtils.setFloatingPointRenderTexture(debugPositions, data);


    }

    void Update()
    {
        // The flap phase runs faster by fishFlapScale underwater and wraps at 2π, so the float
        // keeps its precision over long runs.
        flapOffset += flapSpeed * Time.deltaTime * (main.cameraIsUnderwater ? fishFlapScale : 1f);
        flapOffset = flapOffset % (2f * Mathf.PI);

        sizeVariationOffset += Time.deltaTime * sizeVariationOffsetSpeed;

        // A new block is filled every frame and applied to this object's renderer; each property
        // name must match the shader's.
        MaterialPropertyBlock properties = new MaterialPropertyBlock();
        properties.SetTexture("_PositionsTexture", sourceBoids.positionTexture);
        properties.SetTexture("_VelocitiesTexture", sourceBoids.veloctityTexture);
        properties.SetTexture("_NormalsTexture", sourceBoids.normalsTexture);
        properties.SetTexture("_ColourTexture", textureGenerator.texture);
        properties.SetFloat("_ColourMapMode", colourMapMode);
        properties.SetFloat("_FlapScale", flapScale);
        properties.SetFloat("_Size", boidSize);
        properties.SetVector("_AlignmentVelocity", new Vector4(0f, 0f, alignmentSpeed, 0f));
        properties.SetFloat("_FlapOffset", flapOffset);
        properties.SetFloat("_SizeVariationAmplitude", sizeVariationAmplitude);
        properties.SetFloat("_SizeVariationSpread", sizeVariationSpread);
        properties.SetFloat("_SizeVariationOffset", sizeVariationOffset);
        properties.SetColor("_BaseColour", baseColor);

        // Crossfade is either 1 or 0: sourceCrossfade of 1.5 gives 1, while exactly 1 or 0.5 give
        // 0.
        float textureCrossfade = textureGenerator.sourceCrossfade > 1f ? 1f : 0f;

        // glowWave writes its own parameters into the same block before the block is applied.
        glowWave.SetMaterialPropertyBlockParams(properties, textureCrossfade);

        gameObject.GetComponent<MeshRenderer>().SetPropertyBlock(properties);

        // update illuminator

        if (main.cameraIsUnderwater)
        {
            illuminator.lightSet = BonoboLights.LightSet.UNDERWATER_LIGHTS;
        }
        else
        {
            illuminator.lightSet = BonoboLights.LightSet.POLE_LIGHTS;
        }
    }
}
