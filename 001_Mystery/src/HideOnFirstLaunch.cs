using UnityEngine;

/// <summary>
/// Sets this object's visibility once at Start, depending on whether this is the first launch.
/// </summary>
public class HideOnFirstLaunch : MonoBehaviour {

	public bool showOnFirstLaunch;
	public bool showNormally;

	// Use this for initialization
	void Start () {
		if(Main.firstTime){
			if(showOnFirstLaunch){
				gameObject.SetActive(true);
			}else{
				gameObject.SetActive(false);
			}
		}else{
			if(showNormally){
				gameObject.SetActive(true);
			}else{
				gameObject.SetActive(false);
			}
		}

		
	}
	
	// Update is called once per frame
	void Update () {

	}
}
