/*
 * Mirrors the main text view model by toggling this GameObject with visibility and passing text to
 * the SmoothTextChanger, but only while the object is active.
 */
using UnityEngine;

using DG.Tweening;
using MonsterLove.Data;

public class TortanorMainTextView : MonoBehaviour
{
    public TortanorMainTextVModel model;

    public SmoothTextChanger title;

    private void Awake()
    {
        // Stays bound while the object is inactive, so it can turn the object back on.
        model.visible.Bind(OnEnabledChanged);
    }

    void OnEnable()
    {
        model.text.Bind(OnTextChanged);
    }

    void OnDisable()
    {
        model.text.Unbind(OnTextChanged);
    }

    void OnEnabledChanged(bool isEnabled)
    {
        gameObject.SetActive(isEnabled);
    }

    void OnTextChanged(string newText)
    {
        title.SetText(newText);
    }
}
