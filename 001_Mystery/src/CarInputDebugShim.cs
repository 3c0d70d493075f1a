/*
 * Forwards CarUserInput events to OSC messages for the client registered as "Pd". Start subscribes
 * to the effect-toggle and orientation events and initialises the OSC handler only when sendToOSC
 * is set at that moment. Effect toggles become 1 or 0 floats, and orientation becomes three
 * separate pitch, roll and yaw messages.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarInputDebugShim : MonoBehaviour
{
    public CarUserInput selector;

    [Range(-1, 1)]
    public float pitch;
    [Range(-1, 1)]
    public float roll;
    [Range(-1, 1)]
    public float yaw;

    public float accelX = 0;
    public float accelY = 0;
    public float accelZ = 0;

    
    // Start is called before the first frame update
    void Start()
    {
        selector.fxChange += OnFxChange;
        selector.orientation += OnOrientation;
        // Checked only here, so turning sendToOSC on later sends messages without this Init having
        // run.
        if(sendToOSC)
            OSCHandler.Instance.Init();
    }

    void OnFxChange(CarInputEffect id, bool state)
    {
        // Every case is empty; each effect ends up in the OSC send below.
        switch (id)
        {
            case CarInputEffect.build_on:
                break;
            case CarInputEffect.drum_break_on:
                break;
            case CarInputEffect.delay_on:
                break;
            case CarInputEffect.organ_filter_on:
                break;
            case CarInputEffect.solo_synth_on:
                break;
            case CarInputEffect.glitcher_on:
                break;
            case CarInputEffect.synth_filter_on:
                break;
            default:
                break;
        }

        //OSC
        if (sendToOSC)
        {
            // The address is a slash followed by the enum name, for example "/delay_on", and the
            // value is 1 for on and 0 for off.
            OSCHandler.Instance.SendMessageToClient<float>("Pd", "/" + id, state ? 1 : 0);
        }
    }

    public bool sendToOSC = true;
    public bool sendPRY = true;

    /// <summary>
    /// Sends x, y and z of the angles as pitch, roll and yaw; all three need both sendToOSC and
    /// sendPRY.
    /// </summary>
    void OnOrientation(Vector3 angles)
    {
        if(sendToOSC && sendPRY)
        {
            OSCHandler.Instance.SendMessageToClient<float>("Pd", "/pitch", angles.x);
        }
        if (sendToOSC && sendPRY)
        {
            OSCHandler.Instance.SendMessageToClient<float>("Pd", "/roll", angles.y);
        }
        if (sendToOSC && sendPRY)
        {
            OSCHandler.Instance.SendMessageToClient<float>("Pd", "/yaw", angles.z);
        }
    }

    void OnAcceleration(Vector3 angles)
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
