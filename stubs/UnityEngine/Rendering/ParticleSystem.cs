// Stand-in for UnityEngine.ParticleSystem, its module structs, ParticleSystemRenderer and ParticleCollisionEvent (the Unity
// engine is not available here): no particles exist; Play/Stop keep isPlaying as state, and the modules (views onto their
// system, as in Unity) keep the values set through them. Play and Stop reach the child systems too, as Unity's do by default.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public struct ParticleCollisionEvent { }

    public class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        bool playing;
        float duration = 5f;
        int maxParticles = 1000;
        MinMaxCurve startLifetime = 5f;
        ParticleSystemSimulationSpace simulationSpace;
        bool emissionEnabled = true;
        MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f;
        float shapeRadius = 1f;
        float sizeMultiplier = 1f;

        public bool isPlaying => playing;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        public void Play() { foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) ps.playing = true; }
        public void Stop() { foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) ps.playing = false; }
        public void Clear(bool withChildren) { }
        public void Clear() => Clear(true);
        public void Emit(int count) { }
        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            return 0;
        }

        public struct MinMaxCurve
        {
            internal float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
            public float startLifetimeMultiplier { get => ps.startLifetime.constant; set => ps.startLifetime.constant = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.simulationSpace; set => ps.simulationSpace = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => ps.rateOverDistance; set => ps.rateOverDistance = value; }
            public float rateOverDistanceMultiplier { get => ps.rateOverDistance.constant; set => ps.rateOverDistance.constant = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public float radius { get => ps.shapeRadius; set => ps.shapeRadius = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public float sizeMultiplier { get => ps.sizeMultiplier; set => ps.sizeMultiplier = value; }
        }
    }
}
