using UnityEngine;

/// <summary>
/// Oscillates a marker along a shared direction and pushes it out to safeRadius when it drifts
/// close in front.
/// </summary>
public class CarTickWiggle : MonoBehaviour
{

    public static float wiggleAmplitude = 2f;
    public static float wiggleSpeed = 0.01f;
    public static Vector3 wiggleDirection = Vector3.left;
    public static float safeRadius = 5f;

    float wiggleIndex;
    /// <summary>
    /// Shared by all instances; every marker resets to this same point when enabled.
    /// </summary>
    public static Vector3 origin;

    // Start is called before the first frame update
    void Start()
    {        
        
    }

    private void OnEnable()
    {
        this.transform.localPosition = origin;
    }

    // Update is called once per frame
    void Update()
    {
        float lastSine = Mathf.Sin(wiggleIndex);
        wiggleIndex += wiggleSpeed * Time.deltaTime;
        // Adds only the frame's change of the sine offset, so the marker oscillates instead of
        // accumulating the offset.
        this.transform.localPosition += (Mathf.Sin(wiggleIndex) - lastSine) * wiggleDirection * wiggleAmplitude;

        if (this.transform.localPosition.z < safeRadius)
        {
            // Only points with z below safeRadius and near an axis are projected onto a sphere of
            // radius safeRadius; a position at the origin normalizes to zero and stays there.
            if (Mathf.Abs(this.transform.localPosition.y) < safeRadius || Mathf.Abs(this.transform.localPosition.x) < safeRadius) {
                this.transform.localPosition = this.transform.localPosition.normalized * safeRadius;
            }
        }
    }
}
