/*
 * Runs one stage of a staged sequence on top of StageController. Stage_Enter sets scene bounds and
 * audio switches, captures boid group 1 and sets two active groups, and dims the attractor lights.
 * Stage_Update then runs each frame: it eases Build_3 toward a height-driven target and turns the
 * attractor's bearing and distance from the camera into audio parameters. It also reads a
 * touch-and-twist gesture whose strength drives light colour, audio and the boid formation.
 * OnNextStageTriggered unsubscribes itself, sends Go_to_3 and stops height tracking, while
 * OnHeavyMessage answers audio-engine messages with glow waves and light pulses.
 */
using UnityEngine;
using DG.Tweening;

public class BonoboStage2Controller : StageController, IStageController {
	
	/// <summary>
	/// Glow waves fire on every global tick that is a multiple of this, so it must be nonzero for
	/// the modulo in OnHeavyMessage.
	/// </summary>
	public int glowWaveTriggerInterval = 32 * 1;
	public float build3Target;
	public AnimationCurve build3Curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public float effectTwistScale = 0.001f; // This is used to control the boid/synth twist left/right effect; making it bigger means less twisting is needed to get a full range effect
	
	/// <summary>
	/// Controller roll captured at the start of a touch; the twist effect is measured from here,
	/// and listeningForStartingPos makes sure it is taken only once per touch.
	/// </summary>
	private float startingTwistPos;
	private bool listeningForStartingPos = true;

	public void Start() {
		trackHeight = true;
	}

