using UnityEngine;
using DG.Tweening;

public class BonoboStage4Controller : StageController, IStageController {

	public float effectTwistScale = 0.001f; // This is used to control the boid/synth twist left/right effect; making it bigger means less twisting is needed to get a full range effect

	public int glowWaveTriggerInterval = 16 * 1;

	public Vector3 attractorFormationDeform = Vector3.one;

	public float buildStrength;
	public float build5;

	private float startingTwistPos;
	private bool listeningForStartingPos = true;

	public int aboveWaterTime;
	public bool hasDived;
	public bool allowOceanDive;

	public void Start() {
		trackHeight = true;
	}

	public float Stage_Enter() {
		
		main.sands.y = 0f;

		main.sands.maxZ = -99999f;
		
		main.ocean.minZ = -99999f;
		
		// The terrain edge starts at its current front and is pulled back by the player's speed
		// every frame.
		main.terrain.maxZ = main.terrain.GetFront();



		DOVirtual.Float(0f, 1f, 5f, (val) => buildStrength = val);
		
		main.boidGroups.flockCapturedToCamera = true;

		Stage_Enter(true);

		// From here the stage trigger counts jupiter ticks instead of its earlier tick type.
		main.stageTriggerManager.tickType = BonoboStageTriggerManager.TickType.jupiter_tick;
		// Both flight time limits are halved for this stage, and the tick count is floored; e.g.
		// 33 ticks becomes 16.
		main.stageTriggerManager.flightTimeSeconds *= 0.5f;
		main.stageTriggerManager.flightTimeTicks = Mathf.FloorToInt(main.stageTriggerManager.flightTimeTicks / 2);

		main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.Bang, 0f);

		main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.Switch, 1);

		main.boidGroups.groups[3].SetCaptured();
		main.boidGroups.numGroupsActive = 4;


		// Stuff to minimise dazzle at first attractor mode activation
		main.lights.attractorModePoleDimAmount = 0.25f;
		main.boidGroups.attractorLightIntensity = 0.01f;

		return 0.4f;
	}

	public override void OnNextStageTriggered() {
		Debug.Log("Stage 4 trigger activated, going to stage 5");
		
		// Go to next stage
		main.stageTriggerManager.stageTriggered -= OnNextStageTriggered;

		// Transition to stage 5
		main.heavy.SendEvent(Hv_outlier_main_AudioLib.Event.Go_to_5);
		
		trackHeight = false;

		// On transition, build5 tweens from its current value up to 3 over two seconds, while
		// Stage_Update keeps feeding it into Build_5.
		DOVirtual.Float(build5, 3f, 2f, (val) => build5 = val).OnComplete(() => {
		});
	}
	
	public float Stage_Update() {

		base.Stage_Update();

		// TERRAIN

		main.terrain.maxZ -= main.GetSpeed();


		// ATTRACTOR MODE

		float tZ = main.boidGroups.attractorPosition.z;
		float tX = main.boidGroups.attractorPosition.x;
		
		float tArcTan = Mathf.Atan2(tZ, tX);

		Transform camTransform = Camera.main.transform;
		float camAngle = Mathf.Atan2(camTransform.forward.z, camTransform.forward.x);
		
		float tPitch = ((tArcTan - camAngle) * Mathf.Rad2Deg + 450) % 360f;

		float tDistance = Vector3.Distance(Camera.main.transform.position, main.boidGroups.attractorPosition);
						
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

		// Set Light and Color
		main.boidGroups.attractorLightColor = attractorColorGradient.Evaluate(Mathf.Abs(attractorActive));

		// Set Audio
		if (main.boidGroups.attractorEnabled) {
			main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.Bang, main.boidGroups.attractorEnabled ? 1f : 0f);
			main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.AttractorMode, attractorActive);
			main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.WRP, (1f - (GvrController.Orientation.x + 1f) / 2f)); // Wobble amount scales down during attractor mode, but we still reference the original WobbleRate for this
						
			// Boid transforms
			main.boids.sourceTransformB.transform.localScale = attractorFormationDeform * Mathf.Max(attractorActive * 2f, 0.45f);
			main.boids.sourceTransformB.rotationSpeed = Vector3.up * 2;
		}
		else {
			main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.Bang, 0f);

			main.boids.sourceTransformB.transform.localScale = Vector3.one;
			main.boids.sourceTransformB.Reset();
		}

		main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.RVol, tPitch);


		main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.Delay__PitchGlideTime, Mathf.Max(tDistance / 30f, 1f));
		
		if (trackHeight) {

			// If the terrain is too high up, move the player down
			float terrainY = main.terrain.EvaluateHeight(0f, 0f);
			// When the terrain under the origin drops below -20, the low height limit is lifted so
			// the player can dive.
			if (terrainY < -20f) {
				// Only do this sequence once so that it doesn't get stuck on in the scene
				if (!allowOceanDive) {
					main.instructions.DoOceanDiveSequence();
				}
				allowOceanDive = true;
				main.steering.temporaryYLimitLow = -999f;
			}
			else {
				main.steering.temporaryYLimitLow = 3f;
			}

			// The first time the camera goes underwater, the prompt is cancelled; hasDived makes
			// sure this happens only once.
			if (main.cameraIsUnderwater && !hasDived) {
				main.instructions.CancelOceanDiveSequence();
				hasDived = true;
			}
			
			// Lower flight gives a bigger build: height 0 gives 3, and height 1 gives 0.
			build5 = (1f - main.steering.normalisedHeight) * 3;
			// Build_5 is build5 scaled by the five-second fade-in, so the output is silent at
			// stage entry.
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Build_5, build5 * buildStrength);

			return Mathf.Lerp(0.4f, 0.5f, Mathf.Min(build5 / 3f, 0.9f));
		}
		else {
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Build_5, build5 * buildStrength);
			
			return Mathf.Lerp(0.4f, 0.5f, 0.9f);
		}
	}

	public void Stage_Exit() {
		main.stageTriggerManager.stageTriggered -= OnNextStageTriggered;
		
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Bang_1, 0);

		main.boids.sourceTransformB.transform.localScale = Vector3.one;
		main.boids.sourceTransformB.Reset();
	}

	public void OnHeavyMessage(string name, float value) {
		if (name == "global_tick") {
			// FloorToInt turns the tick into an integer before the modulo; with an interval of 16,
			// a wave fires every 16 ticks.
			if (Mathf.FloorToInt(value) % glowWaveTriggerInterval == 0) {
				main.glowWave.TriggerWave();
			}
		}
	}
}
