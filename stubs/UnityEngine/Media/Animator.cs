// Engine stand-in: the animator: it keeps its parameters and reports the state last played, or
// cross-faded to, and the time in it at its speed; it moves no bone.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private const string BaseLayer = "Base Layer.";
        private const float EmptyStateLength = 1f;

        private static readonly Dictionary<int, string> _names = new Dictionary<int, string>();

        private List<Parameter> _parameters = new List<Parameter>();
        private int _state;
        private float _stateTime;
        private int _next;
        private float _nextTime;
        private bool _inTransition;
        private float _transitionDuration;
        private float _transitionElapsed;
        private float _speed = 1f;
        private float _sampledAt = -1f;

        private struct Parameter
        {
            public int hash;
            public float value;
        }

        /// <summary>The same number for the same name, every run.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                hash = (hash ^ b) * 16777619;
            }
            int result = (int)hash;
            lock (_names)
            {
                _names[result] = name;
            }
            return result;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimatorCullingMode cullingMode { get; set; }

        /// <summary>Hides Behaviour.enabled so the time up to the switch is counted first.</summary>
        public new bool enabled
        {
            get { return base.enabled; }
            set
            {
                CatchUp();
                base.enabled = value;
            }
        }

        public float speed
        {
            get { return _speed; }
            set
            {
                CatchUp();
                _speed = value;
            }
        }

        public void SetFloat(string name, float value)
        {
            SetParameter(StringToHash(name), value);
        }

        public void SetFloat(int id, float value)
        {
            SetParameter(id, value);
        }

        public float GetFloat(string name)
        {
            return GetParameter(StringToHash(name));
        }

        public void SetBool(string name, bool value)
        {
            SetParameter(StringToHash(name), value ? 1f : 0f);
        }

        public void SetBool(int id, bool value)
        {
            SetParameter(id, value ? 1f : 0f);
        }

        public bool GetBool(string name)
        {
            return GetParameter(StringToHash(name)) != 0f;
        }

        public bool GetBool(int id)
        {
            return GetParameter(id) != 0f;
        }

        /// <summary>A trigger stays set: there are no transitions here to consume it.</summary>
        public void SetTrigger(string name)
        {
            SetParameter(StringToHash(name), 1f);
        }

        public void SetTrigger(int id)
        {
            SetParameter(id, 1f);
        }

        /// <summary>True when the controller has a clip of the state's name.</summary>
        public bool HasState(int layerIndex, int stateID)
        {
            // layerIndex is not used and any clip of that name counts; Unity looks the state up in
            // the given layer.
            return runtimeAnimatorController != null && runtimeAnimatorController.StateClip(stateID) != null;
        }

        public void Play(string stateName)
        {
            Play(StringToHash(stateName), -1, float.NegativeInfinity);
        }

        public void Play(int stateNameHash)
        {
            Play(stateNameHash, -1, float.NegativeInfinity);
        }

        /// <summary>Snaps to the state; without a time a state already playing goes on where it is.</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            CatchUp();
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (stateNameHash != _state || _inTransition)
                {
                    _stateTime = 0f;
                }
            }
            else
            {
                _stateTime = normalizedTime * Length(stateNameHash);
            }
            // Any hash is taken as the new state, even one with no clip, which then counts as a
            // 1-second state; Unity does not switch to a state it cannot find. The layer argument
            // is ignored, as in every method here, since there is only one layer.
            _state = stateNameHash;
            _inTransition = false;
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer)
        {
            CrossFade(stateHashName, normalizedTransitionDuration, layer, 0f);
        }

        /// <summary>The duration and offset are fractions of the current and the target state's lengths.</summary>
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset)
        {
            CatchUp();
            float offset = float.IsInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset * Length(stateHashName);
            StartTransition(stateHashName, normalizedTransitionDuration * Length(_state), offset);
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration)
        {
            CrossFadeInFixedTime(stateHashName, fixedTransitionDuration, -1, 0f);
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer)
        {
            CrossFadeInFixedTime(stateHashName, fixedTransitionDuration, layer, 0f);
        }

        /// <summary>The duration and offset are in seconds.</summary>
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer, float fixedTimeOffset)
        {
            CatchUp();
            StartTransition(stateHashName, fixedTransitionDuration, fixedTimeOffset);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            CatchUp();
            return Info(_state, _stateTime);
        }

        /// <summary>The state being cross-faded to; all zero when there is no transition.</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            CatchUp();
            return _inTransition ? Info(_next, _nextTime) : default(AnimatorStateInfo);
        }

        public bool IsInTransition(int layerIndex)
        {
            CatchUp();
            return _inTransition;
        }

        private void StartTransition(int target, float duration, float offset)
        {
            if (_state == 0 || duration <= 0f)
            {
                _state = target;
                _stateTime = offset;
                _inTransition = false;
                return;
            }
            _next = target;
            _nextTime = offset;
            _transitionDuration = duration;
            _transitionElapsed = 0f;
            _inTransition = true;
        }

        private AnimatorStateInfo Info(int state, float time)
        {
            AnimationClip clip = Clip(state);
            float length = clip != null ? clip.length : EmptyStateLength;
            string name;
            lock (_names)
            {
                _names.TryGetValue(state, out name);
            }
            // The name is known only if StringToHash was called with it earlier in this process;
            // otherwise the full-path hash falls back to the short hash, while Unity always
            // reports the hash of the full path.
            int fullPath = name != null ? StringToHash(BaseLayer + name) : state;
            return new AnimatorStateInfo(state, fullPath, length > 0f ? time / length : 0f, length, _speed, clip != null && clip.isLooping);
        }

        private AnimationClip Clip(int state)
        {
            return runtimeAnimatorController == null ? null : runtimeAnimatorController.StateClip(state);
        }

        private float Length(int state)
        {
            AnimationClip clip = Clip(state);
            return clip != null ? clip.length : EmptyStateLength;
        }

        /// <summary>Counts the game time since the last look, while the animator was active and enabled.</summary>
        private void CatchUp()
        {
            float now = Time.time;
            if (_sampledAt >= 0f && now > _sampledAt && gameObject != null && isActiveAndEnabled)
            {
                Advance((now - _sampledAt) * _speed);
            }
            _sampledAt = now;
        }

        private void Advance(float delta)
        {
            _stateTime += delta;
            if (!_inTransition)
            {
                return;
            }
            _nextTime += delta;
            _transitionElapsed += delta;
            if (_transitionElapsed >= _transitionDuration)
            {
                _state = _next;
                _stateTime = _nextTime;
                _inTransition = false;
            }
        }

        private void SetParameter(int hash, float value)
        {
            for (int i = 0; i < _parameters.Count; i++)
            {
                if (_parameters[i].hash == hash)
                {
                    _parameters[i] = new Parameter { hash = hash, value = value };
                    return;
                }
            }
            // Any hash is stored on first use, and floats, bools and triggers share one store, so
            // SetBool(true) reads back as GetFloat 1; Unity only sets parameters the controller
            // defines, warns about unknown ones and checks the parameter's type.
            _parameters.Add(new Parameter { hash = hash, value = value });
        }

        private float GetParameter(int hash)
        {
            foreach (Parameter p in _parameters)
            {
                if (p.hash == hash)
                {
                    return p.value;
                }
            }
            return 0f;
        }
    }
}
