// Engine stand-in: a particle system: it keeps its settings and reports playing between Play and
// Stop. Its particles, emitted or made at its emission rate while it plays, fall straight down from
// it: each one that lands on a collider sends OnParticleCollision with the collider's object to the
// system's own object. It draws nothing.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        private MinMaxGradient _startColor = Color.white;
        private MinMaxCurve _startSize = 1f;
        private MinMaxCurve _startSpeed = 5f;
        private MinMaxCurve _rateOverTime = 10f;
        private MinMaxCurve _rateOverDistance = 0f;
        private List<Burst> _bursts = new List<Burst>();
        private bool _shapeEnabled = true;
        private float _shapeRadius = 1f;
        private List<ParticleSystem> _subEmitters = new List<ParticleSystem>();
        private bool _playing;
        private float _particleCount;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        public SubEmittersModule subEmitters
        {
            get { return new SubEmittersModule(this); }
        }

        public bool isPlaying
        {
            get { return _playing; }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system._playing = true;
            }
        }

        public void Stop()
        {
            Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren)
        {
            Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system._playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    system._particleCount = 0;
                }
            }
        }

        public void Emit(int count)
        {
            _particleCount += count;
        }

        internal static void Fall(float dt)
        {
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (ParticleSystem system in go.GetComponents<ParticleSystem>())
                {
                    system.Land(system._playing ? system._rateOverTime.Multiplier * dt : 0f);
                }
            }
        }

        private void Land(float made)
        {
            // Unity moves particles by start speed and shape, and sends OnParticleCollision only
            // with the collision module's messages on. Here each whole particle casts one ray
            // straight down and messages only the system's object. Fractions carry over: 10 a
            // second at dt 0.02 lands one every five steps.
            for (_particleCount += made; _particleCount >= 1f; _particleCount--)
            {
                if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit))
                {
                    Engine.Send(gameObject, "OnParticleCollision", hit.collider.gameObject);
                }
            }
        }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren && gameObject != null ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }
}
