using UnityEngine;

using DG.Tweening;

public class BonoboStage3Controller : StageController, IStageController {
	
	public int glowWaveTriggerInterval = 32 * 1;
	public float targetProgress = 0.3f;
	public int portalsEnabledOnTick = 32 * 8;

	public float build4Target;
	public AnimationCurve build4Curve = AnimationCurve.Linear(0f, 0f, 2f, 2f);
	public float effectTwistScale = 0.001f; // This is used to control the boid/synth twist left/right effect; making it bigger means less twisting is needed to get a full range effect
	public float oberheim_y_divider = 30f;
	public float oberheim_y_floor = 0.5f;

	public Vector3 attractorFormationDeform = Vector3.one;

	public float buildStrength;

	private float startingTwistPos;
	private bool listeningForStartingPos = true;

	private float sandsOceanZThreshold;

	public void Start() {
		trackHeight = true;
	}

	public float Stage_Enter() {
		
		main.sands.y = 0f;

		// Sands and ocean meet at the current terrain front, and that seam is scrolled toward the
		// player every frame.
		sandsOceanZThreshold = main.terrain.GetFront();
		main.sands.maxZ = sandsOceanZThreshold;

		main.ocean.minZ = sandsOceanZThreshold;
		
		main.terrain.maxZ = 99999f;

		// Trails stay frozen until portalsEnabledOnTick, when freezeY is cleared and the stage
		// trigger is re-armed.
		main.trails.freezeY = true; // Prevents goodies from being collectible due to line height



		
		// Build strength fades from 0 to 1 over five seconds, easing the stage in.
		DOVirtual.Float(0f, 1f, 5f, (val) => buildStrength = val);

		trackHeight = true;


		Stage_Enter(true);

		// Setup audio
		main.stageTriggerManager.armed = false;
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Stage2, 0f);


		// Setup flock
		main.boidGroups.groups[2].SetCaptured();
		main.boidGroups.numGroupsActive = 3;


		// Stuff to minimise dazzle at first attractor mode activation
		main.lights.attractorModePoleDimAmount = 0.99f; // The poles are often in view
		main.boidGroups.attractorLightIntensity = 0.1f;
		
		return targetProgress;
	}

	public override void OnNextStageTriggered() {
		Debug.Log("Stage 3 trigger activated, going to stage 4");
		
		// Go to next stage
		main.stageTriggerManager.stageTriggered -= OnNextStageTriggered;


		trackHeight = false; // stop tracking
		// Once tracking stops, build4 is pinned at 2, the top of the curve's default range, so the
		// last stage keeps full build.
		build4Target = 2;

		// Transition to stage 4
		main.heavy.SendEvent(Hv_outlier_main_AudioLib.Event.Go_to_4);
	}

	public float Stage_Update() {
		// Update base run function, which uses the frame rate percentage to check for ending the stage
		base.Stage_Update();

		// Move sands, ocean (don't need trails to move due to being dynamic)
		sandsOceanZThreshold -= main.GetSpeed();
		
		main.sands.maxZ = sandsOceanZThreshold;
		main.ocean.minZ = sandsOceanZThreshold;

		// Height control
		if (trackHeight) {
			// Here height is not inverted: flying higher raises build4, with the result doubled to
			// fill the curve's 0..2 range.
			build4Target = main.steering.normalisedHeight * 2;
			build4Target = build4Curve.Evaluate(build4Target);
		}
		float targetStrength = Lerpy(main.heavy.build_4, build4Target, 0.1f);
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Build_4, targetStrength);


		// ATTRACTOR MODE

		float tZ = main.boidGroups.attractorPosition.z;
		float tX = main.boidGroups.attractorPosition.x;
		
		float tArcTan = Mathf.Atan2(tZ, tX);
		
		Transform camTransform = Camera.main.transform;
		float camAngle = Mathf.Atan2(camTransform.forward.z, camTransform.forward.x);
		
		// The same positive-wrapping angle as in stage 2; e.g. -100 degrees gives (-100 + 450) %
		// 360 = 350.
		float tPitch = ((tArcTan - camAngle) * Mathf.Rad2Deg + 450) % 360f;
		
		float tDistance = Vector3.Distance(Camera.main.transform.position, main.boidGroups.attractorPosition);


		// Turning the amount of visual / audio attractor mode on
		if (GvrController.TouchDown) {
			if (listeningForStartingPos) {
				startingTwistPos = GvrController.Orientation.eulerAngles.z;
				listeningForStartingPos = false;
			}			
		}
		if (GvrController.TouchUp) {
			if (!listeningForStartingPos) {
				startingTwistPos = 0;
				listeningForStartingPos = true;
			}			
		}
		float attractorActive = GetStateSwitchValue(startingTwistPos, GvrController.Orientation.eulerAngles.z, effectTwistScale);
		
		// 0 for full groove machine, 1 for full boids
		float groove_boid_morph = 1f - attractorActive;
		
		
		// Set Light and Color
		main.boidGroups.attractorLightColor = attractorColorGradient.Evaluate(Mathf.Abs(attractorActive));
		
		// Set Audio
		if (main.boidGroups.attractorEnabled) {
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Stage2, 1f);
			
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Groove_Boid_Morph, groove_boid_morph);	
			
			main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.WRP, (1f - (GvrController.Orientation.x + 1f) / 2f)); // Wobble amount scales down during attractor mode, but we still reference the original WobbleRate for this
			
			// Resonance rises with attractor height; e.g. y = 15 with divider 30 and floor 0.5
			// gives 1.0.
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Resonance, main.boidGroups.attractorPosition.y / oberheim_y_divider + oberheim_y_floor);
			
			
			// Boid transforms
			main.boids.sourceTransformB.transform.localScale = attractorFormationDeform * Mathf.Max(attractorActive * 2f, 0.45f);
			main.boids.sourceTransformB.rotationSpeed = Vector3.forward * 2;
		}
		else {
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Stage2, 0f);
			
			// Boid transforms
			main.boids.sourceTransformB.transform.localScale = Vector3.one;
			main.boids.sourceTransformB.Reset();
		}
		
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Pitch, tPitch);
		
		// The rate grows from 0.7 by one unit for every 60 units of attractor distance.
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.WF__RRP, tDistance / 60f + 0.7f);


		if (trackHeight) {
			// Progress maps height into the 0.3..0.4 band, capped at 0.39.
			return Mathf.Lerp(0.3f, 0.4f, Mathf.Min(main.steering.normalisedHeight, 0.9f));
		}
		else return Mathf.Lerp(0.3f, 0.4f, 0.9f);
	}
	
	public void Stage_Exit() {

		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Stage2, 0f);
		
		main.boids.sourceTransformB.transform.localScale = Vector3.one;
		main.boids.sourceTransformB.Reset();
	}
	
	public void OnHeavyMessage(string type, float value) {
		if (type == "global_tick") {
			int val = (int)value;
			// This fires only on the exact tick value, so a skipped tick message would leave
			// portals disabled.
			if (val == portalsEnabledOnTick) {
				main.trails.freezeY = false; 
				main.stageTriggerManager.armed = true;
			}
			if (val % glowWaveTriggerInterval == 0) {
				main.glowWave.TriggerWave();
				
			}
		} else if (type == "oberheim_note") {
			main.poles.PulseRandomLight();
		} else if (type.StartsWith("chord_")) {
			// Chord messages only morph the sands when their value is 0; glitch chords morph them
			// on every message.
			if (value == 0f) {
				main.sands.MorphImpulse();
			}
		} else if (type.StartsWith("chordglitch_")) {
			main.sands.MorphImpulse();
		}
	}
}
