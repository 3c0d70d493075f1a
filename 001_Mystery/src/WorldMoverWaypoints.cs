/*
 * Moves the camera container along waypoint paths taken from the creator's current section. An
 * iTween value tween drives sectionProgress from 0 to 1 over sectionDuration and calls
 * sectionProgressUpdate, which picks a path once progress passes 0.3 and notifies the creator.
 * Update puts the container on the chosen path each frame. On completion the creator is told the
 * section is cleared, and the next section starts.
 */
using UnityEngine;
using System;
using System.Collections;

public class WorldMoverWaypoints : MonoBehaviour {
	
	public SectionCreator creator;
	public GameObject cameraContainer;

	public Transform[] pathStraight;
	public Transform[] pathLeft;
	public Transform[] pathRight;

	public bool moving = true;

	[Range(0.1f,40f)]
	public float sectionDuration = 40f;

	[Range(0.001f,0.7f)]
	public float sectionRotationDurationFrac = 0.2f;

	[Range(0.0f,1f)]
	public float sectionProgress = 0f;

	[Range(0.0f,1.0f)]
	public float steer = 0.5f;

	public bool steering = false;
	public WorldSteerDirection currentSteer = WorldSteerDirection.Straight;

	private bool initialised = false;
	
	
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(!moving)
			return;

		// The first section starts on the first moving frame, not in Start.
		if(!initialised){
			StartSection();
			initialised = true;
		}

		switch(currentSteer){
			case WorldSteerDirection.Straight:
				iTween.PutOnPath(cameraContainer, pathStraight, sectionProgress);
				break;

			case WorldSteerDirection.Left:
				iTween.PutOnPath(cameraContainer, pathLeft, sectionProgress);
				break;

			case WorldSteerDirection.Right:
				iTween.PutOnPath(cameraContainer, pathRight, sectionProgress);
				break;
		}
	}
	
	private void StartSection(){
      steering = false;
      currentSteer = WorldSteerDirection.Straight;

	  Debug.Log("pulling waypoints from "+creator.currentSection.name);
	  // Paths come from named children; a missing name makes findChildInContainer return null.
	  GameObject paths = findChildInContainer(creator.currentSection, "PATHS(Clone)");
	  // Straight sections use the long straight path and all other types use the junction's
	  // straight path.
	  string straightName = (creator.currentSectionType == WorldSectionType.Straight) ? "STRAIGHT_LONG" : "STRAIGHT_JUNCTION";
	  GameObject straights = findChildInContainer(paths, straightName);
	  pathStraight = getChildTransforms(straights);

	  GameObject lefts = findChildInContainer(paths, "LEFT");
	  pathLeft = getChildTransforms(lefts);

	  GameObject rights = findChildInContainer(paths, "RIGHT");
	  pathRight = getChildTransforms(rights);

      Hashtable tweenOps = new Hashtable();

      tweenOps.Add("from", 0f);
      tweenOps.Add("to", 1f);
      tweenOps.Add("time", sectionDuration);
      tweenOps.Add("easetype", iTween.EaseType.linear);
      // iTween invokes these callbacks by method name on this GameObject, so the names must match
      // the public methods below.
      tweenOps.Add("onupdate", "sectionProgressUpdate");
      tweenOps.Add("oncomplete", "sectionProgressComplete");

      iTween.ValueTo(this.gameObject, tweenOps);
	}

	public void sectionProgressUpdate(float val){
		sectionProgress = val;

		// Once past 0.3 of the section, choose the path
		if(sectionProgress > 0.3f && !steering){
			steering = true;

			if(creator.currentSectionType != WorldSectionType.Junction){
				currentSteer = WorldSteerDirection.Straight;
				creator.pathChosen(PathChoice.Straight);

			}else{

			    Hashtable tweenOps = new Hashtable();
			    // The turn lasts this fraction of the section time, 8 seconds with the defaults of
			    // 0.2 and 40.
			    tweenOps.Add("time", sectionRotationDurationFrac * sectionDuration);
			    tweenOps.Add("easetype", iTween.EaseType.easeInOutCubic);

			    // A steer of exactly 0.5 turns left.
			    if(steer > 0.5f){
					currentSteer = WorldSteerDirection.Right;
					creator.pathChosen(PathChoice.Right);
					// RotateBy takes fractions of a full turn, so 0.125 is 45 degrees about y.
					tweenOps.Add("y", 0.125f);
				}else{
					currentSteer = WorldSteerDirection.Left;
					creator.pathChosen(PathChoice.Left);
					tweenOps.Add("y", -0.125f);
				}

				iTween.RotateBy(cameraContainer, tweenOps);


			}
		}

	}

	public void sectionProgressComplete(){
    sectionProgress = 0f;
		// The creator is notified before StartSection, which then reads whatever section the
		// creator holds.
		creator.clearedSection();
    	StartSection();
	}

    public Transform[] getChildTransforms(GameObject parent){
      // GetComponentsInChildren includes the parent itself and, by default, only active objects;
      // the loop drops the parent and keeps the descendants in hierarchy order as waypoints.
      Transform[] tList = parent.GetComponentsInChildren<Transform>();
      ArrayList deepChildList = new ArrayList();
      
      for (int i = 0; i < tList.Length; i++) {
        if (tList[i] != parent.transform){
          deepChildList.Add(tList[i]);
        }
      }
      
      Transform[] deepChildArray = new Transform[deepChildList.Count];
      
      for (int i = 0; i < deepChildList.Count; i++) {
        deepChildArray[i] = deepChildList[i] as Transform;
      }
      return deepChildArray;
	}

	private GameObject findChildInContainer(GameObject parent, string name){
		// Searches the parent and its active descendants, returning the first match by name.
		Transform[] tList = parent.transform.GetComponentsInChildren<Transform>();

		foreach(Transform child in tList){
			if(child.name == name)
				return child.gameObject;
		}
		return null;
	}

}
