/*
 * Scrolls a procedurally generated terrain by treating a float render texture as a ring buffer of
 * height rows. Awake builds a grid mesh and the texture. Each Update advances currentRow by the
 * world speed converted to rows. Whenever its integer part changes, the setHeight shader writes
 * one new row with the current noise settings, and those settings are stored in rowParameters at
 * the same slot. The CPU-side EvaluateHeight repeats the noise with the stored settings so height
 * queries match the written rows, and the terrain material gets the texture and start row every
 * frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BonoboTerrain : MonoBehaviour, IGreebleSurface {

    public BonoboMain main;
    public Bonobocean ocean;
    public BonoboGlowWave glowWave;

	private Mesh mesh;

	public int horizontalDivisions = 100;
	public int verticalDivisions = 100;

	public float front;
	public float back;
	public float left;
	public float right;

    public float fogFraction = 0.5f;

    public Shader terrainShader;


    /// <summary>
    /// Fractional number of rows scrolled so far; its integer part modulo verticalDivisions picks
    /// the ring-buffer slot that is written next.
    /// </summary>
    [SOIgnore]
    public float currentRow = 0f;

    public Shader setHeightShader;
    private Material setHeightMaterial; 

    public Shader clearHeightShader;
    private Material clearHeightMaterial;

    public RenderTexture heightsTexture;

    /// <summary>
    /// Snapshot of the noise inputs used when one row was written, so height queries on that row
    /// can reproduce it after the live settings change.
    /// </summary>
    private class TerrainParameters
    {
        public float currentRow;
        public float noiseBase;
        public float frequency;
        public float lacunarity;
        public float H;
        public float offset;
        public float scale;
        public float carve;
        public float terraceSteepness;
        public float terraceStepMin;
        public float terraceStepMax;
        public float terraceFrequency;
        public TerrainParameters(float currentRow_, float noiseBase_, float frequency_, float lacunarity_, float H_, float offset_, float scale_, float carve_, float terraceSteepness_,
            float terraceStepMin_, float terraceStepMax_, float terraceFrequency_)
        {
            currentRow = currentRow_;
            noiseBase = noiseBase_;
            frequency = frequency_;
            lacunarity = lacunarity_;
            H = H_;
            offset = offset_;
            scale = scale_;
            carve = carve_;
            terraceSteepness = terraceSteepness_;
            terraceStepMin = terraceStepMin_;
            terraceStepMax = terraceStepMax_;
            terraceFrequency = terraceFrequency_;
        }
    }

    /// <summary>
    /// One snapshot per texture row, indexed by the same slot as the rows of heightsTexture.
    /// </summary>
    private TerrainParameters[] rowParameters;

    private Texture2D sourceTexture; 

    [Range(2.0f, 3.0f)]
    public float noiseLacunarity;

    [Range(0.0f, 1.0f)]
    public float noiseH;

    public float noiseScale;

    [Range(0.0f, 1.0f)]
    public float noiseOffset;

    public float noiseFrequency;

    [Range(0.0f, 1.0f)]
    public float carve;

    public float noiseBase;

    [Range(0.0f, 2.0f)]
    public float terraceSteepness;

    public float terraceStepMin;
    public float terraceStepMax;

    public float terraceFrequency;

    public float maxZ;


	/// <summary>
	/// Draws a quad from (x1, y1) to (x2, y2) in 0..1 viewport coordinates into dest, once per
	/// material pass, with texture v running from 1 at y1 to 0 at y2; Update uses it to overwrite a
	/// single horizontal band.
	/// </summary>
	static void DrawLowLevelQuad (float x1, float y1, float x2, float y2, RenderTexture dest, Material material){
		RenderTexture.active = dest;
		GL.PushMatrix();
		GL.LoadOrtho();
		for (int i = 0; i < material.passCount; ++i){
			material.SetPass(i);
			GL.Begin(GL.QUADS);
			var top = 1.0f;
			var bottom = 0.0f;
			GL.TexCoord2 ( 0.0f, top );
			GL.Vertex3(x1, y1, 0.1f);
			GL.TexCoord2 ( (1.0f ), top );
			GL.Vertex3 (x2, y1, 0.1f);
			GL.TexCoord2 ( (1.0f ), bottom);
			GL.Vertex3 (x2, y2,  0.1f);
			GL.TexCoord2 ( (0.0f ), bottom );
			GL.Vertex3 (x1, y2,  0.1f);
			GL.End();
		}
		GL.PopMatrix();
	}

	// Use this for initialization
	void Awake () {
		var vertices = new List <Vector3>();
		var uvs = new List <Vector4>();


		// Vertices carry raw grid indices in both position and UV0 rather than world coordinates;
		// with 100 horizontal divisions, the vertex at x 3, z 2 sits at list index 2 * 100 + 3 =
		// 203.
		for ( int z = 0; z < verticalDivisions; z++){
			for ( int x = 0; x < horizontalDivisions; x ++){
				vertices.Add( new Vector3( x, z, 0));
				uvs.Add( new Vector4( x, z, 0, 0 ));
			}
		}

		var triangles = new List <int> ();
		// Two triangles per grid cell; with 100 columns, the cell at index 0 gives (0, 101, 1) and
		// (101, 0, 100).
		for ( int z = 0; z < verticalDivisions -1; z++){
			for ( int x = 0; x < horizontalDivisions -1; x ++){
				var index = z * horizontalDivisions + x;
				var indexR = index + 1; 
				var indexU = index + horizontalDivisions;
				var indexUR = indexU + 1;

				triangles.Add( index );
				triangles.Add( indexUR );
				triangles.Add( indexR );

				triangles.Add( indexUR );
				triangles.Add( index );
				triangles.Add( indexU );
			}
		}

        var mesh = new Mesh();
        mesh.vertices = vertices.ToArray();
        mesh.SetUVs(0, uvs);
        mesh.triangles = triangles.ToArray();

        // Oversized bounds keep frustum culling, which tests these bounds, from dropping a mesh
        // whose positions are only grid indices.
        var bound = 10000;
        mesh.bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(bound, bound, bound));

        var meshFilter = gameObject.AddComponent<MeshFilter>();
        meshFilter.mesh = mesh;

        // The MeshFilter is added here, but the MeshRenderer must already be on the object, or
        // this lookup finds nothing.
        var meshRenderer = gameObject.GetComponent<MeshRenderer>();
        meshRenderer.material = new Material(terrainShader);

        // One texel per grid vertex; point filtering keeps neighbouring rows from blending, and
        // repeat wrapping suits the ring-buffer layout.
        heightsTexture = new RenderTexture(horizontalDivisions, verticalDivisions, 0, RenderTextureFormat.ARGBFloat);
        heightsTexture.filterMode = FilterMode.Point;
        heightsTexture.wrapMode = TextureWrapMode.Repeat;

        // Placeholder snapshots use scale 0, so the noise term becomes 0 and terrace(0, 1, 1)
        // returns 0; a height query on a row not yet written therefore returns -100.
        rowParameters = new TerrainParameters[verticalDivisions];
        for (int i = 0; i < verticalDivisions; i++)
        {
            rowParameters[i] = new TerrainParameters( 0, -100.0f, 1.0f, 1.0f, 1.0f, 1.0f, 0.0f,
                1.0f, 1.0f, 1.0f, 1.0f, 1.0f);
        }
        TextureUtils.ClearRenderTexture(heightsTexture);

        setHeightMaterial = new Material(setHeightShader);
        clearHeightMaterial = new Material(clearHeightShader);
    }

    void Start()
    {
        // Fills the height texture with noiseBase before any row is generated; it needs
        // clearHeightMaterial, which Awake creates.
        Clear(noiseBase);
    }

    public void Clear(float clearHeight)
    {
        clearHeightMaterial.SetFloat("_ClearHeight", clearHeight);
        Graphics.Blit(sourceTexture, heightsTexture, clearHeightMaterial);
    }

    /// <summary>
    /// Quantises height into steps of stepSize. The first 1 / (1 + steepness) of each step rises
    /// faster and the rest stays flat. With stepSize 1 and steepness 1, 2.2 maps to 2.4 and 2.7
    /// maps to 3; steepness 0 returns the height unchanged.
    /// </summary>
    private static float terrace(float height, float stepSize, float steepness)
    {
        var stepsTaken = HLSL.floor(height / stepSize);
        var distanceToNextStep = (height - stepsTaken * stepSize) / stepSize;
        var stepHeight = HLSL.min((1 + steepness) * distanceToNextStep, 1);
        return (stepsTaken + stepHeight) * stepSize;
    }

    /// <summary>
    /// CPU mirror of the height noise, taking the same inputs Update passes to setHeightMaterial;
    /// pos runs from 0 to _Divisions.x across the width and uses the row number as its second
    /// coordinate.
    /// </summary>
    private static float EvaluateHeight(float textureX, float currentRow, float2 _Divisions, float _CurrentRow, float _Base, float _Frequency, float _Lacunarity, float _H, float _Offset, float _Scale, float _Carve,
        float _TerraceSteepness, float _TerraceStepMin, float _TerraceStepMax, float _TerraceFrequency, int numOctaves = 8)
    {
        var pos = new float2(textureX * _Divisions.x, _CurrentRow);
        var height = _Base;
        var scaledPosition = new float3(pos * _Frequency, 0);
        var frequencyMultiplier = 1.0f;
        var v = BonoboNoise.snoise(scaledPosition * frequencyMultiplier) + _Offset;
        var remainingStrength = v;
        frequencyMultiplier *= _Lacunarity;

        for (int i = 0; i < numOctaves; i++)
        {
            // Sharper hills when they're higher up the mountain
            remainingStrength = HLSL.min(remainingStrength, 1);
            // Each octave multiplies frequency by lacunarity and scales its noise by frequency^-H;
            // with lacunarity 2 and H 1, the first loop octave is weighted 0.5 and the next 0.25.
            // It is also scaled by the running product of earlier contributions, capped at 1.
            var frequencyNoise = BonoboNoise.snoise(scaledPosition * frequencyMultiplier) + _Offset;
            var frequencyComponent = frequencyNoise * HLSL.pow(frequencyMultiplier, -_H);
            v += remainingStrength * frequencyComponent;
            remainingStrength *= frequencyComponent;
            frequencyMultiplier *= _Lacunarity;
        }

        // Carves a valley along the centre: the two smoothsteps sum to 0 at textureX 0.5 and to 1
        // once textureX is at least carve away from it, so with carve 0.2 full height returns at
        // 0.3 and 0.7.
        v *= HLSL.smoothstep(0.5f, 0.5f - _Carve, textureX) + HLSL.smoothstep(0.5f, 0.5f + _Carve, textureX);

        v *= _Scale;

        var terraceNoise = BonoboNoise.snoise(new float3(pos * _TerraceFrequency, 0));

        // Maps terrace noise n to a step size between the two limits; n = -1 gives terraceStepMin
        // and n = 1 gives terraceStepMax.
        var stepSize = _TerraceStepMin + ((terraceNoise * 0.5f + 0.5f) * (_TerraceStepMax - _TerraceStepMin));
        v = terrace(v, stepSize, _TerraceSteepness);

        height += v;
        return height;
    }

    /* looks up row parameters in rowParameters */
    public float EvaluateHeight(float worldX, float worldZ, out float depression, int numOctaves = 8)
    {
        var textureX = (worldX - left) / (right - left);

        // World z becomes a slot. With 100 divisions, back 0 and front 200, worldZ 50 gives 25;
        // with currentRow 130.4, the offset 30.4 makes r 55.4, so slot 55 is used. Callers are
        // expected to keep worldZ at or beyond back so r stays non-negative.
        var r = verticalDivisions * (worldZ - back) / (front - back);
        r += currentRow % verticalDivisions;
        r %= verticalDivisions;

        var currentParameters = rowParameters[Mathf.FloorToInt(r)];
        var baseHeight = EvaluateHeight(textureX, currentParameters.currentRow, new float2(horizontalDivisions, verticalDivisions), currentParameters.currentRow, currentParameters.noiseBase,
            currentParameters.frequency, currentParameters.lacunarity, currentParameters.H, currentParameters.offset, currentParameters.scale, currentParameters.carve,
            currentParameters.terraceSteepness, currentParameters.terraceStepMin, currentParameters.terraceStepMax, currentParameters.terraceFrequency, numOctaves);

        // Reduce terrain height  around camera
        var cameraPos = Camera.main.transform.position;
        // The weight is 1 at the camera and 0 beyond 20 units; the z distance is scaled by 0.2, so
        // the zone reaches 100 units along z.
        var distanceWeight = MathfUtils.Smoothstep(20.0f, 0f, new Vector2(cameraPos.x - worldX, (cameraPos.z - worldZ) * 0.2f).magnitude);
        // Near the camera, height is capped at camera height minus 10, never below 1. With
        // baseHeight 50 and camera y 30, the result at the camera itself is 20, with depression
        // 30.
        var fixHeight = Mathf.Lerp(baseHeight, Mathf.Min(baseHeight, Mathf.Max(cameraPos.y - 10.0f, 1.0f)), distanceWeight);
        depression = baseHeight - fixHeight;
        return fixHeight;
    }

    // Evaluates the height using the current noise settings
    public float EvaluateInstantaneousHeight(float worldX)
    {
        // Uses the live noise fields and currentRow instead of a stored snapshot, matching the
        // inputs Update sends to the shader when it writes a row.
        var textureX = (worldX - left) / (right - left);

        return EvaluateHeight(textureX, currentRow, new float2(horizontalDivisions, verticalDivisions), currentRow, noiseBase, noiseFrequency,
                     noiseLacunarity, noiseH, noiseOffset, noiseScale, carve, terraceSteepness,
                     terraceStepMin, terraceStepMax, terraceFrequency);
    }

    public float EvaluateHeight(float worldX, float worldZ)
    {
        float depression;
        return EvaluateHeight(worldX, worldZ, out depression);
    }

    public float GetDepression()
    {
        var cameraPos = Camera.main.transform.position;
        float depression;
        EvaluateHeight(cameraPos.x, cameraPos.z, out depression);
        return depression;
    }

    private BonoboNormalColourSettings GetColorSettings()
    {
        // Blends from the previous stage's terrain colours to the current stage's over the first
        // 0.4 of timeInStage.
        var mixColors = MathfUtils.Smoothstep(0.0f, 0.4f, main.timeInStage);
        return BonoboNormalColourSettings.Lerp(main.GetPreviousStageController().terrainColourSettings,
            main.GetCurrentStageController().terrainColourSettings, mixColors);
    }

    // Update is called once per frame
    void Update()
    {
        // World depth covered by one row. With front - back of 200 and 100 divisions it is 2, so a
        // speed of 1 per frame scrolls 0.5 rows.
        var visibleDepth = (front - back) / verticalDivisions;
        var scrollSpeed = main.GetSpeed() / visibleDepth;

        currentRow += scrollSpeed;

        // True when currentRow crosses an integer this frame; if scrollSpeed exceeds one row, only
        // the latest slot is written.
        var newRowGenerated = Mathf.Floor(currentRow) > Mathf.Floor(currentRow - scrollSpeed);

        if (newRowGenerated)
        {
            setHeightMaterial.SetVector("_Divisions", new Vector4(horizontalDivisions, verticalDivisions));
            setHeightMaterial.SetFloat("_CurrentRow", currentRow);
            setHeightMaterial.SetFloat("_Lacunarity", noiseLacunarity);
            setHeightMaterial.SetFloat("_Scale", noiseScale);
            setHeightMaterial.SetFloat("_H", noiseH);
            setHeightMaterial.SetFloat("_Offset", noiseOffset);
            setHeightMaterial.SetFloat("_Base", noiseBase);
            setHeightMaterial.SetFloat("_Carve", carve);
            setHeightMaterial.SetFloat("_Frequency", noiseFrequency);
            setHeightMaterial.SetFloat("_TerraceSteepness", terraceSteepness);
            setHeightMaterial.SetFloat("_TerraceStepMin", terraceStepMin);
            setHeightMaterial.SetFloat("_TerraceStepMax", terraceStepMax);
            setHeightMaterial.SetFloat("_TerraceFrequency", terraceFrequency);

            // Slot for the new row; currentRow 130.4 with 100 divisions gives 30, so the quad
            // covers v 0.30 to 0.31 of the texture.
            var currentRowMod = Mathf.Floor(currentRow % verticalDivisions);


            DrawLowLevelQuad(0, currentRowMod / verticalDivisions, 1.0f, (currentRowMod + 1) / verticalDivisions, heightsTexture, setHeightMaterial);
            DebugGraph.Log(currentRow, Color.red);
        
            // Stored at the same slot, so CPU queries for this row use the settings the shader
            // just used.
            rowParameters[(int )currentRowMod] = new TerrainParameters(currentRow, noiseBase , noiseFrequency, noiseLacunarity, noiseH, noiseOffset, noiseScale, carve, 
                terraceSteepness, terraceStepMin, terraceStepMax, terraceFrequency);
        }
        var meshRenderer = GetComponent<MeshRenderer>();
        // Renderer.material returns the renderer's own material instance, so these per-frame
        // values stay off the shared asset.
        var material = meshRenderer.material;
        material.SetTexture("_HeightsTexture", heightsTexture);
        material.SetFloat("_StartRow", currentRow % verticalDivisions);
        material.SetFloat("_Front", front);
        material.SetFloat("_Back", back);
        material.SetFloat("_Left", left);
        material.SetFloat("_Right", right);
        material.SetFloat("_FogFraction", fogFraction);
        material.SetVector("_Divisions", new Vector4(horizontalDivisions, verticalDivisions));
        material.SetFloat("_MaxZ", maxZ);
        material.SetMatrix("_NormalColourMatrix", GetColorSettings().getMatrix() );
        glowWave.SetMaterialParams(material);
        // The terrain is hidden when maxZ does not reach past back, or while the camera is
        // underwater.
        meshRenderer.enabled = maxZ > back && !main.cameraIsUnderwater;

    }

    public float GetMaxZ()
    {
        return maxZ;
    }

    /// <summary>
    /// The IGreebleSurface queries report a flat surface at y 0 with an up normal, not the
    /// generated heights.
    /// </summary>
    public float GetY()
    {
        return 0f;
    }

    public Vector3 EvaluateNormal(float x, float z)
    {
        return Vector3.up;
    }

    public float GetFront()
    {
        return front;
    }

    public float GetBack()
    {
        return back;
    }
}
