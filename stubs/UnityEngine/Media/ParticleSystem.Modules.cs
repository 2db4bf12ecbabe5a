// Engine stand-in: the particle system's modules, views that read and write the system's settings.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxGradient startColor
            {
                get { return _system._startColor; }
                set { _system._startColor = value; }
            }

            public MinMaxCurve startSize
            {
                get { return _system._startSize; }
                set { _system._startSize = value; }
            }

            public MinMaxCurve startSpeed
            {
                get { return _system._startSpeed; }
                set { _system._startSpeed = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxCurve rateOverTime
            {
                get { return _system._rateOverTime; }
                set { _system._rateOverTime = value; }
            }

            public float rateOverDistanceMultiplier
            {
                get { return _system._rateOverDistance.Multiplier; }
                set { _system._rateOverDistance.Multiplier = value; }
            }

            /// <summary>
            /// Read-only in this stub, where Unity's burstCount can also be set.
            /// </summary>
            public int burstCount
            {
                get { return _system._bursts.Count; }
            }

            /// <summary>Copies as many bursts as fit into the array and returns how many it copied.</summary>
            public int GetBursts(Burst[] bursts)
            {
                int count = Mathf.Min(bursts.Length, _system._bursts.Count);
                _system._bursts.CopyTo(0, bursts, 0, count);
                return count;
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem _system;

            internal ShapeModule(ParticleSystem system)
            {
                _system = system;
            }

            public bool enabled
            {
                get { return _system._shapeEnabled; }
                set { _system._shapeEnabled = value; }
            }

            public float radius
            {
                get { return _system._shapeRadius; }
                set { _system._shapeRadius = value; }
            }
        }

        public struct SubEmittersModule
        {
            private readonly ParticleSystem _system;

            internal SubEmittersModule(ParticleSystem system)
            {
                _system = system;
            }

            public int subEmittersCount
            {
                get { return _system._subEmitters.Count; }
            }

            public ParticleSystem GetSubEmitterSystem(int index)
            {
                return _system._subEmitters[index];
            }
        }

        /// <summary>
        /// This stub's burst holds only its two counts; Unity's also has time, count, cycleCount,
        /// repeatInterval and probability.
        /// </summary>
        public struct Burst
        {
            public short minCount { get; set; }

            public short maxCount { get; set; }
        }
    }
}
