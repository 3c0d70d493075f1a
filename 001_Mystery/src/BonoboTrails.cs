/*
 * Draws trailCount ribbon trails whose history lives in a float render texture: each column is one
 * trail, and the first row holds its newest point. The CPU keeps only a head per trail, moving it
 * one unit along z plus a steering-driven y each frame. Update writes all heads into the first
 * row, blits the texture through the moveBack shader into tempTexture and swaps the two, and the
 * trail material reads the result. When a head's frame lifetime runs out, it respawns near the
 * camera and its whole column is overwritten. The spawn spread widens with the steering target's
 * vertical distance from the stage start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BonoboTrails : MonoBehaviour {


	public int trailCount;
	public int pointsPerTrail;
	public float lineWidth;
	public float irradianceScale;
	public float irradianceMax;
    public Shader trailShader;

    public float spawnBounds;
    public float maxSpawnBounds;
    public float minSpawnBounds;

    public float lifetime;
    public BonoboMain main;
    public BonoboSteer steering;

    public GameObject camera;
    public float spawnZ;

    private Texture2D headsTexture;
    private Texture2D columnTexture;
    /// <summary>
    /// Swapped with tempTexture on every Update, so this field refers to a different texture each
    /// frame, and the material is re-pointed after each swap.
    /// </summary>
    private RenderTexture positionsTexture;
    private RenderTexture velocitiesTexture;
    public bool freezeY = false;

    public Shader moveBackShader;
    private Material moveBackMaterial;

    public Shader setHeadShader;
    private Material setHeadMaterial;

    private RenderTexture tempTexture;

    public BonoboIlluminated illuminator;

    public float indicatorStrength;
    /// <summary>
    /// Smoothed copy of indicatorStrength, moved toward it by indicatorStrengthSmoothing each
    /// frame.
    /// </summary>
    private float currentIndicatorStrength;

    [Range(0, 1)]
    public float indicatorStrengthSmoothing;

    /// <summary>
    /// CPU state of one trail head; lifetime counts down in frames, not seconds.
    /// </summary>
    private class Trail
    {
        public Vector3 position;
        public Vector3 velocity;
        public float lifetime;
        public Trail(Vector3 position_, Vector3 velocity_, float lifetime_)
        {
            position = position_;
            velocity = velocity_;
            lifetime = lifetime_;
        }
    }


    private List<Trail> trails = new List<Trail>();

	
	/// <summary>
	/// swapOrientation is fixed at true, so v always runs from 1 at y1 to 0 at y2 across the quad
	/// drawn into dest.
	/// </summary>
	static void DrawLowLevelQuad (float x1, float y1, float x2, float y2, RenderTexture dest, Material material){
		RenderTexture.active = dest;
		var swapOrientation = true;
		GL.PushMatrix();
		GL.LoadOrtho();
		for (int i = 0; i < material.passCount; ++i){
			material.SetPass(i);
			GL.Begin( GL.QUADS );
            float top, bottom;
            if (swapOrientation)
            {
                top = 1.0f;
                bottom = 0.0f;
            }
            else
            {
                top = 0.0f;
                bottom = 1.0f;
            }

            GL.TexCoord2(0.0f, top);
            GL.Vertex3(x1, y1, 0.1f);
            GL.TexCoord2((1.0f ), top );
            GL.Vertex3 (x2, y1, 0.1f);
            GL.TexCoord2((1.0f ), bottom);
            GL.Vertex3 (x2, y2,  0.1f);
            GL.TexCoord2((0.0f ), bottom );
            GL.Vertex3 (x1, y2,  0.1f);
             
            GL.End();
		}
		GL.PopMatrix();
	}

	/// <summary>
	/// Trails run across the width and points along the height, one texel each; point filtering
	/// keeps texels from mixing.
	/// </summary>
	private RenderTexture CreateDataTexture(){
	  var texture = new RenderTexture (trailCount, pointsPerTrail, 0, RenderTextureFormat.ARGBFloat);
	  texture.wrapMode = TextureWrapMode.Clamp;
	  texture.filterMode = FilterMode.Point;
	  texture.Create ();
	  return texture;
	}

	/// <summary>
	/// Two vertices per trail point, at z -1 and +1, form the two edges of a ribbon. x and y are
	/// texel-centre coordinates, so with trailCount 4, trail 1 sits at x 0.375. Point i of trail j
	/// is vertex (j * pointsPerTrail + i) * 2.
	/// </summary>
	private Mesh CreateMesh(){
		var mesh = new Mesh ();

		var vertices = new List <Vector3>();
		for ( int j = 0; j < trailCount; j++){
			for ( int i = 0; i < pointsPerTrail; i ++){
				var trailIndex = ( j + 0.5f ) / trailCount;
				var pointIndex = ( i + 0.5f ) / pointsPerTrail;
				vertices.Add( new Vector3 ( trailIndex, pointIndex, -1));
				vertices.Add( new Vector3 ( trailIndex, pointIndex, 1));
			}
		}

		var triangles = new List <int> ();
		// Each step joins one point's edge pair to the next point's pair; with 3 points, trail 0
		// gives (0, 2, 3), (3, 1, 0), (2, 4, 5) and (5, 3, 2).
		for ( int i = 0; i < trailCount; i ++){
			var startIndex = i * pointsPerTrail * 2;
			for ( int j = 0; j < pointsPerTrail - 1; j++){
				var vertexIndex = startIndex + j * 2;
				var left = vertexIndex + 1;
				var right = vertexIndex + 2;
				var rightLeft = vertexIndex + 3;
				triangles.Add(  vertexIndex );
				triangles.Add(  right );
				triangles.Add(  rightLeft );

				triangles.Add(  rightLeft );
				triangles.Add(  left );
				triangles.Add(  vertexIndex );
			}
		}

		mesh.SetVertices (vertices);
		mesh.SetTriangles (triangles, 0);
		// Huge bounds keep culling from dropping a mesh whose vertices hold texture coordinates,
		// not world positions.
		var bound = 1000000000;
		mesh.bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(bound, bound, bound));
		return mesh;

	}

    // Use this for initialization
    void Start()
    {
        // Random starting lifetimes between 0 and lifetime stagger the respawns.
        for (int i = 0; i < trailCount; i++)
        {
            Vector3 position = new Vector3(UnityEngine.Random.Range(-spawnBounds / 2.0f, spawnBounds / 2.0f),
                                                    UnityEngine.Random.Range(-spawnBounds / 2.0f, spawnBounds / 2.0f),
                                                    spawnZ);

            Vector3 velocity = new Vector3(0, 0, 1);
            trails.Add( new Trail( position, velocity, UnityEngine.Random.Range(0, lifetime)));
        }

        positionsTexture = CreateDataTexture();
        velocitiesTexture = CreateDataTexture();
        tempTexture = CreateDataTexture(); 

        var positionsData = new List<Vector4>();
        var velocitiesData = new List<Vector4>();

        // Filled with points in the outer loop and trails in the inner loop, so entry j *
        // trailCount + i belongs to trail i, point j; SetAll replaces these random positions if
        // Update runs on frame 1.
        for (int j = 0; j < pointsPerTrail; j++)
        {
            for (int i = 0; i < trailCount; i ++)
            {
                positionsData.Add(new Vector4(UnityEngine.Random.Range(-10f, 10f), UnityEngine.Random.Range(-10f, 10f), UnityEngine.Random.Range(-10f, 10f),0));
                velocitiesData.Add(UnityEngine.Random.onUnitSphere);
            }
        }
        TextureUtils.SetFloatingPointRenderTexture(positionsTexture, positionsData.ToArray());
        TextureUtils.SetFloatingPointRenderTexture(velocitiesTexture, velocitiesData.ToArray());

        var mesh = CreateMesh();
        var meshRenderer = gameObject.AddComponent<MeshRenderer>();
        meshRenderer.material = new Material(trailShader);

        var meshFilter = gameObject.AddComponent<MeshFilter>();
        meshFilter.mesh = mesh;

        // One texel per trail holds the heads, and a single texel is used to fill one column.
        headsTexture = new Texture2D(trailCount, 1, TextureFormat.RGBAFloat, mipChain: false);
        columnTexture = new Texture2D(1, 1, TextureFormat.RGBAFloat, mipChain: false);

        moveBackMaterial = new Material(moveBackShader);
        setHeadMaterial = new Material(setHeadShader);
    }

    /// <summary>
    /// Stretches the trailCount-wide heads texture over the first row only, giving each trail
    /// column its current head.
    /// </summary>
    public void SetHeads(List<Vector4> headPositions)
    {
        TextureUtils.SetFloatingPointTexture(headsTexture, headPositions.ToArray());
        setHeadMaterial.SetTexture("_MainTex", headsTexture);
        DrawLowLevelQuad(0, 0, 1, 1.0f / pointsPerTrail, positionsTexture, setHeadMaterial);
    }

    /// <summary>
    /// Fills the whole column of trail index with one position, so a respawned trail starts
    /// collapsed at its spawn point instead of stretching from its old place; with trailCount 8,
    /// index 3 covers x 0.375 to 0.5.
    /// </summary>
    public void SetTrailColumn(Vector3 headPosition, int index)
    {
        var positions = new Vector3[] { headPosition };
        TextureUtils.SetFloatingPointTexture(columnTexture, positions);
        setHeadMaterial.SetTexture("_MainTex", columnTexture);
        DrawLowLevelQuad(((float)index) / trailCount, 0, ((float)(index + 1)) / trailCount, 1, positionsTexture, setHeadMaterial);
    }

    /// <summary>
    /// Writes the heads into every row of the texture; each call creates a new texture.
    /// </summary>
    public void SetAll(List<Vector4> headPositions)
    {
        var headTexture = TextureUtils.CreateFloatingPointTextureFromData(trailCount, 1, headPositions.ToArray());
        setHeadMaterial.SetTexture("_MainTex", headTexture);
        DrawLowLevelQuad(0, 0, 1, 1, positionsTexture, setHeadMaterial);
    }

    private void UpdateTrails()
    {
        // The factor is 0 at the stage start height and 1 at 100 units from it, then reduced by up
        // to 0.5 over the first 30 seconds of the stage. A 60-unit gap at 15 seconds gives 0.6 -
        // 0.25 = 0.35.
        var currentTargetZ = Mathf.Clamp01(Mathf.Abs(steering.target.y - main.stageTriggerManager.startY) / 100.0f);
        currentTargetZ = Mathf.Clamp01(currentTargetZ - Mathf.Clamp01(main.timeInStage / 30.0f) * 0.5f);
        
        spawnBounds = Mathf.Lerp(minSpawnBounds, maxSpawnBounds, currentTargetZ);

        for (int i = 0; i < trailCount; i++)
        {
            var trail = trails[i];

            // Moves by the velocity computed last frame; the new velocity is worked out below.
            trail.position += trail.velocity;

            var indicatorAccel = 0f;
            if (!freezeY)
            {
                // Negative strength weights trails more as y nears yLimitHigh, and positive
                // strength more as y nears yLimitLow; with freezeY set or zero strength, the
                // acceleration stays 0.
                if (currentIndicatorStrength < 0)
                {
                    indicatorAccel = MathfUtils.Smoothstep(steering.yLimitLow, steering.yLimitHigh, trail.position.y) *
                        currentIndicatorStrength;
                }
                else if (currentIndicatorStrength > 0)
                {
                    indicatorAccel = MathfUtils.Smoothstep(steering.yLimitHigh, steering.yLimitLow, trail.position.y) * currentIndicatorStrength;
                }
            }
            // Vertical speed grows with the trail's z, so farther heads bend more, while z speed
            // stays 1.
            trail.velocity = new Vector3(0, trail.position.z * indicatorAccel, 1);

            trail.lifetime--;
            // Respawns at spawnZ in front of the camera, within spawnBounds in x and y.
            if (trail.lifetime < 0)
            {
                trail.lifetime = lifetime;
                var spawnPosition = camera.transform.position + new Vector3(UnityEngine.Random.Range(-spawnBounds / 2.0f, spawnBounds / 2.0f),
                                                    UnityEngine.Random.Range(-spawnBounds / 2.0f, spawnBounds / 2.0f),
                                                    spawnZ);
                trail.position = spawnPosition;
                trail.velocity = new Vector3(0, 0, 1);

                // Resetting the column keeps the old history from being drawn as a streak to the
                // new position.
                SetTrailColumn(spawnPosition, i);
            }
        }
    }

    private Vector3 GetAttractorPosition()
    {
        // Picks the trigger closest to the world origin, not to the camera; with no triggers, it
        // returns the zero vector.
        var closestDistance = 9999999f;
        var closestPosition = new Vector3(0, 0, 0);
        for (int i = 0; i < main.stageTriggerManager.flyingStageTriggers.Count; i++)
        {
            BonoboStageTrigger trigger = main.stageTriggerManager.flyingStageTriggers[i];

            if (Vector3.Magnitude(trigger.transform.position) < closestDistance)
            {
                closestDistance = Vector3.Magnitude(trigger.transform.position);
                closestPosition = trigger.transform.position;
            }
        }
        return closestPosition;
    }

    // Update is called once per frame
    void Update()
    {
        UpdateTrails();

        // Exponential smoothing: with smoothing 0.1, the gap to indicatorStrength shrinks by a
        // tenth each frame.
        currentIndicatorStrength = Mathf.Lerp(currentIndicatorStrength, indicatorStrength, indicatorStrengthSmoothing);

        var currentHeads = new List<Vector4>();

        for (int i = 0; i < trailCount; i++)
        {
            var trail = trails[i];
            var head = new Vector4(trail.position.x, trail.position.y, trail.position.z, 0.1f);
            currentHeads.Add(head);
        }

        // On frame 1, every row is seeded with the heads so trails start as points; after that,
        // only the first row is written.
        if (Time.frameCount == 1)
        {
            SetAll(currentHeads);
        }
        else
        {
            SetHeads(currentHeads);
        }

        moveBackMaterial.SetVector("_Resolution", new Vector4(trailCount, pointsPerTrail, 0, 0));
        moveBackMaterial.SetVector("_Speed", new Vector3(0, 0, -main.GetSpeed()));

        // A shader pass can't read and write one render texture at once, so the shifted positions
        // go to tempTexture and the two are swapped.
        Graphics.Blit(positionsTexture, tempTexture, moveBackMaterial);
        TextureUtils.Swap(ref positionsTexture, ref tempTexture);
        var material = gameObject.GetComponent<MeshRenderer>().material;

        material.SetTexture("_PositionsTexture", positionsTexture);
        material.SetFloat("_TrailCount", trailCount);
        material.SetFloat("_PointsPerTrail", pointsPerTrail);
        material.SetFloat("_LineWidth", lineWidth);
        material.SetFloat("_IrradianceScale", irradianceScale);
        material.SetFloat("_IrradianceMax", irradianceMax);
        // Underwater lights are used while the camera is underwater, and pole lights otherwise.
        if (main.cameraIsUnderwater)
        {
            illuminator.lightSet = BonoboLights.LightSet.UNDERWATER_LIGHTS;
        } else
        {
            illuminator.lightSet = BonoboLights.LightSet.POLE_LIGHTS;
        }
    }


}
