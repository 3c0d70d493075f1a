/// <summary>
/// A value that eases toward its target by a fixed fraction (the smoothing) on each Step.
/// </summary>
public class SmoothedFloat {
    float current;
    float target;
    float smoothing;

    public SmoothedFloat(float initialValue, float smoothing) {
        current = target = initialValue;
        this.smoothing = smoothing;
    }

    public void Set(float target) {
        this.target = target;
    }

    public void SetSmoothing(float smoothing) {
        this.smoothing = smoothing;
    }

    public void Step() {
        current = UnityEngine.Mathf.Lerp(current, target, smoothing);
    }

    public float Get() {
        return current;
    }
}
