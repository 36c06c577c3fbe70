// Stand-in for UnityEngine.ParticleSystem: holds its settings (the old direct properties and the main and emission
// modules share them); plays from the start unless playOnAwake is off, isPlaying stays true after Play until Stop (or
// the end of a non-looping run with no particles left). Only particles given to it (Emit, SetParticles) exist: they
// age by game time times playbackSpeed and move by their velocity, and die when their lifetime runs out. Rate-based
// emission, shapes, forces and drawing are not simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        enum State { NotStarted, Playing, Paused, Stopped }

        State state = State.NotStarted;
        List<Particle> particles = new List<Particle>();
        float lastAdvance = -1f;
        float timeValue;
        float durationValue = 5f;
        bool loopValue = true;
        bool playOnAwakeValue = true;
        float startDelayValue;
        float startLifetimeValue = 5f;
        float startSpeedValue = 5f;
        float startSizeValue = 1f;
        float startRotationValue;
        Color startColorValue = Color.white;
        float gravityModifierValue;
        ParticleSystemSimulationSpace simulationSpaceValue = ParticleSystemSimulationSpace.Local;
        float playbackSpeedValue = 1f;
        int maxParticlesValue = 1000;
        bool emissionEnabled = true;
        float emissionRateValue = 10f;
        /// <summary>
        /// The seed is only stored. Nothing here draws random values, so it has no effect, unlike
        /// Unity, where it fixes the random start values.
        /// </summary>
        uint randomSeedValue;
        bool useAutoRandomSeedValue = true;

        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float rotation;
            public float angularVelocity;
            public float startSize;
            public Color32 startColor;
            public float startLifetime;
            public float remainingLifetime;
            public uint randomSeed;

            // The older names.
            public Color32 color { get { return startColor; } set { startColor = value; } }
            public float size { get { return startSize; } set { startSize = value; } }
            public float lifetime { get { return remainingLifetime; } set { remainingLifetime = value; } }
        }

        /// <summary>
        /// This holds a single constant only. Unity's MinMaxCurve can also be a curve, two curves
        /// or a random range between two constants, and none of these can be passed through here.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>
        /// This holds one color only. Unity's MinMaxGradient can also hold gradients or a random
        /// range between two colors.
        /// </summary>
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        // A view on the system's main settings, as Unity's module structs are.
        public struct MainModule
        {
            ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get { return system.durationValue; } set { system.durationValue = value; } }
            public bool loop { get { return system.loopValue; } set { system.loopValue = value; } }
            public bool playOnAwake { get { return system.playOnAwakeValue; } set { system.playOnAwakeValue = value; } }
            public MinMaxCurve startDelay { get { return system.startDelayValue; } set { system.startDelayValue = value.constant; } }
            public MinMaxCurve startLifetime { get { return system.startLifetimeValue; } set { system.startLifetimeValue = value.constant; } }
            public MinMaxCurve startSpeed { get { return system.startSpeedValue; } set { system.startSpeedValue = value.constant; } }
            public MinMaxCurve startSize { get { return system.startSizeValue; } set { system.startSizeValue = value.constant; } }
            public MinMaxCurve startRotation { get { return system.startRotationValue; } set { system.startRotationValue = value.constant; } }
            public MinMaxGradient startColor { get { return system.startColorValue; } set { system.startColorValue = value.color; } }
            public MinMaxCurve gravityModifier { get { return system.gravityModifierValue; } set { system.gravityModifierValue = value.constant; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return system.simulationSpaceValue; } set { system.simulationSpaceValue = value; } }
            public float simulationSpeed { get { return system.playbackSpeedValue; } set { system.playbackSpeedValue = value; } }
            public int maxParticles { get { return system.maxParticlesValue; } set { system.maxParticlesValue = value; } }
        }

        public struct EmissionModule
        {
            ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return system.emissionRateValue; } set { system.emissionRateValue = value.constant; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public float duration { get { return durationValue; } }
        public bool loop { get { return loopValue; } set { loopValue = value; } }
        public bool playOnAwake { get { return playOnAwakeValue; } set { playOnAwakeValue = value; } }
        public float startDelay { get { return startDelayValue; } set { startDelayValue = value; } }
        public float startLifetime { get { return startLifetimeValue; } set { startLifetimeValue = value; } }
        public float startSpeed { get { return startSpeedValue; } set { startSpeedValue = value; } }
        public float startSize { get { return startSizeValue; } set { startSizeValue = value; } }
        public float startRotation { get { return startRotationValue; } set { startRotationValue = value; } }
        public Color startColor { get { return startColorValue; } set { startColorValue = value; } }
        public float gravityModifier { get { return gravityModifierValue; } set { gravityModifierValue = value; } }
        public ParticleSystemSimulationSpace simulationSpace { get { return simulationSpaceValue; } set { simulationSpaceValue = value; } }
        public float playbackSpeed { get { return playbackSpeedValue; } set { playbackSpeedValue = value; } }
        public int maxParticles { get { return maxParticlesValue; } set { maxParticlesValue = value; } }
        public bool enableEmission { get { return emissionEnabled; } set { emissionEnabled = value; } }
        public float emissionRate { get { return emissionRateValue; } set { emissionRateValue = value; } }

        public uint randomSeed
        {
            get { return randomSeedValue; }
            set { randomSeedValue = value; useAutoRandomSeedValue = false; }
        }

        public bool useAutoRandomSeed { get { return useAutoRandomSeedValue; } set { useAutoRandomSeedValue = value; } }

        public float time
        {
            get { Advance(); return timeValue; }
            set { Advance(); timeValue = value; }
        }

        public int particleCount
        {
            get { Advance(); return particles.Count; }
        }

        public bool isPlaying { get { Advance(); return state == State.Playing; } }
        public bool isEmitting { get { Advance(); return state == State.Playing && emissionEnabled; } }
        public bool isPaused { get { Advance(); return state == State.Paused; } }
        public bool isStopped { get { Advance(); return state == State.Stopped; } }

        public bool IsAlive() { return IsAlive(true); }

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                if (ps.isPlaying || ps.particleCount > 0) return true;
            return false;
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            if (!withChildren) return new ParticleSystem[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        // Brings the particles and the clock up to the current game time.
        void Advance()
        {
            // Unity starts a playOnAwake system when its object awakes or is enabled. Here that
            // happens on the first query or call, whether or not the object is active.
            if (state == State.NotStarted) state = playOnAwakeValue ? State.Playing : State.Stopped;
            float now = Time.time;
            if (lastAdvance < 0f || now < lastAdvance) lastAdvance = now;
            float dt = (now - lastAdvance) * playbackSpeedValue;
            lastAdvance = now;
            if (state != State.Paused && dt > 0f) Step(dt);
        }

        void Step(float dt)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f)
                {
                    particles.RemoveAt(i);
                    continue;
                }
                p.position += p.velocity * dt;
                p.rotation += p.angularVelocity * dt;
                particles[i] = p;
            }
            if (state != State.Playing) return;
            timeValue += dt;
            if (timeValue >= durationValue)
            {
                if (loopValue) timeValue = durationValue > 0f ? timeValue % durationValue : 0f;
                else
                {
                    timeValue = durationValue;
                    if (particles.Count == 0) state = State.Stopped;
                }
            }
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.Advance();
                if (ps.state == State.Stopped) ps.timeValue = 0f;
                ps.state = State.Playing;
            }
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.Advance();
                ps.state = State.Stopped;
                ps.timeValue = 0f;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.particles.Clear();
            }
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.Advance();
                ps.state = State.Paused;
            }
        }

        public void Clear() { Clear(true); }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.Advance();
                ps.particles.Clear();
            }
        }

        // Runs the system forward by t seconds (from the start when restart) and leaves it paused, as Unity does.
        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
        public void Simulate(float t, bool withChildren, bool restart) { Simulate(t, withChildren, restart, true); }

        /// <summary>
        /// fixedTimeStep is ignored, so all of t is taken as one step, whereas Unity can split it
        /// into fixed-size steps. Since nothing is emitted by rate here, simulating after a restart
        /// leaves an empty system.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.Advance();
                if (restart)
                {
                    ps.particles.Clear();
                    ps.timeValue = 0f;
                }
                ps.state = State.Playing;
                if (t > 0f) ps.Step(t);
                ps.state = State.Paused;
            }
        }

        // count particles at the system's origin, moving along its forward axis at startSpeed.
        public void Emit(int count)
        {
            Advance();
            // Custom is handled as Local here. Unity places the particles relative to the
            // transform set as the custom simulation space.
            bool world = simulationSpaceValue == ParticleSystemSimulationSpace.World;
            Vector3 position = world ? transform.position : Vector3.zero;
            Vector3 velocity = (world ? transform.forward : Vector3.forward) * startSpeedValue;
            for (int i = 0; i < count; i++) Add(position, velocity, startSizeValue, startLifetimeValue, startColorValue);
        }

        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
        {
            Advance();
            Add(position, velocity, size, lifetime, color);
        }

        void Add(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
        {
            if (particles.Count >= maxParticlesValue) return;
            Particle p = new Particle();
            p.position = position;
            p.velocity = velocity;
            p.startSize = size;
            p.startLifetime = lifetime;
            p.remainingLifetime = lifetime;
            p.startColor = color;
            // The start rotation is copied as it stands. Unity gives main.startRotation in radians
            // but Particle.rotation in degrees.
            p.rotation = startRotationValue;
            particles.Add(p);
        }

        // Copies the live particles into the array; returns how many were copied.
        public int GetParticles(Particle[] particles)
        {
            Advance();
            int n = Mathf.Min(particles.Length, this.particles.Count);
            for (int i = 0; i < n; i++) particles[i] = this.particles[i];
            return n;
        }

        // Replaces the live particles with the first size of the array.
        public void SetParticles(Particle[] particles, int size)
        {
            Advance();
            this.particles.Clear();
            int n = Mathf.Min(Mathf.Min(size, particles.Length), maxParticlesValue);
            for (int i = 0; i < n; i++)
                if (particles[i].remainingLifetime > 0f) this.particles.Add(particles[i]);
        }

        public void SetParticles(Particle[] particles)
        {
            SetParticles(particles, particles.Length);
        }
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }
}
