using UnityEngine;

/// <summary>
/// A hit envelope: SetValue jumps the value up, at most to maxValue, and it then falls back to
/// its resting minValue, decayTime setting how fast.
/// </summary>
public class CarSimpleEnv : MonoBehaviour
{
    public float minValue;
    public float maxValue = 1f;
    public float decayTime = 0.25f;
    public float value;

    public void SetValue(float v)
    {
        value = Mathf.Min(v, maxValue);
    }

    void Update()
    {
        value += (minValue - value) * Mathf.Clamp01(Time.deltaTime / decayTime);
    }
}
