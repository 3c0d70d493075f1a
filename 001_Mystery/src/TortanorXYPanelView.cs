/*
 * Sizes the panel graphic every frame to the drag range in pixels plus a border on each side. For
 * example, maxOffset 0.5, pixelsToUnits 100 and borderOffset 10 give a side of 0.5·2·100 + 20 =
 * 120.
 */
using UnityEngine;

public class TortanorXYPanelView : MonoBehaviour
{
    public TortanorXYPanel xy;
    public float borderOffset;
    public RectTransform rect;

    public float pixelsToUnits = 100;

    private void Update()
    {
        var panelSize = xy.maxOffset * 2 * pixelsToUnits + borderOffset * 2;
        rect.sizeDelta = new Vector2(panelSize, panelSize);
    }
}
