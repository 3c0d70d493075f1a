/*
 * Drives the final underwater stage: Stage_Enter sets up scenery, boid groups, lighting and the
 * trigger manager, and Stage_Update runs each frame to turn controller twist and attractor
 * position into light colour, formation scale and audio parameters. OnHeavyMessage reacts to ticks
 * and kicks from the audio patch, and tick 128 clears hold_at_start. After that, camera height
 * sets build_outro and arms the stage trigger near the bottom, and firing the trigger exits to the
 * menu. Holding the click button with the attractor enabled for five seconds enters playground
 * mode through PlaygroundModeTimer, which slows the world and fades an audio effect in; releasing
 * the button and keeping the attractor off for half a second leaves it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BonoboStage5Controller : StageController, IStageController {

	/// <summary>
	/// Tweened from 0 to 1 over five seconds on entry; the trigger can only arm once it has reached
	/// exactly 1.
	/// </summary>
	public float buildStrength = 0;
	public int stage_advance_interval = 256;
	public int wave_trigger_interval = 1024;
	public float build_outro = 0;
	/// <summary>
	/// While set, the camera's Y stays frozen and Stage_Update returns 0.5 before reaching the
	/// height logic, until tick 128 arrives in OnHeavyMessage.
	/// </summary>
	public bool hold_at_start = true;
	public bool outroSectionSet;
	public bool outroInstructionsTriggered;

	public float sandsY;
	/// <summary>
	/// Controller euler angles captured at click-down, with x holding the z angle and y holding the
	/// x angle; they are the zero point for the twist effect and go back to zero on release.
	/// </summary>
	Vector2 startingTwistPos = new Vector2(0,0);
	/// <summary>
	/// Scales the sine difference inside GetStateSwitchValue; with the default 0.001 even the
	/// largest difference of 2 gives about 0.0063, so the effect stays near zero unless a larger
	/// scale is set.
	/// </summary>
	public Vector2 effectTwistScale = Vector2.one * 0.001f;
	bool listeningForStartingPos = true;

	public List<Color> finalPortalLights = new List<Color>();
	public Color finalPortalColour;

	public Gradient attractorLightColorGradientY;

	/// <summary>
	/// Shared by both branches of PlaygroundModeTimer and reset at the start of each run.
	/// </summary>
	private float timer;
	private float playgroundEnterTime = 5f;
	private float playgroundExitTime = 0.5f;
	/// <summary>
	/// Upper bound on the distance parameter sent each frame; the playground tweens move it between
	/// 51 and 1.
	/// </summary>
	private float maxFadeToGreyDistance = 100f;
	private bool playgroundMode;
	private Coroutine goToPlaygroundMode;
	private Coroutine exitPlaygroundMode;
	private Tween playgroundEnterTween;

	public Vector3 defaultFormationDeform = Vector3.one;
	public Vector3 attractorFormationDeform = Vector3.one;
	public Vector3 attractorFormationRotation = Vector3.zero;

	// Use this for initialization
	public void Start () {
		trackHeight = true;
		hold_at_start = true;
	}

	public float Stage_Enter(){
		main.sands.y = sandsY;
		main.sands.maxZ = 9999;
		main.sands.gameObject.GetComponent<BonoboIlluminated>().lightSet = BonoboLights.LightSet.UNDERWATER_LIGHTS;
		
		main.ocean.minZ = 9999; // never show the ocean
		main.terrain.maxZ = -99999;

		trackHeight = true;
		hold_at_start = true;
		// Calls the base overload, which subscribes OnNextStageTriggered and resets the trigger
		// manager; the next line then disarms it, leaving arming to Stage_Update.
		Stage_Enter(true);
		main.stageTriggerManager.armed = false;

		main.stageTriggerManager.tickType = BonoboStageTriggerManager.TickType.global_tick;

		// Doubles whatever values are current, so each entry into this stage compounds on the
		// previous one.
		main.stageTriggerManager.flightTimeSeconds *= 2;
		main.stageTriggerManager.flightTimeTicks *= 2;

		DOVirtual.Float(0,1,5, (val) => {
			buildStrength = val;
		});

		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.BonoboStage5_OutroOberheimIsAttractorR1Set_Bool, 0);
		main.heavyFlock.SetFloatParameter(Hv_outlier_flock_AudioLib.Parameter.Stage_Bonobo_5_Outro_ReverbR1Set_LowPass, 0);

		main.boidGroups.boidSource.SetSourceA(MultiGPUBoids.SourceType.RaveSpherical);

		main.boidGroups.SetBlendOnAllGroups(0);
		main.boidGroups.SetBlendFeatherOnAllGroups(0);
		// Only the group at index 4 is captured, so at least five groups must exist or the index
		// throws.
		main.boidGroups.groups[4].SetCaptured();
		main.boidGroups.numGroupsActive = 5;

		main.lights.attractorModePoleDimAmount = 0.9f;
		main.boidGroups.attractorLightIntensity = 0.1f;

		main.underwaterLights.PulseRandomLight();

		main.sky.GetComponent<BonoboIlluminated>().lightSet = BonoboLights.LightSet.UNDERWATER_LIGHTS;

		main.boids.sourceTransformA.transform.localScale = defaultFormationDeform;

		// The same value Stage_Update returns while hold_at_start is set.
		return 0.5f;
	}

	public override void OnNextStageTriggered(){
		// Unsubscribing first means this handler runs once per subscription even if the trigger
		// fires again.
		main.stageTriggerManager.stageTriggered -= OnNextStageTriggered;

		main.stageTriggerManager.armed = false;
		main.stageTriggerManager.stageTriggerInterval = 2048;
		main.stageTriggerManager.currentStage ++;
		main.stageTriggerManager.DoEnd();

		main.steering.freezeY = true;

		// GetComponentsInParent searches the heavy object and then its ancestors; element 0 is the
		// nearest AudioSource, and an empty result would throw.
		AudioSource heavy = main.heavy.GetComponentsInParent<AudioSource>()[0];
		heavy.DOFade(0,5);

		main.ExitToMenu();
	}

	/// <summary>
	/// The base call returns 0 and is ignored; the returned value is the percussion level: 0.5
	/// while holding, 0.5 to 0.59 with height tracking, and 0.59 otherwise.
	/// </summary>
	public float Stage_Update() {
		base.Stage_Update();
		
		// angle between attractor & camera
		float attactorAngle = Mathf.Atan2(main.boidGroups.attractorPosition.z, main.boidGroups.attractorPosition.x);  // radians
		float cameraAngle = Mathf.Atan2(Camera.main.transform.forward.z, Camera.main.transform.forward.x);  // radians
		float attractorRelativeToCamera = ( attactorAngle - cameraAngle  ) * Mathf.Rad2Deg;  // degrees
		// The raw difference lies within ±360, so adding 450 (90 plus a full turn) keeps it
		// positive before the modulo; e.g. attractor at 90° and camera forward at 0° give 540 %
		// 360 = 180, always within [0, 360).
		float attactor_to_cam_angle = ((attractorRelativeToCamera + 450) % 360);

		// dis between attractor & camera
		float attractorDistFromCamera =  Vector3.Distance(Camera.main.transform.position, main.boidGroups.attractorPosition);

		// grow grow grow
		if(GvrController.ClickButtonDown){
			// Only the first click-down of a hold records the start pose and starts the enter
			// countdown.
			if(listeningForStartingPos){
				listeningForStartingPos = false;
				startingTwistPos.x = GvrController.Orientation.eulerAngles.z;
				startingTwistPos.y = GvrController.Orientation.eulerAngles.x;

				if(!playgroundMode){
					goToPlaygroundMode = StartCoroutine(PlaygroundModeTimer());
				}
			}
		}

		if(GvrController.ClickButtonUp){
			if(!listeningForStartingPos){
				listeningForStartingPos = true;
				startingTwistPos.x = 0;
				startingTwistPos.y = 0;

				// Releasing the button once playground mode was reached launches the same coroutine,
				// which runs the exit branch; before that, the enter countdown aborts on its own.
				if(goToPlaygroundMode != null && playgroundMode){
					StopCoroutine(goToPlaygroundMode);

					exitPlaygroundMode = StartCoroutine(PlaygroundModeTimer());
				}
			}
		}
		

		// Twist around z relative to the start pose, in [0, 1]; e.g. start 0° and current 30° give
		// a sine difference of -0.5, so scale 1 yields |sin(0.5π)| = 1 and scale 0.001 yields
		// about 0.0016.
		float effectZInfluence = GetStateSwitchValue(startingTwistPos.x, GvrController.Orientation.eulerAngles.z, effectTwistScale.x);
		float effectZ = 1 - effectZInfluence;

		float effectXInfluence = GetStateSwitchValue(startingTwistPos.y, GvrController.Orientation.eulerAngles.x, effectTwistScale.y);
		float effectX = 1 - effectXInfluence;

		//combined granular color-shifting effect
		Color zColor = attractorColorGradient.Evaluate( effectZInfluence );
		// The Y gradient is sampled at the product of both complements, so it reads 1 only when
		// neither twist has any influence.
		Color yColor = attractorLightColorGradientY.Evaluate( Mathf.Clamp01(effectZ * effectX) );
		// The X twist decides how far the colour moves from the z-gradient colour toward the
		// y-gradient colour.
		Color finalColor = Color.Lerp(zColor, yColor, effectXInfluence);
		
		main.boidGroups.attractorLightColor = finalColor;

		if(main.boidGroups.attractorEnabled){

			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.BonoboStage5_OutroOberheimIsAttractorR1Set_Bool, 1f);
			if(!playgroundMode){
				// In playground mode the enter and exit tweens own this effect level instead.
				main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.BonoboWorld_OutroOberheimEnableEffectR1Set_Bool, effectZInfluence);
			}

			// Centred at 0.5: an attractor x of 15 gives 1.0 and -15 gives 0.
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.BonoboStage5_OutroOberheimInfluenceR1Set_Pan, main.boidGroups.attractorPosition.x / 30 + 0.5f );
			// Attractor height is floored at 0.5.
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.BonoboStage5_OutroOberheimInfluenceR1Set_Decay, Mathf.Max(main.boidGroups.attractorPosition.y, 0.5f)  );

			// transform yoo boids :)
			main.boids.sourceTransformB.rotationSpeed = attractorFormationRotation;
			// The factor stays at 0.45 until the z influence passes 0.225; an influence of 0.5
			// gives a factor of 1.
			main.boids.sourceTransformB.transform.localScale = attractorFormationDeform * Mathf.Max((effectZInfluence)*2, 0.45f);

		}else{
			if(!playgroundMode){
				main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.BonoboStage5_OutroOberheimIsAttractorR1Set_Bool, 0);
				main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.BonoboWorld_OutroOberheimEnableEffectR1Set_Bool, 0);
			}

			// reset form
			main.boids.sourceTransformB.Reset();

		}

		if(!playgroundMode){
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.BonoboStage5_OutroOberheimAngleR1Set_Pan, attactor_to_cam_angle);
		}

		// Distance over 30, capped by maxFadeToGreyDistance; e.g. 90 units sends 3 normally but
		// only 1 once the playground enter tween has finished.
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.BonoboWorld_OutroOberheimDistanceR1Set_Pan, Mathf.Min( attractorDistFromCamera / 30, maxFadeToGreyDistance ) );

		// mute sands
		main.sands.receiveGlowWaves = false;

		// Until tick 128 the whole height and outro block below is skipped.
		if(hold_at_start){
			main.steering.freezeY = true;
			return 0.5f;
		}

		if(trackHeight) {
			// Playground mode locks altitude, which also holds build_outro steady.
			if(!playgroundMode){
				main.steering.freezeY = false;
			}else{
				main.steering.freezeY = true;
			}

			// A normalisedHeight of 0 gives 4 and a height of 1 gives 0.
			build_outro = (1 - main.steering.normalisedHeight) * 4;



			if(main.mainProgress > 0.52f){
				// outroSectionSet makes each crossing of 0.52 run its block once rather than every
				// frame.
				if(!outroSectionSet){
					outroSectionSet = true;
					main.lights.colourPalette = finalPortalLights;
					//prevent underwater pulses
					main.underwaterLights.lightPulseEnabled = false;
					
					//set attractor mode off
					main.boidGroups.SetBlendOnAllGroups(0);
					main.boidGroups.numGroupsActive = 1;
					main.boidGroups.groups[0].formationScaleTarget = 1f;
					main.boidGroups.flockCapturedToCamera = true;

					//active the portal
					this.main.stageTriggerManager.SetPortalColour(finalPortalColour);
					
					main.seafloorGreebles.gameObject.SetActive(true);
					main.seafloorGreebles.armed = true;
					main.seafloorGreebles.PrepopulateGreebles();
				}
			}else{
				if(outroSectionSet){
					outroSectionSet = false;
					main.lights.colourPalette = lightColours;
					//re-allow underwater pulses
					main.underwaterLights.lightPulseEnabled = true;
					main.underwaterLights.lightsSpawnAtCameraY = false;
					
					//set attractor mode on
					main.boidGroups.boidSource.SetSourceA(MultiGPUBoids.SourceType.RaveSpherical);
					main.boidGroups.SetBlendOnAllGroups(0);
					main.boidGroups.numGroupsActive = 5;
				}
			}

			// If going down is used to skip to end then arm the trigger when this happens
			if( build_outro > 3.9f && buildStrength == 1 ){
				// build_outro above 3.9 means normalisedHeight below 0.025; the instruction
				// sequence runs once, while arming is re-evaluated every frame.
				if(!outroInstructionsTriggered){
					outroInstructionsTriggered = true;
					main.instructions.DoExitSequence();
				}
				main.stageTriggerManager.armed = true;
			}else{
				main.stageTriggerManager.armed = false;
			}

			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Build_outro, build_outro); // region goes 0-4

			//this is to match the build_4 PERCUSSION <3
			float percussion_level = Mathf.Lerp(0.5f, 0.6f, Mathf.Min(build_outro / 4, 0.9f) );
			// e.g. build_outro 2 gives a factor of 0.5 and a level of 0.55; the factor is capped
			// at 0.9, so the top is 0.59.
			return percussion_level;
		}

		// Reached only when height tracking is off; sends the top of the 0–4 region.
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Build_outro, 4); // region goes 0-4

		//max drums
		return Mathf.Lerp(0.5f, 0.6f, 0.9f );
	}

	/// <summary>
	/// One coroutine serves both directions, choosing by playgroundMode when it starts. Entering
	/// needs the attractor to stay enabled for playgroundEnterTime while the world and jellyfish
	/// speeds ease down; turning the attractor off restores both speeds and ends without entering.
	/// Exiting needs the attractor to stay disabled for playgroundExitTime; turning it back on ends
	/// the countdown and keeps playground mode.
	/// </summary>
	IEnumerator PlaygroundModeTimer(){

		timer = 0;

		if(!playgroundMode){
			while(timer < playgroundEnterTime){
				timer+= Time.deltaTime;

				main.speedMultiplier = Mathf.Lerp(1.0f, 0.1f, timer / playgroundEnterTime);
				main.jellyfish.speedScale = Mathf.Lerp(0.005f, 0.00001f, timer / playgroundEnterTime);
				
				yield return null;
				
				// The check follows the yield, so the attractor state is tested at the start of
				// each following frame.
				if(main.boidGroups.attractorEnabled){
				}else{
					timer = 0;
					main.speedMultiplier = 1;
					main.jellyfish.speedScale = 0.005f;
					yield break;
				}
			}

			OnEnterPlaygroundMode();
		}else{
			while(timer < playgroundExitTime){
				timer+= Time.deltaTime;
				
				yield return null;
				
				if(!main.boidGroups.attractorEnabled){
				}else{
					timer = 0;
					yield break;
				}
			}

			OnExitPlaygroundMode();
		}
	}

	void OnEnterPlaygroundMode(){
		playgroundMode = true;
		// Kept so OnExitPlaygroundMode can kill it mid-fade; over 15 seconds it raises the effect
		// to 1 and shrinks the distance cap from 51 to 1.
		playgroundEnterTween = DOVirtual.Float(0,1,15, (val) => {
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.BonoboWorld_OutroOberheimEnableEffectR1Set_Bool, val);
			maxFadeToGreyDistance = ((1-val) * 50) + 1;
		});

		Debug.Log("Entered playground mode");
	}

	void OnExitPlaygroundMode(){
		playgroundMode = false;
		main.speedMultiplier = 1;
		main.jellyfish.speedScale = 0.005f;
		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.BonoboStage5_OutroOberheimIsAttractorR1Set_Bool, 0);
		playgroundEnterTween.Kill();
		// Starts from 1 whatever point the enter tween had reached, and brings the cap back to 51
		// over 3 seconds.
		DOVirtual.Float(1,0,3, (val) => {
			main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.BonoboWorld_OutroOberheimEnableEffectR1Set_Bool, val);
			maxFadeToGreyDistance = ((1-val) * 50) + 1;
		});

		Debug.Log("Exited playground mode");
	}

    public void Stage_Exit() {
		// Lowers the camera group by 150 local units.
		main.steering.cameraGroup.transform.localPosition -= Vector3.up * 150;

		main.stageTriggerManager.stageTriggered -= OnNextStageTriggered;

		main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.BonoboStage5_OutroOberheimIsAttractorR1Set_Bool, 0);
		main.sky.GetComponent<BonoboIlluminated>().lightSet = BonoboLights.LightSet.POLE_LIGHTS;

		main.boids.sourceTransformA.transform.localScale = Vector3.one;
		main.boids.sourceTransformB.Reset();
		main.boids.sourceTransformA.Reset();
    }

	public void OnHeavyMessage(string type, float value) {
		if(type == "global_tick"){
			// The cast truncates the tick value.
			int count = (int)value;

			// Tick 128 lets Stage_Update reach the height logic; every 16th tick, including 0,
			// calls jellyfish.OnBar.
			if(count == 128){
				hold_at_start = false;
			}
			if(count % 16 == 0){
				main.jellyfish.OnBar();
			}

		}else if(type == "drums_kick"){
			main.underwaterLights.PulseRandomLight();

		}


	}
}
