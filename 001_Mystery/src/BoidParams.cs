/*
 * Holds shared boid settings: boid count, world and spawn half extents (the gizmo draws twice the
 * world size), a stored time reference, and a normalised delta time fixed at 1.
 */
using UnityEngine;

public class BoidParams : MonoBehaviour
{
	public int NUM_BOIDS = 100;
	public Vector3 WORLD_SIZE = Vector3.one * 100;
	public Vector3 SPAWN_SIZE = Vector3.one * 100;
	public float timeNormalisationFactor = 1f / 60f;

	float timeRef;
	public void OnDrawGizmosSelected ()
	{
		
		Gizmos.DrawWireCube (Vector3.zero, WORLD_SIZE * 2);
	}

	public void SetTimeRef (float time)
	{
		timeRef = time;
	}

	public float GetTimeRef ()
	{
		return timeRef;
	}
	public float GetNormalisedDeltaTime ()
	{
		return 1f;
	
	}
	public void Update ()
	{
	
	}




}
