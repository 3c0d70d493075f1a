/*
 * Draws a LineRenderer trail that follows trailTransform, which SetPosition moves only while
 * recording. TrailOn activates the object, tweens the width to zero over 0.2 s, then clears the
 * points and resumes recording at full width. Update sets a child BonoboIlluminated to underwater
 * or pole lights by camera depth.
 */
using DG.Tweening;
using UnityEngine;

public class BonoboAttractorTrail : MonoBehaviour
{
    public BonoboMain main;
	BonoboIlluminated illuminator;

    LineRenderer line;
	Vector3 lastPosition;
	float currentZ;

	public Transform trailTransform;

    bool recordingPositions;

    bool trailIsOn;

    public float trailTime = 1;
    public float trailWidth = 0.2f;

	void Start ()
    {
		illuminator = GetComponentInChildren<BonoboIlluminated> ();
        line = GetComponentInChildren<LineRenderer>();
	}

    public void TrailOn()
    {
        // Calls while already on do not restart the tween; TrailOff only clears the flag.
        if (!trailIsOn)
        {
            trailIsOn = true;
            gameObject.SetActive(true);
            // SetPosition ignores positions while the old trail shrinks, so none are added before
            // the points are cleared.
            recordingPositions = false;

            DOVirtual.Float(trailWidth, 0f, 0.2f, (float val) =>
            {
                line.widthMultiplier = val;

            }).OnComplete(() =>
            {
                line.positionCount = 0;
                recordingPositions = true;
                line.widthMultiplier = trailWidth;
            });
        }
    }

    public void TrailOff()
    {
        trailIsOn = false;
    }

    public void SetColour(Color col)
    {
        // The line is found in Start, so earlier calls do nothing.
        if (line != null)
        {
            line.material.SetColor("_Color", col);

        }
    }

    public void SetPosition(Vector3 pos)
    {
        if (recordingPositions)
        {
			trailTransform.position = pos;
        }
    }

    void Update ()
    {
		if (illuminator != null)
		{
			if (main.cameraIsUnderwater)
			{
				illuminator.lightSet = BonoboLights.LightSet.UNDERWATER_LIGHTS;
			} else
			{
				illuminator.lightSet = BonoboLights.LightSet.POLE_LIGHTS;
			}
		}
	}
}
