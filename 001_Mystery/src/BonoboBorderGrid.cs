/*
 * Shows a faint grid and particles at the side wall on whichever side steerPosition.x lies, as
 * steer.target nears xLimit. The grid's y snaps to cells of borderGridSize and its z scrolls by
 * main.GetSpeed() and wraps, so it appears to slide past. Alpha grows linearly toward gridMaxAlpha
 * as the limit nears, and particles emit only within showParticlesDistance.
 */
using UnityEngine;

public class BonoboBorderGrid : MonoBehaviour
{
    public BonoboMain main;
    public BonoboSteer steer;
    public Vector3 steerPosition;

    public ParticleSystem particles;

    public GameObject gridObject;
    public Material gridMaterial;

    public float borderGridSize = 2.1f;

    public float showGridDistance = 5;
    public float showParticlesDistance = 2;

    public float gridMaxAlpha = 0.05f;

    public float gridLimitOffset = 2;

    public float zPosition;

    public float zSpeedFraction = 0.5f;

    void Start()
    {
        gridMaterial = gridObject.GetComponent<MeshRenderer>().sharedMaterial;
    }

    void Update ()
    {
        // Snaps y to a cell edge toward zero: 5.0 with size 2.1 gives 5.0 - 0.8 = 4.2, and -5.0
        // gives -4.2.
        float fixedPosition = steerPosition.y - steerPosition.y % borderGridSize;
        zPosition -= main.GetSpeed() * zSpeedFraction;

        // Resets after one full cell so the offset stays within one grid size.
        if (zPosition < -borderGridSize)
        {
            zPosition = 0;
        }

        // Positive x uses the right wall; otherwise the mirrored left wall, rotated 180 degrees.
        if (steerPosition.x > 0)
        {
            gridObject.transform.position = new Vector3(steer.xLimit + gridLimitOffset, fixedPosition, zPosition);
            particles.transform.position = new Vector3(steer.xLimit + gridLimitOffset, steerPosition.y, 0);
            gridObject.transform.localRotation = Quaternion.Euler(90, 0, 90);
            particles.transform.localRotation = Quaternion.Euler(90, 0, 90);
        }
        else
        {
            gridObject.transform.position = new Vector3(-steer.xLimit - gridLimitOffset, fixedPosition, zPosition);
            particles.transform.position = new Vector3(-steer.xLimit - gridLimitOffset, steerPosition.y, 0);
            gridObject.transform.localRotation = Quaternion.Euler(90, 180, 90);
            particles.transform.localRotation = Quaternion.Euler(90, 180, 90);
        }

        // Distance of the target from the limit: xLimit 10 and target.x -7 give 3.
        float moveLimit = Mathf.Abs(Mathf.Abs(steer.target.x) - Mathf.Abs(steer.xLimit));

        if (moveLimit < showGridDistance)
        {
            gridObject.SetActive(true);
            // With moveLimit 3, showGridDistance 5 and gridMaxAlpha 0.05, alpha is (1 - 0.6) *
            // 0.05 = 0.02.
            gridMaterial.SetColor("_Color", new Color(1f, 1f, 1f, (1 - (moveLimit / showGridDistance)) * gridMaxAlpha));
        }
        else
        {
            gridObject.SetActive(false);
        }

        if (moveLimit < showParticlesDistance)
        {
            particles.Play();
        }
        else
        {
            // Stops emitting only, letting live particles finish.
            particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }
}
