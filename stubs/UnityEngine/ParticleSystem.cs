// Stand-in for UnityEngine.ParticleSystem: plain. The modules keep what the callers set (they are
// views onto their system, as in Unity) and start from the values of a new system; nothing is
// emitted, so a system is never alive.
using System;

namespace UnityEngine {
    /// <summary>
    /// Only two of Unity's modes. Unity also has Curve and TwoCurves, and numbers TwoConstants 3,
    /// not 1.
    /// </summary>
    public enum ParticleSystemCurveMode { Constant, TwoConstants }

    public class ParticleSystem : Component {
        float duration = 5f;
        MinMaxCurve startLifetime = 5f, startSize = 1f, rateOverTime = 10f;
        bool shapeEnabled = true;
        float shapeRadius = 1f, sizeMultiplier = 1f;

        public MainModule main { get { return new MainModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }

        public void Play() { }
        public void Stop() { }
        public bool IsAlive(bool withChildren) { return false; }

        [Serializable]
        public struct MinMaxCurve {
            public ParticleSystemCurveMode mode { get; set; }
            /// <summary>
            /// Kept apart from constantMax here. In Unity, constant and constantMax read and write
            /// the same value.
            /// </summary>
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }

            public MinMaxCurve(float constant) : this() { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float duration { get { return system.duration; } set { system.duration = value; } }
            public MinMaxCurve startLifetime { get { return system.startLifetime; } set { system.startLifetime = value; } }
            public MinMaxCurve startSize { get { return system.startSize; } set { system.startSize = value; } }
        }

        public struct ShapeModule {
            readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get { return system.shapeEnabled; } set { system.shapeEnabled = value; } }
            public float radius { get { return system.shapeRadius; } set { system.shapeRadius = value; } }
        }

        public struct EmissionModule {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve rateOverTime { get { return system.rateOverTime; } set { system.rateOverTime = value; } }
        }

        public struct SizeOverLifetimeModule {
            readonly ParticleSystem system;
            internal SizeOverLifetimeModule(ParticleSystem system) { this.system = system; }
            public float sizeMultiplier { get { return system.sizeMultiplier; } set { system.sizeMultiplier = value; } }
        }
    }
}
