/*
 * Animates a ring sprite in and out with DOTween, following the RingVisible flag of the parent's
 * ITortanorRingVisible component. Awake keeps the authored scale as the shown size, then rescales
 * the ring by scaleCoef and makes it fully transparent. Showing tweens scale and alpha up
 * together. Hiding tweens them back and deactivates the object when the tween ends.
 */
using DG.Tweening;
using UnityEngine;

public class TargeterRingBig : MonoBehaviour {
    public GameObject parent;
    public ITortanorRingVisible dataProvider;

    public float ringAlpha = 0.75f;
    public float duration;
    public float scaleCoef;

    private SpriteRenderer sprite;
    private Vector3 targetScale;

    private Sequence animIn;
    private Sequence animOut;

    void Awake() {
        // The parent must hold an ITortanorRingVisible component, or the binding below fails.
        dataProvider = (ITortanorRingVisible)parent.GetComponent(typeof(ITortanorRingVisible));
        sprite = GetComponent<SpriteRenderer>();
        
        targetScale = transform.localScale;
        transform.localScale = targetScale * scaleCoef;

        Color color = sprite.color;
        color.a = 0.0f;
        sprite.color = color;

        dataProvider.RingVisible.Bind(OnVisibleChanged);
    }

    void OnVisibleChanged(bool isVisible) {
        if (isVisible) {
            gameObject.SetActive(true);
            // The opposite sequence is killed first so two tweens never pull scale and alpha in
            // different directions at once.
            animOut.Kill();

            animIn = DOTween.Sequence();
            animIn.Insert(0.0f, transform.DOScale(targetScale, duration));
            animIn.Insert(0.0f, sprite.DOFade(ringAlpha, duration));
        } else {
            animIn.Kill();

            animOut = DOTween.Sequence();
            animOut.Insert(0.0f, transform.DOScale(targetScale * scaleCoef, duration));
            animOut.Insert(0.0f, sprite.DOFade(0.0f, duration));
            // Deactivation waits for the fade-out to finish; if the ring is shown again before
            // then, animOut is killed and this callback never runs.
            animOut.OnComplete(OnAnimOutComplete);
        }
    }

    void OnAnimOutComplete() {
        gameObject.SetActive(false);
    }
}
