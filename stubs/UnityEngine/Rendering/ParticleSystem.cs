// Stand-in for the Unity engine: ParticleSystem, its modules and ParticleSystemRenderer. The system
// keeps its module values, whether it plays, and the particles that Emit and SetParticles give it;
// it does not simulate them (that is the engine's work) and draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public sealed class ParticleSystem : Component {
        List<Particle> particles = new List<Particle>();
        bool playing = true;   // play on awake

        public int maxParticles { get; set; } = 1000;
        public bool loop { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        internal MinMaxCurve rate = 10f;
        internal MinMaxGradient lifetimeColor = new MinMaxGradient(new Gradient());

        public float emissionRate { get => rate.constant; set => rate = value; }
        public EmissionModule emission => new EmissionModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public bool isPlaying => playing;

        public void Play() => Children(true, p => p.playing = true);
        public void Stop() => Stop(true);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) {
            Children(withChildren, p => {
                p.playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.particles.Clear();
            });
        }
        public void Clear() => Children(true, p => p.particles.Clear());

        void Children(bool withChildren, Action<ParticleSystem> action) {
            if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) action(p);
            else action(this);
        }

        // Particles get the system's start values (size 1, lifetime 5) unless the params set them.
        public void Emit(EmitParams emitParams, int count) {
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
                particles.Add(new Particle {
                    startColor = emitParams.startColorSet ? emitParams.startColor : startColor,
                    startSize = emitParams.startSizeSet ? emitParams.startSize : 1f,
                    remainingLifetime = 5f,
                });
        }

        public int GetParticles(Particle[] outParticles) {
            int n = Math.Min(outParticles.Length, particles.Count);
            particles.CopyTo(0, outParticles, 0, n);
            return n;
        }
        public void SetParticles(Particle[] inParticles, int size) {
            particles = new List<Particle>(inParticles.AsSpan(0, Math.Min(size, inParticles.Length)).ToArray());
            if (particles.Count > maxParticles) particles.RemoveRange(maxParticles, particles.Count - maxParticles);
        }

        internal override Component CloneComponent() {
            var copy = (ParticleSystem)base.CloneComponent();
            copy.particles = new List<Particle>(particles);
            return copy;
        }

        public struct Particle {
            public Vector3 position;
            public Vector3 velocity;
            public Vector3 rotation3D;
            public float startSize;
            public Color32 startColor;
            public float remainingLifetime;
        }

        /// <summary>
        /// Only the start colour and start size can be set here. The engine's EmitParams also
        /// carries position, velocity, start lifetime and more; this stub has none of those. So
        /// every emitted particle keeps a zero position and velocity and a lifetime of 5.
        /// </summary>
        public struct EmitParams {
            Color32 color; float size;
            internal bool startColorSet, startSizeSet;
            public Color32 startColor { get => color; set { color = value; startColorSet = true; } }
            public float startSize { get => size; set { size = value; startSizeSet = true; } }
        }

        // Modules are views of the system: what is set on them is set on the system.
        public struct EmissionModule {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve rate { get => system.rate; set => system.rate = value; }
        }

        public struct ColorOverLifetimeModule {
            readonly ParticleSystem system;
            internal ColorOverLifetimeModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient color { get => system.lifetimeColor; set => system.lifetimeColor = value; }
        }

        /// <summary>
        /// Only a single constant is kept. The engine's MinMaxCurve also has a mode, curves and a
        /// min/max pair of constants, and none of them exist in this stub.
        /// </summary>
        public struct MinMaxCurve {
            public float constant { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient {
            // A gradient, or two colours to pick between.
            public Color colorMin { get; }
            public Color colorMax { get; }
            public Gradient gradient { get; }
            public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; }
            public MinMaxGradient(Color min, Color max) : this() { colorMin = min; colorMax = max; }
        }
    }

    /// <summary>
    /// Empty in this stub. The engine's ParticleSystemRenderer adds its own members, such as
    /// renderMode, on top of what Renderer gives; here only the base Renderer members exist.
    /// </summary>
    public sealed class ParticleSystemRenderer : Renderer { }
}
