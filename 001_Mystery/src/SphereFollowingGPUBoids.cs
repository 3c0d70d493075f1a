/*
 * Follows a leader flock like its base class, adding the sphere radius and feather it read from
 * the leader at Init to the position pass.
 */
using UnityEngine;

public class SphereFollowingGPUBoids : FollowingGPUBoids
{
    private float sphereRadius;
    private float sphereRadiusFeather;
    public override void Init(int randomSeed = 1337) {
        base.Init(randomSeed);
        // leaderSystem must be a SphericalGPUBoids; otherwise the as cast yields null and this
        // access throws. The values are read only once.
        sphereRadius = (leaderSystem as SphericalGPUBoids).sphereRadius;
        sphereRadiusFeather = (leaderSystem as SphericalGPUBoids).sphereRadiusFeather;
    }

    public override void UpdateSim (float simulationTime) {
        // The uniforms are set before the base step runs its position pass.
        updatePositionsMaterial.SetFloat("_SphereRadius", sphereRadius);
        updatePositionsMaterial.SetFloat("_SphereRadiusFeather", sphereRadiusFeather);
        base.UpdateSim(simulationTime);
    }   
}
