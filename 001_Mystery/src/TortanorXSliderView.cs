/*
 * At Start, places the left and right end markers at the panel's horizontal extremes, maxOffset
 * either way along its right axis, then sizes and positions the line between them in anchored
 * space.
 */
using UnityEngine;

public class TortanorXSliderView : MonoBehaviour
{
    public TortanorXYPanel xy;
    public RectTransform left;
    public RectTransform right;
    public RectTransform line;


    private void Start()
    {
        left.position = xy.transform.position + xy.transform.right * -xy.maxOffset;
        right.position = xy.transform.position + xy.transform.right * xy.maxOffset;

        var lineSizeDelta = line.sizeDelta;
        lineSizeDelta.x = right.anchoredPosition.x - left.anchoredPosition.x;
        line.sizeDelta = lineSizeDelta;
        line.anchoredPosition = left.anchoredPosition;
    }
}
