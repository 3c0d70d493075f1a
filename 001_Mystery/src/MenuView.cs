/*
 * Mirrors two MenuManager properties onto this view: a new title is written into the TextMeshPro
 * label, and visible turns the whole GameObject on or off.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MenuView : MonoBehaviour {
    public MenuManager viewModel;
    
    public TextMeshProUGUI title;

    // Start is called before the first frame update
    void Start() {
        viewModel.title.Bind(OnTitleChanged);
        viewModel.visible.Bind(OnVisibleChanged);
    }

    void OnVisibleChanged(bool isVisible) {
        gameObject.SetActive(isVisible);
    }

    void OnTitleChanged(string newTitle) {
        title.text = newTitle;
    }
}
