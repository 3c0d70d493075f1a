/*
 * Gathers pole and underwater lights each frame and crossfades the first light of each set toward
 * the boid attractor. Up to four lights per set are packed into fixed arrays, and
 * SetMaterialProperties pushes those arrays, exposure and sky colours into a material. The sky
 * stripe scale and a horizon boost triggered by BoostHorizon also feed the sky colours.
 */
using System.Collections.Generic;
using UnityEngine;

public class BonoboLights : MonoBehaviour
{

	public List<Color> colourPalette;
	public float exposure;

	/// <summary>
	/// Arrays hold exactly this many lights; extra lights are dropped and empty slots are padded.
	/// </summary>
	public static int  MAX_LIGHTS = 4;

	private Vector4[] lightPositions  = new Vector4[MAX_LIGHTS];
	private Vector4[] lightColors     = new Vector4[MAX_LIGHTS];

	private Vector4[] underwaterLightPositions  = new Vector4[MAX_LIGHTS];
	private Vector4[] underwaterLightColors     = new Vector4[MAX_LIGHTS];

	public BonoboMain main;

	public BonoboPoles poles;
	public BonoboUnderwaterLights underwaterLights;

	public Gradient bottomSkyColor;
	public Gradient topSkyColor;

	public float attractorCrossfade;
	public float attractorCrossfadeSpeed = 0.01f;

	public float attractorModePoleDimAmount = 0.25f;

	SmoothedFloat skyStripeScale = new SmoothedFloat(0f, 0.1f);

	public class Light
	{
		public Vector3 position;
		public Vector3 color;

		public Light(Vector3 position_, Vector3 color_)
		{
			position = position_;
			color    = color_;
		}
	}

	public Color horizonBoostColor1;
	public Color horizonBoostColor2;
	public float horizonBoostUpTime;
	public float horizonBoostDownTime;

	/// <summary>
	/// Starting far in the past means no horizon boost shows until BoostHorizon is called.
	/// </summary>
	float        horizonBoostTime = -99999f;

	public void BoostHorizon()
	{
		horizonBoostTime = Time.time;
	}

	Color GetHorizonBoost()
	{
		float t = Time.time - horizonBoostTime;
		// The first factor rises over horizonBoostUpTime, and the second, with reversed edges,
		// falls over horizonBoostDownTime after it.
		float s = MathfUtils.Smoothstep(0f, horizonBoostUpTime, t) * MathfUtils.Smoothstep(horizonBoostUpTime + horizonBoostDownTime, horizonBoostUpTime, t);

		// State1 uses the first boost colour, and every other state uses the second.
		if (main.currentState == BonoboMain.States.State1)
		{
			return horizonBoostColor1 * s;
		}
		else
		{
			return horizonBoostColor2 * s;
		}
	}

	// Use this for initialization
	void Start ()
	{
			


	}
	
