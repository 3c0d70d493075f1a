/*
 * Switches a background colour in step with chord messages from heavyWrapper. Chord 0 tweens
 * toward colorB, chords 1 to 3 tween back toward colorA, and other values change nothing. The
 * blend is applied to this mesh's material each frame and exposed through GetColor.
 */
using DG.Tweening;
using UnityEngine;

public class RalsalixBinaryBackground : MonoBehaviour {

    public Color colorA;
    public Color colorB;
    public Hv_horizons_fly_LibWrapper heavyWrapper;
    float morph;

    public float morphDuration = 1.0f;

    #region heavy interaction
    
    private void onHeavyFloatMessage(Hv_horizons_fly_LibWrapper.FloatMessage message)
    {
        var recv = message.receiverName;
        var val = message.value;
 
        switch(recv) {
        case "chord_play":
          if(val == 0) {
              DOTween.To(()=> morph, x => morph = x, 1, morphDuration);
          }else if(val == 1 || val == 2 || val == 3) {
              DOTween.To(()=> morph, x => morph = x, 0, morphDuration);
          }
          break;        
        }
    }
    #endregion

    // Use this for initialization
    void Start () {
        heavyWrapper.RegisterSendHook();
        heavyWrapper.FloatReceivedCallback += onHeavyFloatMessage;
    }

    /// <summary>
    /// RalsalixLandscape reads this colour every frame.
    /// </summary>
    public Color GetColor() {
        // morph runs from 0 (colorA) to 1 (colorB), so a tween caught halfway gives the midway
        // colour.
        return Color.Lerp(colorA, colorB, morph);
    }

    // Update is called once per frame
    void Update () {
        this.GetComponent<MeshRenderer>().material.SetColor("_Color", GetColor());
    }
}
