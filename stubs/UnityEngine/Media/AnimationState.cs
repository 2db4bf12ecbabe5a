// Engine stand-in: one clip's playback in a legacy Animation: its time, speed, weight and wrap.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, this stub exposes no time, normalizedTime, weight, enabled, layer or wrapMode
    /// on a state; they can be changed only from inside the stub.
    /// </summary>
    public class AnimationState
    {
        private Animation _owner;
        private float _time;
        private float _speed = 1f;
        private float _weight;
        private bool _enabled;
        private WrapMode _wrapMode;
        private float _fadeFrom;
        private float _fadeTo;
        private float _fadeLength;
        private float _fadeElapsed;
        private bool _fading;
        private bool _stopWhenFaded;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            _owner = owner;
            this.clip = clip;
            this.name = name;
            _wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
        }

        public string name { get; set; }

        public AnimationClip clip { get; internal set; }

        public float length
        {
            get { return clip != null ? clip.length : 0f; }
        }

        public float speed
        {
            get { return _speed; }
            set
            {
                _owner.CatchUp();
                _speed = value;
            }
        }

        internal bool Playing
        {
            get { return _enabled; }
        }

        internal void Start()
        {
            if (!_enabled)
            {
                _time = 0f;
                _enabled = true;
            }
        }

        internal void Stop()
        {
            _enabled = false;
            _time = 0f;
            _weight = 0f;
            _fading = false;
        }

        internal void SetWeight(float weight)
        {
            _weight = weight;
            _fading = false;
        }

        internal void Fade(float to, float length, bool stopWhenFaded)
        {
            _fadeFrom = _weight;
            _fadeTo = to;
            _fadeLength = length;
            _fadeElapsed = 0f;
            _fading = true;
            _stopWhenFaded = stopWhenFaded;
        }

        /// <summary>Moves time and weight on; a clip that does not loop stops and rewinds at its end.</summary>
        internal void Advance(float delta, WrapMode fallback)
        {
            if (!_enabled)
            {
                return;
            }
            _time += delta * _speed;
            if (_fading)
            {
                _fadeElapsed += delta;
                float t = _fadeLength > 0f ? Mathf.Clamp01(_fadeElapsed / _fadeLength) : 1f;
                _weight = Mathf.Lerp(_fadeFrom, _fadeTo, t);
                if (t >= 1f)
                {
                    _fading = false;
                    if (_stopWhenFaded)
                    {
                        Stop();
                        return;
                    }
                }
            }
            WrapMode wrap = _wrapMode != WrapMode.Default ? _wrapMode : fallback;
            bool ends = wrap != WrapMode.Loop && wrap != WrapMode.PingPong && wrap != WrapMode.ClampForever;
            if (ends && (_speed >= 0f ? _time >= length : _time <= 0f))
            {
                Stop();
            }
        }
    }
}
