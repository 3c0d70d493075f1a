/*
 * Holds the menu's observable state as PropertyStore values that views bind to, and switches
 * between the experience list and the credits. OpenCredits and CloseCredits set creditsEnabled and
 * experiencesEnabled to opposite values and swap the title. OpenExperience hands the scene to the
 * transition manager and logs an analytics event with the scene's name.
 */
using MonsterLove.Data;
using UnityEngine;

public class MenuManager : MonoBehaviour {
    public MenuTransitionManager transitionManager;

    public PropertyStore<bool> visible = new PropertyStore<bool> (true);
    public PropertyStore<bool> experiencesEnabled = new PropertyStore<bool>(true);
    public PropertyStore<bool> creditsEnabled = new PropertyStore<bool>(false);
    public PropertyStore<string> title = new PropertyStore<string>(string.Empty);

    public string defaultTitle = "Musical Journeys";

    public string creditsTitle = "Credits";

    void Start() {
        title.Value = defaultTitle;
    }

    public void OpenExperience(SceneID sceneID) {
        transitionManager.OpenScene(sceneID);
        HorizonsAnalytics.Ev("openScene", sceneID.ToString());
    }

    public void OpenCredits() {
        creditsEnabled.Value = true;
        experiencesEnabled.Value = false;

        title.Value = creditsTitle;
        HorizonsAnalytics.Ev("openCredits", "credits");
    }

    public void CloseCredits() {
        creditsEnabled.Value = false;
        experiencesEnabled.Value = true;
        title.Value = defaultTitle;
    }
}
