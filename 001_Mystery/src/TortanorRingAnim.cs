/*
 * Pulses the object's scale on a sine wave between minScale and maxScale times its starting scale,
 * at a rate set by speed; enabling restarts the phase.
 */
using UnityEngine;

public class TortanorRingAnim : MonoBehaviour {

  public float speed;
  public float minScale;
  public float maxScale;
  private float time;
  private Vector3 startScale;

  void Start() {
    startScale = transform.localScale;
  }

  void OnEnable() {
    time = 0;
  }

  // Update is called once per frame
  void Update () {
    time += Time.deltaTime * speed;
    float scalar = (Mathf.Sin(time)+1)*0.5f;
    float scale = Mathf.Lerp(minScale, maxScale, scalar);
    transform.localScale = startScale * scale;
  }
}
