/*
 * Base for stage controllers: Stage_Enter pushes the stage's trigger settings, palette, boid
 * textures and sky colours onto the shared BonoboMain objects and subscribes OnNextStageTriggered,
 * which subclasses override. The static and instance helpers serve per-frame easing and colour
 * lookup.
 */
using System.Collections.Generic;
using UnityEngine;

public class StageController : MonoBehaviour {

	public bool IS_ACTIVE_CONTROLLER = false;

	public BonoboMain main;

	public int stageId = -1;
	public bool trackHeight = false;

	public List<Color> lightColours;
	public bool AUTHOR_MODE;
	public Gradient attractorColorGradient;

	public BonoboNormalColourSettings sandColourSettings;
	public BonoboNormalColourSettings terrainColourSettings;

	public Texture bonoboidTextureDefault, bonoboidTextureAttractorMode;

	public int stageTriggerInterval = 256;
	public float triggerStartY = 5.3f;

	public Gradient bottomSkyColor, topSkyColor;

	public float Stage_Enter(bool rearmStageTrigger = true){
		main.stageTriggerManager.currentStage = stageId;
		main.stageTriggerManager.stageTriggerInterval = stageTriggerInterval;
		main.stageTriggerManager.startY = triggerStartY;

		// Adds one subscription on every call, so each entry needs a matching removal.
		main.stageTriggerManager.stageTriggered += OnNextStageTriggered;
		main.stageTriggerManager.Reset(rearmStageTrigger);
		
		trackHeight = true;

		if(lightColours.Count > 0)
			main.lights.colourPalette = lightColours;
		
		main.boidTexture.sourceA = bonoboidTextureDefault;
		main.boidTexture.sourceB = bonoboidTextureAttractorMode;

		main.lights.bottomSkyColor = bottomSkyColor;
		main.lights.topSkyColor = topSkyColor;

		return 0;
	}

	public float Stage_Update(){

		return 0;
	}

	public virtual void OnNextStageTriggered(){

	}

	public void SetActiveStageController(bool val){
		gameObject.SetActive(val);
		IS_ACTIVE_CONTROLLER = val;
	}

	public void FxParameterChange(float x, float y, float z){

	}

	public Color GetColor(int index){
		// Wraps the index, e.g. 5 with three colours gives entry 2; a negative index leaves a
		// negative remainder.
		if(lightColours.Count == 0) return Color.white; else return lightColours[ index % lightColours.Count ];
	}

	public float Lerpy(float a, float b, float t){
		// Snaps when the gap is under 1% of a, e.g. a 100 and b 100.5 return 100.5; when a is zero
		// or below, it never snaps.
		if(Mathf.Abs(a-b) < a * 0.01f){
			return b;
		}else{
			return Mathf.Lerp(a, b, t);
		}
	}
	
	public static float GetStateSwitchValue(float startPos, float currentPos, float scale){
		// The result is in [0, 1]; e.g. start 0°, current 90° and scale 0.5 give a difference of
		// -1, then |sin(0.5π)| = 1.
		float zDir = Mathf.Sin(Mathf.Deg2Rad * startPos) - Mathf.Sin(Mathf.Deg2Rad * currentPos);
		return Mathf.Abs( Mathf.Sin( Mathf.Abs(zDir * scale) * Mathf.PI ) );
	}
}
