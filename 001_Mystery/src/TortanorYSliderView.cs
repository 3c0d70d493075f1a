/*
 * At Start, places the top and bottom end markers at the panel's vertical extremes, maxOffset
 * either way along its up axis, then sizes and positions the line between them in anchored space.
 */
using UnityEngine;

public class TortanorYSliderView : MonoBehaviour
{
    public TortanorXYPanel xy;
    public RectTransform top;
    public RectTransform bottom;
    public RectTransform line;


    private void Start()
    {
        top.position = xy.transform.position + xy.transform.up * xy.maxOffset;
        bottom.position = xy.transform.position + xy.transform.up * -xy.maxOffset;

        var lineSizeDelta = line.sizeDelta;
        lineSizeDelta.y = top.anchoredPosition.y - bottom.anchoredPosition.y;
        line.sizeDelta = lineSizeDelta;
        line.anchoredPosition = bottom.anchoredPosition;
    }
}
