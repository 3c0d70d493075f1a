/*
 * Runs the menu's entry and exit through cutscenes. At start it lifts the menu 100000 units and
 * plays the show-menu cutscene a second later. OpenScene plays the transition cutscene, fades the
 * menu audio, and loads the scene when that cutscene finishes. DoTransition instead eases synapse
 * intensity, environment depth scale and camera far plane, then fades out and loads.
 */
using UnityEngine;
using System.Collections;
using CinemaDirector;

public class MenuTransitionManager : MonoBehaviour {

	public MenuSynapseManager synapses;
	public Transform environment;
	public Transform menu;

	public float duration;
	public float envScale;


	public AnimationCurve synapseEase;
	public AnimationCurve camFarEase;
	public AnimationCurve envScaleEase;

    public Cutscene transitionCutscene;
    public Cutscene showMenuCutscene;

	// Use this for initialization
	void Start () {
        transitionCutscene.Optimize();
        showMenuCutscene.Optimize();

        menu.transform.localPosition = new Vector3(0, 100000, 0);
        // Invoke finds ShowMenu by name, so renaming that method breaks this call.
        Invoke("ShowMenu", 1.0f);
    }

    public void ShowMenu() {
        showMenuCutscene.Play();
    }

    public void OpenScene(SceneID sceneID) {
        transitionCutscene.Play();
        MenuAudio.FadeOut();

        ScreenFader.FADE_TIME = 2f;

        transitionCutscene.CutsceneFinished += (obj, e) => {
            ScreenFader.FADE_TIME = 4f;
            Main.LoadScene(sceneID);
        };
    }

	IEnumerator DoTransition(SceneID sceneID) {
		float synapseStart = synapses.intensity, envScaleStart = environment.localScale.z, camFarStart = Camera.main.farClipPlane;

		float t = 0f;

		// t is advanced before the test, so the body never runs with t at 1 or more.
		while((t += Time.deltaTime / duration) < 1f) {
			synapses.intensity = Mathf.Lerp(synapseStart, 1f, synapseEase.Evaluate(t));
			environment.localScale = new Vector3(envScaleStart, 1f, Mathf.Lerp(1f, envScale, envScaleEase.Evaluate(t)));
			Camera.main.farClipPlane = Mathf.Lerp(camFarStart, 30f, camFarEase.Evaluate(t));
			yield return null;
		}

		Controller.SetVisible(false);
		ScreenFader.FadeOut(() => { Main.LoadScene(sceneID); });
	}
}
