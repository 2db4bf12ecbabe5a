// Engine stand-in: an audio source: each sound it plays is a player line `Sound: <clip name>`, and
// it counts as playing until the clip's length in game time has passed, or for good when looping.
using StandIn;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool _playing;
        private float _startedAt;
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

        public void Play()
        {
            PlayAt(Time.time);
        }

        public void Stop()
        {
            _playing = false;
            _oneShotUntil = float.NegativeInfinity;
        }

        private void PlayAt(float start)
        {
            if (clip == null || !CanPlay())
            {
                return;
            }
            Output.Line("Sound: " + clip.name);
            _startedAt = start;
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
