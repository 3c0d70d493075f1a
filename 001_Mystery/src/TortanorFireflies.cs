/*
 * Stops the particle system at start, then each frame copies its live particles into an array
 * grown to maxParticles and logs each particle's index and position.
 */
using UnityEngine;
public class TortanorFireflies : MonoBehaviour{
  public ParticleSystem system;
  public ParticleSystem.Particle[] particles;

  private float duration;

  void Start() {
    system.Stop();
  }

  void Update(){
    Allocate();

    var count = system.GetParticles(particles);
    for(int index = 0; index < count; index++){
      var particle = particles[index];
      Debug.Log("P"+index+" pos "+particle.position);
    }
  }

  void Allocate() {
    if (particles == null || particles.Length < system.maxParticles) {
      particles = new ParticleSystem.Particle[system.maxParticles];
    }
  }
}
