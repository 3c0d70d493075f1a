/*
 * Runs a stage where the boundary between sands and ocean moves back by the world's speed each
 * frame, and camera height feeds the Build_4 audio parameter through build4Curve. Touchpad swipes,
 * controller orientation and the attractor's position and angle set further audio parameters and
 * the attractor colour. Audio messages trigger glow waves, pole pulses and sand morphs. When the
 * stage trigger fires, height tracking stops and Build_4 eases toward 2.
 */
using DG.Tweening;
using UnityEngine;

public class BonoboTestingController : StageController, IStageController {

	//curve stuf
	public AnimationCurve build4Curve = AnimationCurve.Linear(0,0,2,2);	
	public float buildStrength = 0;
	public float build4Target;

	public float targetProgress = 0.3f;

	float startingTouchPos;
	/// <summary>
	/// Starts at the terrain front and drops by main.GetSpeed() every frame; sands maxZ and ocean
	/// minZ both follow it, so the two meet at one z.
	/// </summary>
	float sandsOceanZThreshold;
	bool listeningForStartingPos = true;

	public int portalsEnabledOnTick = 256;
	public float oberheim_y_divider = 30;
	public float oberheim_y_floor = 0.5f;

	/// <summary>
	/// A glow wave fires on ticks divisible by this value; zero would make the modulo throw.
	/// </summary>
	public int glowWaveTriggerInterval = 32;

	// Use this for initialization
	public void Start () {
		trackHeight = true;
	}

	public float Stage_Enter(){
		main.sands.y = 0;
		sandsOceanZThreshold = main.terrain.GetFront();
		main.sands.maxZ = sandsOceanZThreshold;
		main.ocean.minZ = sandsOceanZThreshold;
		main.terrain.maxZ = 99999;

		DOVirtual.Float(0,1,5, (val) => {
			buildStrength = val;
		});

		trackHeight = true;
		Stage_Enter(true);
		main.stageTriggerManager.armed = false;

		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Stage2, 0);

		foreach(BonoboidsGroup g in main.boidGroups.groups){
			g.SetCaptured();
		}
		main.boidGroups.numGroupsActive = main.boidGroups.groups.Count;

		return targetProgress;

	}

	public override void OnNextStageTriggered(){
		Debug.Log("Stage 3 trigger activated, going to stage 4");
		main.stageTriggerManager.stageTriggered -= OnNextStageTriggered;

		// Fixes Build_4's target at 2, which Stage_Update then eases toward each frame.
		trackHeight = false;
		build4Target = 2;
		
		main.heavy.SendEvent(Hv_outlier_main_AudioLib.Event.Go_to_4);

	}

	public float Stage_Update() {
		base.Stage_Update();


		sandsOceanZThreshold -= main.GetSpeed();
		main.sands.maxZ = sandsOceanZThreshold;
		main.ocean.minZ = sandsOceanZThreshold;

		if(trackHeight) {
			build4Target = main.steering.normalisedHeight * 2;
			build4Target = build4Curve.Evaluate(build4Target);
		}

		// Moves 10% of the remaining gap per frame, e.g. 1.0 toward 2 gives 1.1; Lerpy snaps to
		// the target once the gap is under 1% of the current value.
		float build4 = Lerpy(main.heavy.build_4, build4Target, 0.1f);
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Build_4, build4);


		// angle between attractor & camera
		float attactorAngle = Mathf.Atan2(main.boidGroups.attractorPosition.z, main.boidGroups.attractorPosition.x);  // radians
		float cameraAngle = Mathf.Atan2(Camera.main.transform.forward.z, Camera.main.transform.forward.x);  // radians
		float attractorRelativeToCamera = ( attactorAngle - cameraAngle  ) * Mathf.Rad2Deg;  // degrees
		float attactor_to_cam_angle = ((attractorRelativeToCamera + 450) % 360);

		// dis between attractor & camera
		float attractorDistFromCamera =  Vector3.Distance(Camera.main.transform.position, main.boidGroups.attractorPosition);

		// grow grow grow
		if(GvrController.TouchDown){
			if(listeningForStartingPos){
				startingTouchPos = GvrController.TouchPos.x;
				listeningForStartingPos = false;
			}
		}

		if(GvrController.TouchUp){
			if(!listeningForStartingPos){
				startingTouchPos = 0;
				listeningForStartingPos = true;
			}
		}

		float offset = startingTouchPos - GvrController.TouchPos.x;
		// The sine peaks at half a unit of travel: an offset of 0.5 gives 1, and offsets of 0 or 1
		// give 0.
		float absVal = Mathf.Sin(Mathf.Abs(offset) * Mathf.PI);
		float absInv = (1 - absVal);
		main.boidGroups.attractorLightColor = attractorColorGradient.Evaluate( Mathf.Abs(absVal) );


		// With the attractor on, the morph gets absInv (1 with no swipe), WRP maps the orientation
		// quaternion's x from [-1, 1] to [1, 0], and resonance is y over oberheim_y_divider plus
		// the floor, e.g. y 15 gives 1.0 with the defaults.
		if(main.boidGroups.attractorEnabled){
			// let da boids take control and change dySTHE VIBEAR!!
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Stage2, 1f);
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Groove_Boid_Morph, absInv );

			// le gros change des accords de guitar
			main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.WRP, 1 - ( (GvrController.Orientation.x + 1) / 2 ) );

			// oberheim ftw
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Resonance, main.boidGroups.attractorPosition.y / oberheim_y_divider + oberheim_y_floor  );

		}else{
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Stage2, 0);
		}

		// Better to send every frame independent of boids since angle is constantly changing
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Pitch, attactor_to_cam_angle);

		// e.g. a distance of 30 sends 1.2.
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.WF__RRP, attractorDistFromCamera / 60 + 0.7f);

		if(trackHeight) {
			// Height 0 gives 0.3; the capped factor gives at most 0.39, the same as the untracked
			// return.
			return Mathf.Lerp(0.3f, 0.4f, Mathf.Min(main.steering.normalisedHeight, 0.9f)  );
		}
		return Mathf.Lerp(0.3f, 0.4f, 0.9f  );
	}

    public void Stage_Exit() {
    	main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Stage2, 0);
    }

	public void OnHeavyMessage(string type, float value) {

		if(type == "global_tick"){
			int count = (int)value;
			// Tick 0 also triggers a wave.
			if(count % glowWaveTriggerInterval == 0){				
				main.glowWave.TriggerWave();
			}

		}else if(type == "oberheim_note"){
			main.poles.PulseRandomLight();

		}else if(type.StartsWith("chord_")) {
			// only on the root note
			if(value == 0){
				main.sands.MorphImpulse();
			}

		}else if(type.StartsWith("chordglitch_")){
			// Glitch names do not start with "chord_", so they reach this branch and morph
			// whatever their value.
			main.sands.MorphImpulse();
		
		}
	}
}
