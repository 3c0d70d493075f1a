/*
 * Draws a radial control on a canvas: a filled centre button, a ring of up to five arcs and a
 * progress circle, all created in Start as child objects stretched over the canvas. Every frame,
 * Update recomputes each arc's start and end angle from segmentCount and segmentOffset. Animating
 * those two floats through SetSegmentCount therefore makes the ring split or merge smoothly. Arcs
 * whose angles collapse to one value are disabled rather than destroyed. Arc and button colours
 * change either instantly or through a DOTween colour tween.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
[RequireComponent(typeof(CanvasRenderer))]
public class CarUI : MonoBehaviour
{
    /// <summary>
    /// Start overwrites all five entries and Update always walks exactly five, so the ring never
    /// shows more than five arcs.
    /// </summary>
    public UISegment[] segments = new UISegment[5];

    [Range(0, 1)]
    public float segmentInnerRadius;

    [Range(0, 1)]
    public float segmentOuterRadius;

    public float anglePerStep = 0.1f;

    [Range(0, 1)]
    public float progressInnerRadius;

    [Range(0, 1)]
    public float progressOuterRadius;

    [Range(0, 1)]
    public float buttonRadius;

    public UISegment button;
    public UICircle progressCircle;

    /// <summary>
    /// Kept as a float so it can be tweened through fractional values, which Update turns into arcs
    /// of unequal width.
    /// </summary>
    public float segmentCount;
    public float segmentOffset;

    public float segmentInset = 0.05f;

    [Range(0, 1)]
    public float progress;

    public float morphDuration = 2;

    private UISegment addSegment(float innerRadius, float outerRadius, float startAngle, float endAngle)
    {
        GameObject segment = new GameObject();
        segment.transform.parent = this.gameObject.transform;

        UISegment seg = segment.AddComponent<UISegment>();
        RectTransform t = segment.GetComponent<RectTransform>();
        t.up = Vector3.forward;
        
        // Anchoring to the full parent rect with zero offsets makes the child cover the whole
        // canvas area, so its radii and angles alone decide what is drawn.
        t.anchorMin = new Vector2(0, 0);
        t.anchorMax = new Vector2(1, 1);
        t.offsetMin = new Vector2(0, 0);
        t.offsetMax = new Vector2(0, 0);

        seg.anglePerStep = anglePerStep;
        seg.startAngle = startAngle;
        seg.endAngle = endAngle;
        seg.innerRadius = innerRadius;
        seg.outerRadius = outerRadius;

        return seg;
    }

    private UICircle addCircle(float radius)
    {
        GameObject segment = new GameObject();
        segment.transform.parent = this.gameObject.transform;

        UICircle seg = segment.AddComponent<UICircle>();
        RectTransform t = segment.GetComponent<RectTransform>();
        t.up = Vector3.forward;

        t.anchorMin = new Vector2(0, 0);
        t.anchorMax = new Vector2(1, 1);
        t.offsetMin = new Vector2(0, 0);
        t.offsetMax = new Vector2(0, 0);

        seg.radius = buttonRadius;
        seg.anglePerStep = anglePerStep;

        return seg;
    }

    void Start()
    {
        // The button is created first, so the arcs and the progress circle, as later siblings,
        // draw over it.
        button = addSegment(0, buttonRadius, 0, 2 * Mathf.PI);
        for (int i = 0; i < 5; ++i)
        {
            // Both angles start at zero; Update assigns the real ones on the first frame.
            segments[i] = addSegment(segmentInnerRadius, segmentOuterRadius, 0f, 0f);
        }

        progressCircle = addCircle(buttonRadius);
    }
    
    void Update()
    {

        for (int i = 0; i < 5; ++i)
        {
            float seg_start = 0;
            float seg_stop = 0;

            // Example midway through a morph with segmentCount 2.5: delta is 0.8π, so arc 0 spans
            // 0 to 0.8π and arc 1 spans 0.8π to 1.6π. Arc 2 is clamped to end at 2π, and arcs 3
            // and 4 start and end at 2π, so they are disabled below.
            if (segmentCount > 1)
            {
                float delta = 2f * Mathf.PI / segmentCount;
                seg_start = i * delta;
                seg_start = Mathf.Min(2 * Mathf.PI, seg_start);
                seg_stop = Mathf.Min(2 * Mathf.PI, seg_start + delta);
            }
            else
            {
                // For counts of one or less, only the first arc is drawn; the others end up with
                // zero width and are disabled below.
                if(i == 0)
                {
                    seg_stop = 2 * Mathf.PI;
                    // Starts count full turns before the end, so count 1 gives a full ring
                    // whatever the offset.
                    seg_start = seg_stop - segmentCount * Mathf.PI * 2;
                }
                else
                {
                    seg_start = segments[i].endAngle = 0f;
                }
            }

            // set a bunch of variables
            segments[i].inset = segmentInset;
            // The offset is added to both ends, so it rotates an arc without changing its width
            // and keeps zero-width arcs disabled.
            seg_start += segmentOffset;
            seg_stop += segmentOffset;
            segments[i].startAngle = seg_start;
            segments[i].endAngle = seg_stop;
            segments[i].enabled = segments[i].startAngle != segments[i].endAngle;
        }

        progressCircle.fraction = progress;
        progressCircle.enabled = progress > 0;
    }

    public void SetSegmentCount(int count, float offset)
    {
        // Both tweens run side by side for morphDuration with the same ease, so count and rotation
        // finish together while Update draws each intermediate value.
        DOTween.To(()=>segmentCount, x=> segmentCount = x, count, morphDuration).SetEase(Ease.InOutCubic);
        DOTween.To(() => segmentOffset, x => segmentOffset = x, offset, morphDuration).SetEase(Ease.InOutCubic);
    }

    public void SetSegmentColor(int segmentIndex, Color color, float duration)
    {
        // segmentIndex must be 0 to 4, the range Start fills.
        segments[segmentIndex].DOColor(color, duration);
    }

    public void SetSegmentColorInstant(int segmentIndex, Color color)
    {
        segments[segmentIndex].color = color;
    }

    public void SetButtonColor(Color color, float duration)
    {
        button.DOColor(color, duration);
    }
}
