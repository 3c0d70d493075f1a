/*
 * Eases the child CanvasGroup's alpha toward a level chosen by the trigger's state: 0.3 when
 * Selected, 0.15 when Over or Animating, and 0 when Ignited or Out. Attract leaves the target
 * unchanged.
 */
using UnityEngine;

public class TortanorTriggerBg : MonoBehaviour
{
    public TortanorTrigger trigger;
    public CanvasGroup sliderCanvas;

    static float MAX_ALPHA = 0.3f;
    [Range(0, 1)] public float targetAlpha;

    private void Awake()
    {
        trigger.state.Bind(OnStateChanged);

        sliderCanvas = gameObject.GetComponentInChildren<CanvasGroup>();

        sliderCanvas.alpha = 0;
    }

    void OnStateChanged(TortanorTrigger.States state)
    {
        switch (state)
        {
            case TortanorTrigger.States.Selected:
                targetAlpha = MAX_ALPHA;
                break;
            case TortanorTrigger.States.Animating:
                targetAlpha = MAX_ALPHA * 0.5f;
                break;
            case TortanorTrigger.States.Ignited:
                targetAlpha = 0f;
                break;
            case TortanorTrigger.States.Over:
                targetAlpha = MAX_ALPHA * 0.5f;
                break;
            case TortanorTrigger.States.Out:
                targetAlpha = 0f;
                break;
            default:
                break;
        }
    }

    void Update()
    {
        // Each frame it covers 10% of the remaining distance. Going from 0 toward 0.3, the alpha
        // reads 0.03, then 0.057, and so on.
        sliderCanvas.alpha = Mathf.Lerp(sliderCanvas.alpha, targetAlpha, 0.1f);
    }
}
