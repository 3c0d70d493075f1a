/*
 * Spawns four light poles spread evenly from back toward front and scrolls them toward back at
 * main's speed. When a pole passes back it wraps to the front with a new random side, height and
 * color. Each frame every pole's light gets a position from the surface base and normal, and a
 * color built from the stage color blend, decaying pulses, a smoothed base intensity, a
 * swell-driven oscillation and a fade near both ends of the run. Start must fill poles before
 * Update reads it, and OnSwell and the pulse methods only change fields that Update consumes.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class BonoboPoles : MonoBehaviour {

	/// <summary>
	/// Number of poles Start spawns; the poles list grows only there.
	/// </summary>
	private static int POLE_COUNT = 4;

	public List<Pole> poles = new List<Pole>();
	public BonoboLights lights;
	public BonoboMain main;
	public BonoboSands sands;
	public BonoboTerrain terrain;

	public Bonobocean ocean;

	float oceanBobOffset;

	public float back;
	public float front;
	public float left;
	public float right;

	public float xVariance;
	public float fadeFront;
	public float fadeFraction;
	public float minHeight;
	public float maxHeight;
	public bool flattenPoles;

	public float poleThickness = 0.2f;
	public Color lightColor = new Color( 0.2f, 0.6f, 0.9f );
	public float pulseIntensity;

	[Range(0f, 1f)]
	public float pulseSmoothing;

	[Range(0f, 1f)]
	public float dissipation;

	float currentBaseIntensity;
	public float baseIntensity;

	[Range(0f, 1f)]
	public float baseSmoothing;

	public Material poleMaterial;

	private SmoothedFloat oscillationScale = new SmoothedFloat(0f, 0.1f);
	private float oscillationSpeed = 0f;
	[Range(0f, 1f)]
	private float oscillationSync = 0f;
	private float oscillationPhase;

	[InspectorButton("UpdateStageColours")]
	public bool doUpdateStageColours;

	/// <summary>
	/// Pulses add to each target, which Update decays by dissipation and then approaches with
	/// pulseSmoothing, so repeated calls stack.
	/// </summary>
	public void PulseAllLights()
	{
		foreach (Pole pole in poles)
		{
			pole.targetPulseIntensity += pulseIntensity;
		}
	}

	/// <summary>
	/// A pole counts as closest when no other pole has a smaller z, so it is nearest back; on a
	/// tie, every tied pole counts as closest.
	/// </summary>
	bool IsClosestPole( Pole pole )
	{
		foreach (Pole other in poles)
		{
			if (pole != other && pole.z > other.z)
			{
				return false;
			}
		}
		return true;
	}

	Pole lastPulsedPole;

	/// <summary>
	/// Draws random poles until one is neither lowest in z nor the one pulsed last, then remembers
	/// it, so the same pole is never pulsed twice in a row.
	/// </summary>
	Pole SelectRandomNotClosest()
	{
		while (true)
		{
			Pole pole = poles[Random.Range( 0, poles.Count )];
			if (!IsClosestPole( pole ) && pole != lastPulsedPole)
			{
				lastPulsedPole = pole;
				return pole;
			}
		}
	}

	public void PulseRandomLight()
	{
		if (poles.Count > 0)
		{
			Pole pole = SelectRandomNotClosest();
			pole.targetPulseIntensity += pulseIntensity;
		}
	}

	void SpawnLightDirect(float poleZ, int poleIndex)
	{
		float height = Random.Range(minHeight, maxHeight);

		float x;

		if (Random.value > 0.5f)
		{
			x = Random.Range( left - xVariance, left + xVariance );
		}
		else
		{
			x = Random.Range( right -xVariance, right + xVariance);
		}

		GameObject newObj = new GameObject();
		Color realColor = lights.getColor( poles.Count );
		// Odd indices get a 0.5 offset, so with oscillationSync at 0 neighbouring poles run half a
		// cosine cycle apart.
		poles.Add( new Pole( x, poleZ, height, realColor, (poleIndex % 2 == 0)?0f:0.5f ) );
	}

	void Start()
	{
		for (int i = 0; i < POLE_COUNT; ++i)
		{
			// Example: back 0, front 100 gives z of 0, 25, 50, 75; spacing equals the wrap
			// distance front minus back, so the spacing holds after wrapping.
			float poleZ = back + (float)i / (float)POLE_COUNT * (front - back);
			SpawnLightDirect( poleZ, i );
		}
	}

	void UpdateColors()
	{
		StageController[] stages = new StageController[]{ main.intro, main.stage1, main.stage2, main.stage3, main.stage4, main.stage5 };

		// Example: mainProgress 0.25 gives stage 2 and prevStage 1; at stage 0 both indices are 0.
		int stage = Mathf.FloorToInt( main.mainProgress * 10f );
		int prevStage = Mathf.Max( stage - 1, 0 );

		for (int i = 0; i < poles.Count; ++i)
		{
			Pole pole = poles[i];
			// The blend from the previous stage's color reaches the new one once timeInStage is
			// 0.4.
			float t = MathfUtils.Smoothstep( 0f, 0.4f, main.timeInStage );
			pole.color = Color.Lerp( stages[prevStage].GetColor( i ), stages[stage].GetColor( i ), t );
		}
	}

	/// <summary>
	/// State2 gives one cycle every two periods, State4 one per period; with period 2 that is 0.25
	/// and 0.5 cycles per second. Resetting sync applies the full per-pole offsets.
	/// </summary>
	public void OnSwell( float period )
	{
		if (main.currentState == BonoboMain.States.State2)
		{
			oscillationSpeed = 0.5f / period;
			oscillationSync = 0f;
		}
		else if (main.currentState == BonoboMain.States.State4)
		{
			oscillationSpeed = 1f / period;
			oscillationSync = 0f;
		}
	}

	/// <summary>
	/// A 0.4 amplitude with slower smoothing is used only in State2 or State4 while the attractor
	/// is on; otherwise the amplitude fades to 0.
	/// </summary>
	private void UpdateOscillationState()
	{
		if (main.currentState == BonoboMain.States.State2 || main.currentState == BonoboMain.States.State4)
		{
			if (main.boidGroups.attractorEnabled)
			{
				oscillationScale.Set(0.4f);
				oscillationScale.SetSmoothing(0.3f);
			}
			else
			{
				oscillationScale.Set(0f);
				oscillationScale.SetSmoothing(0.05f);
			}
		}
		else
		{
			oscillationScale.Set(0f);
			oscillationScale.SetSmoothing(0.05f);
		}
		oscillationScale.Step();
	}

	void Update()
	{
		UpdateColors();
		UpdateOscillationState();

		// A per-frame approach toward baseIntensity: baseSmoothing 0 freezes the value, 1 jumps
		// straight to it.
		currentBaseIntensity = Mathf.Lerp( currentBaseIntensity, baseIntensity, baseSmoothing );
		oscillationPhase += oscillationSpeed * Time.deltaTime;

		int index = 0;
		foreach (Pole pole in poles)
		{
			// The speed is subtracted per frame, not scaled by deltaTime.
			float speed = -main.GetSpeed();

			pole.z += speed;

			if (pole.z < back)
			{
				// Example: back 0, front 100, z -0.5 becomes 99.5.
				pole.z += front - back;
				float x;
				if (Random.value > 0.5f)
				{
					x = Random.Range( left - xVariance, left + xVariance );
				}
				else
				{
					x = Random.Range( right -xVariance, right + xVariance);
				}
				pole.x = x;
				pole.height = Random.Range(minHeight, maxHeight);
				// Holds only until the next UpdateColors, which overwrites every pole's color with
				// the stage blend.
				pole.color = lights.getColor( index );
				pole.terrainHeight = terrain.EvaluateInstantaneousHeight(pole.x);
			}

			// The target decays geometrically: with dissipation 0.9 a pulse of 1 becomes 0.9, then
			// 0.81.
			pole.targetPulseIntensity *= dissipation;
			pole.pulseIntensity = Mathf.Lerp( pole.pulseIntensity, pole.targetPulseIntensity, pulseSmoothing );

			Vector3 basePosition;
			Vector3 surfaceNormal;
			GetPoleBasePositionAndNormal( pole, out basePosition, out surfaceNormal );

			if (!flattenPoles)
			{
				pole.light.position = basePosition + surfaceNormal * pole.height;
			}
			else
			{
				pole.light.position = basePosition;
			}

			// The result is color times the sum of pulseIntensity and currentBaseIntensity.
			pole.light.color = pole.FinalColor() + new Vector3( pole.color.r, pole.color.g, pole.color.b ) * currentBaseIntensity;

			float oscillation = Mathf.Cos( (oscillationPhase + pole.oscillationOffset * (1f - oscillationSync)) * 2f * Mathf.PI );

			// With the 0.4 amplitude the multiplier swings between 0.6 and 1.4.
			pole.light.color *= 1f + oscillation * oscillationScale.Get();

			// Two ramps multiplied over z. Example: back 0, fadeFront 100, fadeFraction 0.2 gives
			// ramps over 80 to 100 and 0 to 20.
			float distanceMultiplier =
				MathfUtils.Smoothstep( fadeFront, fadeFront - fadeFraction * (fadeFront - back), pole.z ) *
				MathfUtils.Smoothstep( back, back + fadeFraction * (fadeFront - back), pole.z );

			pole.light.color *= distanceMultiplier;

			++index;
		}
	}

	/// <summary>
	/// One pole's scroll position, height, color and pulse state, plus the light it drives.
	/// </summary>
	public class Pole
	{
		public BonoboLights.Light light;

		public float x;
		public float z;
		public float height;
		public Color color;
		public float targetPulseIntensity;
		public float pulseIntensity;
		public float oscillationOffset;
		public float terrainHeight;

		public Pole( float x_, float z_, float height_, Color color_, float oscillationOffset_)
		{
			// The light starts at the origin with no color until the first Update sets both.
			light = new BonoboLights.Light(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
			x = x_;
			z = z_;
			height = height_;
			color = color_;
			oscillationOffset = oscillationOffset_;
		}

		/// <summary>
		/// Only the pulse part of the color; Update adds the base intensity part.
		/// </summary>
		public Vector3 FinalColor()
		{
			return new Vector3( color.r, color.g, color.b) * pulseIntensity;
		}
	}
}