	public float Stage_Enter() {

		main.sands.y = 0f;
		main.sands.maxZ = 9999f;

		main.ocean.minZ = 9999f;

		main.terrain.maxZ = 9999f;

		Stage_Enter(true);

		main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.Bang, 0);
		
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Bang, 0);

		main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.Switch, 0); // flock 2 synth

		main.boidGroups.groups[1].SetCaptured();
		main.boidGroups.numGroupsActive = 2;

		// Stuff to minimise dazzle at first attractor mode activation
		main.sandGreebles.armed = false;
		main.pillarGreebles.armed = false;
		main.lights.attractorModePoleDimAmount = 0.1f;
		main.boidGroups.attractorLightIntensity = 0.01f;
		
		// This matches the 0.2 lower end of the range that Stage_Update returns.
		return 0.2f;
	}

	public override void OnNextStageTriggered() {
		Debug.Log("Stage 2 trigger activated, going to stage 3");
		
		// Go to next stage
		main.stageTriggerManager.stageTriggered -= OnNextStageTriggered;
		
		// Transition to stage 3
		main.heavy.SendEvent(Hv_outlier_main_AudioLib.Event.Go_to_3);
		
		// With tracking off, build3Target keeps its last value, so Build_3 settles there instead
		// of following height.
		trackHeight = false;
	}

	public float Stage_Update() {

		// Update base run function, which uses the frame rate percentage to check for ending the stage
		base.Stage_Update();

		// Height control
		if (trackHeight) {
			// Height is inverted so flying lower builds more; a normalisedHeight of 0.25 gives
			// 0.75 before the curve.
			build3Target = 1f - main.steering.normalisedHeight;
			build3Target = build3Curve.Evaluate(build3Target);
		}

		float targetStrength = main.heavy.build_3;
		targetStrength = Lerpy(targetStrength, build3Target, 0.1f);
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Build_3, targetStrength);


		// ATTRACTOR MODE

		float tZ = main.boidGroups.attractorPosition.z;
		float tX = main.boidGroups.attractorPosition.x;

		float tArcTan = Mathf.Atan2(tZ, tX);
		
		Transform camTransform = Camera.main.transform;
		float camAngle = Mathf.Atan2(camTransform.forward.z, camTransform.forward.x);
		
		// Bearing of the attractor around the origin minus the camera heading, in degrees. Adding
		// 450 keeps the sum positive before wrapping to 0–360; equal angles give 90, and a
		// difference of -180° gives 270.
		float tPitch = ((tArcTan - camAngle) * Mathf.Rad2Deg + 450) % 360f;
		
		float tDistance = Vector3.Distance(Camera.main.transform.position, main.boidGroups.attractorPosition);

		
		if (GvrController.TouchDown) {
			if (listeningForStartingPos) {
				startingTwistPos = GvrController.Orientation.eulerAngles.z;
				listeningForStartingPos = false;
			}			
		}
		// Releasing the touch clears the start roll and re-arms capture for the next touch.
		if (GvrController.TouchUp) {
			if (!listeningForStartingPos) {
				startingTwistPos = 0;
				listeningForStartingPos = true;
			}			
		}

		float attractorActive = GetStateSwitchValue(startingTwistPos, GvrController.Orientation.eulerAngles.z, effectTwistScale);

		
		// Set Light and Color
		main.boidGroups.attractorLightColor = attractorColorGradient.Evaluate(Mathf.Abs(attractorActive));
		
		// Set Audio
		if (main.boidGroups.attractorEnabled) {
			main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.Bang, 1f);
			main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.AttractorMode, attractorActive);		
			// Squaring keeps the Boid level non-negative even when the twist value is negative.
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Boid, Mathf.Pow(attractorActive, 2f));
			// Orientation.x is a unit-quaternion component in -1..1, mapped here to 1..0.
			main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.WRP, (1f - (GvrController.Orientation.x + 1f) / 2f)); // Wobble amount scales down during attractor mode, but we still reference the original WobbleRate for this
			
			main.boids.sizeVariationAmplitude = Mathf.Abs(attractorActive) * 0.1f;
			main.boids.sourceTransformB.transform.localScale = Vector3.Lerp(main.boids.sourceTransformB.transform.localScale, Vector3.one * Mathf.Max(attractorActive * 2f, 0.45f), 0.05f);
			// Spin shifts from the up axis toward the right axis as attractorActive goes from 0 to
			// 1.
			main.boids.sourceTransformB.rotationSpeed = Vector3.up * (1f - attractorActive) * 5f + Vector3.right * (attractorActive) * 5f;
		}
		else {
			main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.Bang, 0f);
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Boid, 0f);
			main.boids.sizeVariationAmplitude = 0f;
			main.boids.sourceTransformB.rotationSpeed = Vector3.zero;
			main.boids.sourceTransformB.transform.localScale = Vector3.Lerp(main.boids.sourceTransformB.transform.localScale, Vector3.one, 0.05f);
		}
		
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Synth, tPitch);

		main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.RVol, tPitch);

		// Glide time grows with distance but never drops below 1; at 60 units it is 2.
		main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.Delay__PitchGlideTime, Mathf.Max(tDistance / 30f, 1f));


		if (trackHeight) {
			// Progress runs from 0.2 to 0.3 but is capped at 0.29; once tracking stops, it stays
			// at 0.29.
			return Mathf.Lerp(0.2f, 0.3f, Mathf.Min(1f - main.steering.normalisedHeight, 0.9f));
		}
		else return Mathf.Lerp(0.2f, 0.3f, 0.9f);
	}

	public void Stage_Exit() {
		main.stageTriggerManager.stageTriggered -= OnNextStageTriggered;

		main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.Bang, 0);
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Bang, 0);

		main.boids.sizeVariationAmplitude = 0f;

		main.boids.sourceTransformB.Reset();
	}

	public void OnHeavyMessage(string type, float value) {
		if (type == "global_tick") {
			int val = (int)value;
			// With an interval of 32, waves fire on ticks 0, 32, 64 and so on.
			if (val % glowWaveTriggerInterval == 0) {
				main.glowWave.TriggerWave();
			}
		} else if (type == "oberheim_note") {
			main.poles.PulseRandomLight();
		} else if (type == "bass_note") {
			// Only these four bass note values boost the horizon.
			if (value == 33f || value == 36f || value == 40f || value == 38f) {
				main.lights.BoostHorizon();
			}
		}
	}
}
