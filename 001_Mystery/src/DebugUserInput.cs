/*
 * Each frame while the GvrController reports a connection, converts its orientation to pitch, roll
 * and yaw values and copies its acceleration into the inspector fields. When sendToOSC is set, it
 * sends those angles plus the touchpad position, touch state and click state as float OSC messages
 * to the "Pd" client. Start has to run first, because it initialises the OSCHandler that Update
 * sends through.
 */
using UnityEngine;


public class DebugUserInput : MonoBehaviour {

	public bool sendToOSC = true;
	public bool sendPRY = true;


    public System.Action<CarInputEffect, bool> fxChange;
    public System.Action<Vector3> orientation;
    public System.Action<Vector3> acceleration;

    [Range(-1f, 1f)]
    public float pitch;

    [Range(-1f, 1f)]
    public float roll;

    [Range(-1f, 1f)]
    public float yaw;

    [Range(-1f, 1f)]
    public float accelX;

    [Range(-1f, 1f)]
    public float accelY;

    [Range(-1f, 1f)]
    public float accelZ;

	// Use this for initialization
	void Start () {
        // Keeps Update, and so the message stream, running while the app is out of focus.
        Application.runInBackground = true;
		if (sendToOSC)
			OSCHandler.Instance.Init() ;
    }

    // Update is called once per frame
    void Update () {


		// While disconnected, nothing is sent and the fields keep their last values.
		if (GvrController.State == GvrConnectionState.Connected) {

            var euler = GvrController.Orientation.eulerAngles;

            // Maps an euler angle in [0,360) so that small tilts either way give small values of
            // opposite sign. For example, 90 gives -0.5 and 270 gives 0.5. The value jumps from -1
            // to 1 at 180. Doubling makes pitch span -2 to 2.
            pitch = euler.x < 180f ? (euler.x / -180f) : 1f - ((euler.x - 180f) / 180);
            pitch *= 2f;

            roll = euler.z < 180f ? (euler.z / -180f) : 1f - ((euler.z - 180f) / 180);

            yaw = euler.y < 180f ? (euler.y / -180f)  : 1f - ((euler.y - 180f) / 180);

            accelX = GvrController.Accel.x;
            accelY = GvrController.Accel.y;
            accelZ = GvrController.Accel.z;

			// The angle messages need both flags.
			if (sendToOSC && sendPRY)
				OSCHandler.Instance.SendMessageToClient<float>("Pd", "/pitch", pitch);
			
			if (sendToOSC && sendPRY)
				OSCHandler.Instance.SendMessageToClient<float>("Pd", "/roll", roll);
			
			if (sendToOSC && sendPRY)
				OSCHandler.Instance.SendMessageToClient<float>("Pd", "/yaw", yaw);


			// The pad position is sent only while touching, but /pad_touched is sent every frame
			// as 1 or 0.
			if (GvrController.IsTouching)
			{
				if (sendToOSC)
					OSCHandler.Instance.SendMessageToClient<float>("Pd", "/pad_x", Controller.PadUnitCircle.x);

				if (sendToOSC)
					OSCHandler.Instance.SendMessageToClient<float>("Pd", "/pad_y", Controller.PadUnitCircle.y);
				
				if (sendToOSC)
					OSCHandler.Instance.SendMessageToClient<float>("Pd", "/pad_touched", 1f);
			}
			else
			{
				if (sendToOSC)
					OSCHandler.Instance.SendMessageToClient<float>("Pd", "/pad_touched", 0f);
			}
			
			// ClickButton is the held state, so /pad_clicked stays 1 on every frame the button is
			// down.
			if (GvrController.ClickButton)
			{
				if (sendToOSC)
					OSCHandler.Instance.SendMessageToClient<float>("Pd", "/pad_clicked", 1f);
			}
			else
			{
				if (sendToOSC)
					OSCHandler.Instance.SendMessageToClient<float>("Pd", "/pad_clicked", 0f);
			}
		} // End if Controller connected

    } // End Update()

} // EOF DebugUserInput
