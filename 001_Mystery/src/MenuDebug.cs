/*
 * Each app-button press moves count through 0 to 3 and back to 0, and each value shows a different
 * mix of balls, sky and menu.
 */
using UnityEngine;

public class MenuDebug : MonoBehaviour {
	
	public GameObject balls;
	public GameObject sky;
	public GameObject menu;

	int count;

	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
		if(GvrController.AppButtonDown) {
			// count starts at 0, so the first press gives case 1 (balls only), and the fourth
			// press returns to case 0 with all three shown.
			count++;
			count = count % 4;
			switch(count) {
			case 0:
				balls.SetActive(true);
				sky.SetActive(true);
				menu.SetActive(true);
				break;
			case 1:
				balls.SetActive(true);
				sky.SetActive(false);
				menu.SetActive(false);
				break;
			case 2:
				balls.SetActive(false);
				sky.SetActive(true);
				menu.SetActive(false);
				break;
			case 3:
				balls.SetActive(false);
				sky.SetActive(false);
				menu.SetActive(true);
				break;
			default:
				break;
			}
		}
	}
}
