/*
 * Runs a beat-timed burst effect: while enabled, a solid block pulses in scale on every beat, then
 * hides and its child pieces fly outward while shrinking to nothing. OnEnable schedules the burst
 * after a random number of beats, starts the pulse loop and subscribes to the Heavy state event,
 * and any state change also triggers Explode. Explode counts the pieces in flight, and the last
 * piece to finish clears the exploding flag and can switch the object off. OnDisable kills the
 * pending timer, puts every piece back at its rest position and shows the solid block again.
 */
using UnityEngine;
using DG.Tweening;

public class CarExplodingCube : MonoBehaviour
{
    /// <summary>
    /// Filled in Start with every Transform under this object, including the object itself and the
    /// solid block; those two are skipped wherever pieces are moved.
    /// </summary>
    public Transform[] fragments;
    /// <summary>
    /// Rest local position of each entry in fragments, at the same index; Explode also uses it as
    /// the direction the piece flies along.
    /// </summary>
    public Vector3[] fragOrigins;

    public GameObject solid;
    
    /// <summary>
    /// Beats per minute, so 60 / TEMPO is seconds per beat, about 0.517 s at 116.
    /// </summary>
    public float TEMPO = 116f;
    public float beatDelay = 2;
    /// <summary>
    /// Passed to the integer Random.Range, whose upper bound is exclusive, so a value of 1 gives an
    /// offset of -1 or 0 beats.
    /// </summary>
    public int beatVariance = 1;
    
    /// <summary>
    /// Multiplies a piece's rest position to get its end point; the variance fields are
    /// plus-or-minus fractions of distance and duration.
    /// </summary>
    public float distance = 10;
    public float distanceVariance = 0.2f;
    public float duration = 2;
    public float durationVariance = 0.5f;

    public HeavyCarInterface heavy;

    public AnimationCurve customEase;

    public bool deactivateAfterExplode;
    
    Tween currentTween;
    Sequence beatSequence;
    /// <summary>
    /// Number of pieces whose shrink tween has not finished yet.
    /// </summary>
    int flyingFragments;

    [InspectorButton("Explode")]
    public bool debugExplode;

    // Start is called before the first frame update
    void Start()
    {
        fragments = GetComponentsInChildren<Transform>();
        fragOrigins = new Vector3[fragments.Length];
        for (int i = 0; i < fragments.Length; i++)
        {
            fragOrigins[i] = fragments[i].localPosition;
            // Only the pieces start hidden; the root and the solid block stay as they are.
            if(fragments[i] != transform && fragments[i] != solid.transform)
                fragments[i].gameObject.SetActive(false);
        }
    }

    bool exploding = false;
    private void OnEnable()
    {
        exploding = false;
        // At 116 BPM with beatDelay 2 and variance 1 this is 0.517 × (1 or 2), so about 0.52 s or
        // 1.03 s.
        var delayTime = 60f / TEMPO * (beatDelay + Random.Range(-beatVariance, beatVariance));
        if (currentTween != null)
            currentTween.Kill();
        currentTween = DOVirtual.DelayedCall(delayTime, () => { Explode(); });

        // The beat pulse starts two beats after enabling unless the cube has already burst; a loop
        // from an earlier enable is killed before the new one is built.
        DOVirtual.DelayedCall(60f / TEMPO * 2f, () => {
            if (!solid.activeSelf) return;
            if (beatSequence != null)
                beatSequence.Kill();
            beatSequence = DOTween.Sequence();
            // Each pulse punches the scale by 10% for one second.
            beatSequence.Insert(0, transform.DOPunchScale(Vector3.one * 0.1f, 1, 10, 0.1f));
            // The sequence length is the longer of the one-second punch and one beat, and that
            // length is the loop period.
            beatSequence.InsertCallback(60f / TEMPO, () => {
            });
            beatSequence.SetLoops(-1);
        });

        // Paired with the unsubscribe in OnDisable, so repeated enables do not stack handlers.
        heavy.state += OnHeavyStateChange;
    }

    void OnDisable()
    {
        if (currentTween != null)
            currentTween.Kill();

        for (int i = 0; i < fragments.Length; i++)
        {
            if (fragments[i] == transform || fragments[i] == solid.transform) continue;
            Transform tf = fragments[i];
            tf.localPosition = fragOrigins[i];
            tf.localScale = Vector3.one;
        }
        // Shows the solid block again so the next enable starts with an intact cube.
        solid.SetActive(true);
        exploding = false;

        heavy.state -= OnHeavyStateChange;
    }

    public void Explode()
    {
        // Both the timer and a Heavy state change call this, so a second call during a burst does
        // nothing.
        if (exploding) return;
        exploding = true;

        solid.SetActive(false);
        if (beatSequence != null)
            beatSequence.Kill();
        // Counts only real pieces, which the completion callbacks below use.
        flyingFragments = 0;
        for (int i = 0; i < fragments.Length; i++)
        {
            if (fragments[i] == transform || fragments[i] == solid.transform) continue;

            Transform tf = fragments[i];
            flyingFragments++;
            tf.gameObject.SetActive(true);
            tf.localPosition = fragOrigins[i];
            tf.localScale = Vector3.one;

            // Stops tweens still running on this piece before new ones start.
            tf.DOKill();
            float fragDuration = duration * (1 + Random.Range(-durationVariance, durationVariance));
            // With rest position (0.5, 0, 0), distance 10 and variance 0.2, the end point is
            // between (4, 0, 0) and (6, 0, 0).
            tf.DOLocalMove(fragOrigins[i] * (distance * (1 + Random.Range(-distanceVariance, distanceVariance))), fragDuration).SetEase(customEase);
            tf.DOScale(Vector3.zero, fragDuration).SetEase(customEase).OnComplete(() => {
                tf.gameObject.SetActive(false);
                // Reset only when the last fragment finishes, so the burst is not restarted or
                // hidden while others are still flying.
                if (--flyingFragments > 0) return;
                exploding = false;
                if (deactivateAfterExplode)
                    gameObject.SetActive(false);
            });
        }
    }


    public void OnHeavyStateChange(float state)
    {
        // The state value is ignored; any change bursts the cube.
        Explode();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
