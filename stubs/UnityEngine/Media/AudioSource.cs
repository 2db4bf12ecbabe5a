// Engine stand-in: an audio source: each sound it plays is a player line `Sound: <clip name>`, and
// it counts as playing until the clip's length in game time has passed, or for good when looping.
using StandIn;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool _playing;
        private bool _paused;
        private float _startedAt;
        private float _pausedElapsed;
        private float _offset;
        private float _oneShotUntil = float.NegativeInfinity;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public float panStereo { get; set; }

        public bool isPlaying
        {
            get { return (_playing && clip != null && (loop || Time.time - _startedAt < clip.length)) || Time.time < _oneShotUntil; }
        }

        /// <summary>Seconds into the clip; kept while paused, and taken as the start of the next Play.</summary>
        public float time
        {
            get
            {
                if (_paused)
                {
                    return _pausedElapsed;
                }
                if (!isPlaying || clip == null)
                {
                    return _offset;
                }
                float elapsed = Mathf.Max(0f, Time.time - _startedAt);
                return loop && clip.length > 0f ? elapsed % clip.length : elapsed;
            }
            set
            {
                if (_paused)
                {
                    _pausedElapsed = value;
                }
                else if (_playing)
                {
                    _startedAt = Time.time - value;
                }
                else
                {
                    _offset = value;
                }
            }
        }

        public void Play()
        {
            PlayAt(Time.time);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !CanPlay())
            {
                return;
            }
            Output.Line("Sound: " + clip.name);
            _oneShotUntil = Mathf.Max(_oneShotUntil, Time.time + clip.length);
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _offset = 0f;
            _oneShotUntil = float.NegativeInfinity;
        }

        private void PlayAt(float start)
        {
            if (clip == null || !CanPlay())
            {
                return;
            }
            Output.Line("Sound: " + clip.name);
            _startedAt = start - _offset;
            _offset = 0f;
            _paused = false;
            _playing = true;
        }

        private bool CanPlay()
        {
            if (gameObject != null && isActiveAndEnabled)
            {
                return true;
            }
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }
    }
}
