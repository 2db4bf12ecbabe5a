// Engine stand-in: the legacy Animation component: it remembers which clips play, since when and
// at what weight, and plays queued clips when the others end; it moves nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        private const float Step = 1f / 60f;

        private List<AnimationState> _states = new List<AnimationState>();
        private List<Queued> _queue = new List<Queued>();
        private float _sampledAt = -1f;

        private struct Queued
        {
            public string name;
            public float fadeLength;
        }

        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name]
        {
            get { return Find(name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState state = Find(newName);
            if (state != null)
            {
                state.clip = clip;
                return;
            }
            _states.Add(new AnimationState(this, clip, newName));
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState state = Find(name);
            return state != null ? state.clip : null;
        }

        public bool IsPlaying(string name)
        {
            CatchUp();
            AnimationState state = Find(name);
            return state != null && state.Playing;
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        /// <summary>Stops the others at once; a clip already playing goes on without rewinding.</summary>
        public bool Play(string animation, PlayMode mode)
        {
            CatchUp();
            AnimationState state = Find(animation);
            if (state == null)
            {
                return false;
            }
            // The mode is not used, and every other playing clip stops because clips here have no
            // layers; with Unity's StopSameLayer, clips on other layers go on playing.
            StartNow(state, 0f);
            return true;
        }

        public void CrossFade(string animation)
        {
            CrossFade(animation, 0.3f, PlayMode.StopSameLayer);
        }

        public void CrossFade(string animation, float fadeLength)
        {
            CrossFade(animation, fadeLength, PlayMode.StopSameLayer);
        }

        /// <summary>Fades the clip in and the others out over fadeLength seconds; the others then stop.</summary>
        public void CrossFade(string animation, float fadeLength, PlayMode mode)
        {
            CatchUp();
            AnimationState state = Find(animation);
            if (state != null)
            {
                StartNow(state, fadeLength);
            }
        }

        public void Blend(string animation, float targetWeight)
        {
            Blend(animation, targetWeight, 0.3f);
        }

        /// <summary>Fades the clip's weight toward the target; the others go on as they are.</summary>
        public void Blend(string animation, float targetWeight, float fadeLength)
        {
            CatchUp();
            AnimationState state = Find(animation);
            if (state == null)
            {
                return;
            }
            if (!state.Playing)
            {
                state.Start();
                state.SetWeight(0f);
            }
            state.Fade(targetWeight, fadeLength, false);
        }

        public AnimationState PlayQueued(string animation)
        {
            return Enqueue(animation, 0f, QueueMode.CompleteOthers);
        }

        public AnimationState CrossFadeQueued(string animation, float fadeLength)
        {
            return Enqueue(animation, fadeLength, QueueMode.CompleteOthers);
        }

        /// <summary>Stops and rewinds every clip and forgets the queue.</summary>
        public void Stop()
        {
            CatchUp();
            _queue.Clear();
            foreach (AnimationState state in _states)
            {
                state.Stop();
            }
        }

        private AnimationState Find(string name)
        {
            foreach (AnimationState state in _states)
            {
                if (state.name == name)
                {
                    return state;
                }
            }
            return null;
        }

        private AnimationState Enqueue(string animation, float fadeLength, QueueMode queue)
        {
            CatchUp();
            AnimationState state = Find(animation);
            if (state == null)
            {
                return null;
            }
            if (queue == QueueMode.PlayNow || !AnyPlaying())
            {
                StartNow(state, fadeLength);
            }
            else
            {
                _queue.Add(new Queued { name = animation, fadeLength = fadeLength });
            }
            // The clip's own state is returned, the same object the indexer gives; Unity's
            // PlayQueued hands back a duplicate of the state.
            return state;
        }

        private void StartNow(AnimationState state, float fadeLength)
        {
            bool fade = fadeLength > 0f && AnyPlaying();
            foreach (AnimationState other in _states)
            {
                if (other != state && other.Playing)
                {
                    if (fade)
                    {
                        other.Fade(0f, fadeLength, true);
                    }
                    else
                    {
                        other.Stop();
                    }
                }
            }
            if (fade)
            {
                if (!state.Playing)
                {
                    state.Start();
                    state.SetWeight(0f);
                }
                state.Fade(1f, fadeLength, false);
            }
            else
            {
                state.Start();
                state.SetWeight(1f);
            }
        }

        private bool AnyPlaying()
        {
            foreach (AnimationState state in _states)
            {
                if (state.Playing)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Counts the game time since the last look, while the component was active and enabled.</summary>
        internal void CatchUp()
        {
            float now = Time.time;
            if (_sampledAt >= 0f && now > _sampledAt && gameObject != null && isActiveAndEnabled)
            {
                // Time is counted only when a method looks at it, in steps of at most 1/60 s, and
                // at most one queued clip starts per step; Unity advances animations every frame.
                for (float left = now - _sampledAt; left > 0f; left -= Step)
                {
                    Advance(Mathf.Min(left, Step));
                }
            }
            _sampledAt = now;
        }

        private void Advance(float delta)
        {
            foreach (AnimationState state in _states)
            {
                state.Advance(delta, wrapMode);
            }
            if (_queue.Count > 0 && !AnyPlaying())
            {
                Queued next = _queue[0];
                _queue.RemoveAt(0);
                AnimationState state = Find(next.name);
                if (state != null)
                {
                    StartNow(state, next.fadeLength);
                }
            }
        }
    }
}
