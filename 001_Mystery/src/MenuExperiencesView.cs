/*
 * Wires the menu's buttons to the MenuManager. Each MenuExpButton under this object opens the
 * scene it reports, the tutorial button opens SceneID.Tutorial and the credits button opens
 * credits. The whole panel is shown or hidden whenever experiencesEnabled changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuExperiencesView : MonoBehaviour {
    public MenuManager viewModel;

    public MenuOptionBtn btnTutorial;
    public MenuOptionBtn btnCredits;

    List<MenuExpButton> btnExperiences;

    // Start is called before the first frame update
    void Start() {
      // Collected once at Start, and only from active children, so buttons added or enabled later
      // never get a handler.
      btnExperiences = new List<MenuExpButton>(GetComponentsInChildren<MenuExpButton>());

      for (int i = 0; i < btnExperiences.Count; i++) {
        btnExperiences[i].Triggered += BtnExperience_OnTriggered;
      }

      btnTutorial.Triggered += BtnTutorial_OnTriggered;
      btnCredits.Triggered += BtnCredits_OnTriggered;
    
      viewModel.experiencesEnabled.Bind(OnEnableChanged);
    }

    void BtnExperience_OnTriggered(SceneID sceneToLoad) {
      viewModel.OpenExperience(sceneToLoad);
    }

    void BtnCredits_OnTriggered() {
      viewModel.OpenCredits();
    }

    void BtnTutorial_OnTriggered() {
      viewModel.OpenExperience(SceneID.Tutorial);
    }

    void OnEnableChanged(bool isEnabled) {
      gameObject.SetActive(isEnabled);
    }
}
