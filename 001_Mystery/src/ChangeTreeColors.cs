/*
 * Flashes this object's material colour toward colorB on each snare message from heavyWrapper,
 * then tweens it back to colorA over morphDuration. Update applies the blended colour every frame.
 */
using DG.Tweening;
using UnityEngine;

public class ChangeTreeColors : MonoBehaviour {

    public Color colorA;
    public Color colorB;
    float morph;

    public Hv_horizons_fly_LibWrapper heavyWrapper;

    public float morphDuration = 0.2f;

    #region heavy interaction
    
    private void onHeavyFloatMessage(Hv_horizons_fly_LibWrapper.FloatMessage message)
    {
        var recv = message.receiverName;
        var val = message.value;
 
        switch(recv) {
        case "drum_play":
          if(val == 0) {
              Debug.Log("Kick tree");
          } else if(val == 1) {
              Debug.Log("Snare tree");    
              // Jumping to 1 first makes each hit restart the flash at full colorB, even while an
              // earlier fade is still running. The tween then lowers morph back to 0.
              morph = 1.0f;
              DOTween.To(()=> morph, x => morph = x, 0, morphDuration);
          }
          break;        
        }
    }
    #endregion
    // Use this for initialization
    void Start () {
        heavyWrapper.FloatReceivedCallback += onHeavyFloatMessage;
    }
	
	// Update is called once per frame
	void Update () {
        this.GetComponent<Renderer>().material.SetColor("_Color", Color.Lerp(colorA, colorB, morph));
    }
}
