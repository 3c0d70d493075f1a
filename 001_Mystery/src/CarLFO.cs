using UnityEngine;

/// <summary>
/// Low-frequency oscillator for the car visuals: runs through its shape at speed cycles per
/// second, and gives 0..amplitude. A speed of 0 holds it still.
/// </summary>
public class CarLFO : MonoBehaviour
{
    public CarLFOType type = CarLFOType.sine;
    public float speed;
    public float amplitude = 1f;

    float phase;

    public float value
    {
        get
        {
            float shape;
            switch (type)
            {
                case CarLFOType.triangle: shape = phase < 0.5f ? phase * 2f : 2f - phase * 2f; break;
                case CarLFOType.saw: shape = phase; break;
                case CarLFOType.square: shape = phase < 0.5f ? 0f : 1f; break;
                default: shape = 0.5f - 0.5f * Mathf.Cos(phase * 2f * Mathf.PI); break;
            }
            return shape * amplitude;
        }
    }

    /// <summary>
    /// Restarts the cycle from its start.
    /// </summary>
    public void Reset()
    {
        phase = 0f;
    }

    void Update()
    {
        phase += speed * Time.deltaTime;
        phase -= Mathf.Floor(phase);
    }
}
