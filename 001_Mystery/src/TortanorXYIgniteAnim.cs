/*
 * Plays the ignition animation while the child trigger is Animating. Enabling it turns on the
 * absorb and flame effects and tweens the panel value linearly from 0 to 1 over animateDuration,
 * shaped by easeValue equally on both axes. On completion it shows the burst and lit effects and
 * notifies the trigger, which moves to Out and so disables this component.
 */
using UnityEngine;

using DG.Tweening;

public class TortanorXYIgniteAnim : MonoBehaviour
{
    public float animateDuration;
    public AnimationCurve easeValue;

    TortanorTrigger trigger;
    TortanorXYPanel xyPanel;
    Tweener tween;

    float absorbStartRate;

    private void Awake()
    {
        trigger = GetComponentInChildren<TortanorTrigger>();
        xyPanel = GetComponent<TortanorXYPanel>();
        trigger.state.Bind(OnStateChanged);

        absorbStartRate = trigger.pxAbsorb.emission.rate.constant;
    }

    void OnStateChanged(TortanorTrigger.States state)
    {
        this.enabled = state == TortanorTrigger.States.Animating;
    }

    private void OnEnable()
    {
        trigger.pxAttract.loop = false;
        trigger.pxAbsorb.gameObject.SetActive(true);
        trigger.pxFlame.gameObject.SetActive(true);

        tween = DOVirtual.Float(0, 1, animateDuration, OnAnimUpdate)
            .OnComplete(OnAnimComplete)
            .SetEase(Ease.Linear)
            ;
    }

    void OnAnimUpdate(float t)
    {
        xyPanel.SetValue(Vector2.one * easeValue.Evaluate(t));
    }

    void OnAnimComplete()
    {
        trigger.pxBurst.gameObject.SetActive(true);
        trigger.pxLit.gameObject.SetActive(true);

        trigger.OnAnimationComplete();
    }

    private void OnDisable()
    {
        if (tween != null)
            tween.Kill();
    }
}
