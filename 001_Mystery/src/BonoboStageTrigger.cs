/*
 * A portal that, while armed, waits for the main camera to enter a box around it, then disarms and
 * reports itself through triggered. Show, Hide and DoParticleExplosion play its appearance,
 * shrink-out and burst, each with an optional callback. Hide's callback runs after a 0.5 s scale
 * tween, and the explosion's after 3 s. Outside code sets alignmentIntensity, which Update turns
 * into the trail's emission rate.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class BonoboStageTrigger : MonoBehaviour
{
    public bool armed = false;
    public Action<BonoboStageTrigger> triggered;
    public ParticleSystem particleRing;
    public ParticleSystem particleTrail;
    public ParticleSystem.Particle[] particles;
    public float alignmentIntensity = 0.0f;

    public float triggerZDistance = 1.0f;
    public float triggerXYDistance = 5.0f;

    public float baseScale = 1.5f;

    public float portalAspect = 1.2f;

    public int isTriggerForStage = -1;

    public float maxParticleEmission = 100;
    public float portalMaterialMaxGain = 10;
    public float particleExplosionVelocity = 100;

    [InspectorButtonAttribute("DebugHide")]
    public bool doHide;

    [InspectorButtonAttribute("DoParticleExplosion")]
    public bool doTheParticleExplosion;

    private void Start()
    {
        // Buffer for DoParticleExplosion, sized once to the trail's maximum particle count.
        particles = new ParticleSystem.Particle[particleTrail.maxParticles];
    }

    private void Update()
    {
        if (Camera.main != null && armed)
        {
            Vector3 diff = transform.position - Camera.main.transform.position;
            float absZ = Mathf.Abs(diff.z);
            if (absZ <= triggerZDistance)
            {
                if (Mathf.Abs(diff.x) <=triggerXYDistance && Mathf.Abs(diff.y) <= triggerXYDistance)
                {
                    // Disarming first makes the box fire at most once per arming.
                    armed = false;
                    Debug.Log("Stage trigger triggered with dist x : " + diff.x + " y : " + diff.y);
                    triggered.Dispatch(this);
                }
                
            }
        }
        // For example, alignmentIntensity 0.5 with maxParticleEmission 100 gives 50.
        particleTrail.emissionRate = alignmentIntensity*maxParticleEmission;
    }

    public void Show(Action callback)
    {
        // Hide leaves the scale at zero, so showing must restore it.
        transform.localScale = Vector3.one;
        particleRing.Clear();
        particleRing.Play();
        particleTrail.Clear();
        particleTrail.Play();

        if (callback != null)
        {
            callback.Dispatch();
        }
    }

    public void SetRingColor(Color ringColor)
    {
        var colorModule = particleRing.colorOverLifetime;
        // The second colour is the ring colour with zero alpha.
        Color colorStart = new Color(ringColor.r, ringColor.g, ringColor.b, 0);
        colorModule.color = new ParticleSystem.MinMaxGradient(ringColor, colorStart);

    }

    public void DebugHide()
    {
        Hide(() => { });
    }


    public void OnDrawGizmosSelected()
    {
        //Display the trigger volume when selected
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(transform.position, new Vector3(triggerXYDistance * 2, triggerXYDistance * 2 * portalAspect, triggerZDistance * 2));
    }

    public void Hide(Action callback)
    {
        particleRing.Stop();
        transform.DOScale(Vector3.zero, 0.5f).OnComplete(() =>
        {
            if (callback != null)
            {
                callback.Dispatch();
            }
        });
    }

    public void DoParticleExplosion(Action callback)
    {
        particleTrail.Stop();
        int count = particleTrail.GetParticles(particles);
        Vector3 centre = transform.position;
        for (int i = 0; i < count; i++)
        {
            ParticleSystem.Particle particle = particles[i];
            // The centre takes the particle's own z, so the push is purely sideways from the
            // portal's axis. With the portal at x 0, y 3, a particle at x 1, y 3 gains
            // particleExplosionVelocity along +x.
            centre = new Vector3(centre.x, centre.y, particle.position.z);
            particle.velocity += (particle.position - centre).normalized * particleExplosionVelocity;

            particles[i] = particle;
        }
        particleTrail.SetParticles(particles, count);

        DOVirtual.DelayedCall(3, () => {
            if (callback != null)
            {
                callback.Dispatch();
            }
        });
    }



}
