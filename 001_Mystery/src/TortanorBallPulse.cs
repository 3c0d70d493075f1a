/*
 * Pulses a glow every frame. Time is wrapped into a 0–1 cycle lasting speed seconds and shaped by
 * the ease curve. The result lerps both the glow's uniform scale and the material's _Falloff.
 */
using UnityEngine;

public class TortanorBallPulse : MonoBehaviour {
    public float speed;

    public float falloffMin;
    public float falloffMax;

    public Transform glow;
    public float scaleMin;
    public float scaleMax;

    public AnimationCurve ease;

    private Material _material;
    // Start is called before the first frame update
    void Start()
    {
        _material = GetComponent<MeshRenderer>().material;
    }

    void Update()
    {
        // With speed 2 at Time.time 5, value is (5 % 2) / 2 = 0.5, halfway through the cycle.
        var value = (Time.time % speed) / speed;
        var easeValue = ease.Evaluate(value);
        
        glow.localScale = Vector3.Lerp(Vector3.one * scaleMin, Vector3.one * scaleMax, easeValue);
        _material.SetFloat("_Falloff", Mathf.Lerp(falloffMin, falloffMax, easeValue));
    }
}
