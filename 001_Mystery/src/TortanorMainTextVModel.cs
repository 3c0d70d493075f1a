/*
 * Holds observable visibility and text for the main title, starting hidden with empty text. The
 * setters write through so that bound views are notified.
 */
using UnityEngine;

using MonsterLove.Data;

public class TortanorMainTextVModel : MonoBehaviour
{
    public PropertyStore<bool> visible = new PropertyStore<bool>(false);
    public PropertyStore<string> text = new PropertyStore<string>(string.Empty);

    public void SetVisible(bool isVisible)
    {
        visible.Value = isVisible;
    }

    public void SetText(string text)
    {
        this.text.Value = text;
    }
}
