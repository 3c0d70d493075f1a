/*
 * Mirrors the stillness view model onto a title. New text is passed to the smooth text changer,
 * the title is cleared when the model becomes invisible, and this object is moved to the model's
 * text position.
 */
using DG.Tweening;
using MonsterLove.Data;
using UnityEngine;

public class TortanorTargetText : MonoBehaviour
{
    public TortanorStillnessVModel model;

    public SmoothTextChanger title;
    
    private void Awake()
    {
        model.visible.Bind(OnEnabledChanged);        
        model.text.Bind(OnTextChanged);
        model.textPosition.Bind(OnTextPositionChanged);
    }

    private void OnEnable()
    {
        
    }

    private void OnDisable()
    {
        
    }

    private void OnEnabledChanged(bool isEnabled)
    {
        // Only hiding clears the text; becoming visible waits for the next text change to fill the
        // title.
        if (!isEnabled)
        {
            title.SetText(string.Empty);
        }
    }

    private void OnTextChanged(string newText)
    {
        title.SetText(newText);
    }

    private void OnTextPositionChanged(Vector3 newPosition)
    {
        transform.position = newPosition;
    }
}