	// Update is called once per frame
	void Update ()
	{
		if (main.currentState == BonoboMain.States.State3 && main.boidGroups.attractorEnabled)
		{
			// Stripes fade in with smoothing 0.1 only in State3 with the attractor on, and fade
			// out more slowly at 0.02.
			skyStripeScale.SetSmoothing(0.1f);
			skyStripeScale.Set(1f);
		}
		else
		{
			skyStripeScale.SetSmoothing(0.02f);
			skyStripeScale.Set(0f);
		}

		skyStripeScale.Step();

		List<Light> poleLights         = new List<Light>();
		List<Light> underwaterLights   = new List<Light>();

			foreach (BonoboPoles.Pole pole in poles.poles)
			{
				// Light is a class, so these lists hold the same objects the poles and underwater
				// lights own, and the edits below change those objects.
				poleLights.Add(pole.light);
			}
			foreach (BonoboUnderwaterLights.UnderwaterLight underwaterLight in this.underwaterLights.underwaterLights)
			{
				underwaterLights.Add(underwaterLight.light);
			}

			List<Light>[] lightSets = new List<Light>[]{poleLights, underwaterLights};

			foreach (List<Light> lightSet in lightSets)
			{
				for (int k = 0; k < lightSet.Count; k++)
				{
					if (k == 0)
					{


						// Below 0.5 the first light dims, reaching zero at 0.5 (0.25 gives ×0.5).
						// Above 0.5 it moves to the attractor and brightens, so 0.75 gives half
						// the attractor intensity.
						if (attractorCrossfade < 0.5f)
						{
							lightSet[0].color *= (1f - attractorCrossfade * 2f);
						}
						else
						{							
							lightSet[0].position = main.boidGroups.attractorPosition;
							lightSet[0].color = new Vector3(main.boidGroups.attractorLightColor.r, main.boidGroups.attractorLightColor.g, main.boidGroups.attractorLightColor.b) *main.boidGroups.attractorLightIntensity * ((attractorCrossfade - 0.5f) * 2f);
						}
					}
					else
					{
						// Other lights dim by up to attractorModePoleDimAmount; at 0.25 and full
						// crossfade, they keep 75%.
						lightSet[k].color *= (1f - attractorCrossfade * attractorModePoleDimAmount);
					}
				}

			}

			if (main.boidGroups.attractorEnabled)
			{
				// The value eases toward the target each frame and snaps at 0.9 or 0.1. It is
				// updated after use, so the change shows one frame later.
				attractorCrossfade = Mathf.Lerp(attractorCrossfade, 1f, attractorCrossfadeSpeed);
				if (attractorCrossfade > 0.9f)
				{
					attractorCrossfade = 1f;
				}
			}
			else
			{
				attractorCrossfade = Mathf.Lerp(attractorCrossfade, 0f, attractorCrossfadeSpeed);
				if (attractorCrossfade < 0.1f)
				{
					attractorCrossfade = 0f;
				}
			}
				
			CreateUniformArrays(poleLights,       ref lightPositions,            ref lightColors);
			CreateUniformArrays(underwaterLights, ref underwaterLightPositions,  ref underwaterLightColors);

	}

	public Color getColor(int index)
	{
		if (colourPalette.Count != 0)
		{
			// The modulo wraps indices past the palette end back to its start.
			return colourPalette[index % colourPalette.Count];
		}
		else
		{
			return Color.white;
		}
	}

	void CreateUniformArrays(List<Light> lights, ref Vector4[] lightPositions, ref Vector4[] lightColors)
	{
		for (int li = 0; li < MAX_LIGHTS; li++)
		{
			if (li < lights.Count)
			{
				Light  light    = lights[li];
				lightPositions[li] = (Vector4)light.position;

				Vector3 color = new Vector3(light.color.x, light.color.y, light.color.z);

				lightColors[li] = (Vector4)color;
			}
			else
			{
				// Unused slots are placed far away with black colour.
				lightPositions[li] = (Vector4)(new Vector3(-999999f, -999999f, -999999f));
				lightColors   [li] = (Vector4)(new Vector3(0f, 0f, 0f));
			}
		}
	}

	public enum LightSet
	{
		POLE_LIGHTS,
		UNDERWATER_LIGHTS
	}

	public void SetMaterialProperties(Material material, LightSet lightSet)
	{
		// lights
		if (lightSet == LightSet.POLE_LIGHTS)
		{
			material.SetVectorArray("_LightPositions", lightPositions);
			material.SetVectorArray("_LightColors",    lightColors);
		}
		else
		{
			material.SetVectorArray("_LightPositions", underwaterLightPositions);
			material.SetVectorArray("_LightColors",    underwaterLightColors);
		}
		material.SetVectorArray("_UnderwaterLightPositions", underwaterLightPositions);
		material.SetVectorArray("_UnderwaterLightColors",    underwaterLightColors);


		material.SetFloat("_Exposure", exposure);

		// Sky colours follow main.mainProgress, and only the bottom colour receives the horizon
		// boost.
		material.SetColor("_BottomSkyColor", bottomSkyColor.Evaluate(main.mainProgress) + GetHorizonBoost());
		material.SetColor("_TopSkyColor",    topSkyColor.Evaluate(main.mainProgress));

		// The smoothed 0..1 stripe value is scaled down to 0..0.05.
		material.SetFloat("_SkyStripeScale", skyStripeScale.Get() * 0.05f);
	}
}
