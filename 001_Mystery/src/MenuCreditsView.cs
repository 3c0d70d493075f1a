/*
 * Shows or hides this panel to follow MenuManager.creditsEnabled, and closes the credits when the
 * back button fires.
 */
using UnityEngine;

public class MenuCreditsView : MonoBehaviour {
	
	public MenuManager viewModel;
	public MenuOptionBtn backButton;
	
	// Use this for initialization
	void Start () {
		backButton.Triggered += BackButton_OnTriggered;
		
		// Nothing here unbinds, so this handler keeps running while the object is inactive and can
		// switch it back on.
		viewModel.creditsEnabled.Bind(OnEnabledChanged);
	}
	
	void BackButton_OnTriggered() {
		viewModel.CloseCredits();
	}
	
	void OnEnabledChanged(bool isEnabled) {
		gameObject.SetActive(isEnabled);
	}
}
