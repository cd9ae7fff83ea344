// Stand-in for Unity's engine (UnityEngine): Animator with clips and animation events, AnimationCurve, Keyframe.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A timed call: at time (s) the method functionName is called on the animator's object.</summary>
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
    }

    /// <summary>A state of an Animator: its name is the state name; only its length and events are played.</summary>
    public class AnimationClip : Object
    {
        public float length;
        public List<AnimationEvent> events = new List<AnimationEvent>();

        public AnimationClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public void AddEvent(AnimationEvent evt) => events.Add(evt);
    }

    /// <summary>
    /// Play(state) plays the clip of that name from `clips` (scaled time) and sends each event's method to the
    /// MonoBehaviours of this object as its time passes. When the animator becomes active or enabled it plays
    /// defaultState (if set), as Unity restarts at the entry state.
    /// </summary>
    public class Animator : Behaviour
    {
        public List<AnimationClip> clips = new List<AnimationClip>();
        public string defaultState;
        [NonSerialized] private AnimationClip _clip;
        [NonSerialized] private List<AnimationEvent> _events;
        [NonSerialized] private float _time;
        [NonSerialized] private int _next, _lastFrame = -10, _playFrame = -10;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            _playFrame = Time.frameCount;
            Start(stateName);
        }

        private void Start(string stateName)
        {
            _clip = clips.Find(c => c != null && c.name == stateName);
            if (_clip == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found: " + stateName);
                return;
            }
            _events = _clip.events.OrderBy(e => e.time).ToList();
            _time = 0f;
            _next = 0;
        }

        internal override void EngineUpdate()
        {
            if (_lastFrame < Time.frameCount - 1 && _playFrame < Time.frameCount - 1 && !string.IsNullOrEmpty(defaultState))
            {
                Start(defaultState);
            }
            _lastFrame = Time.frameCount;
            var clip = _clip;
            if (clip == null || _time >= clip.length)
            {
                return;
            }
            _time += Time.deltaTime;
            while (_clip == clip && _next < _events.Count && _events[_next].time <= _time)
            {
                var e = _events[_next++];
                Engine.SendMessage(gameObject, e.functionName, e.stringParameter);
            }
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>Hermite curve through its keys (tangents as slopes), clamped outside the first and last key.</summary>
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys) => _keys = keys.OrderBy(k => k.time).ToArray();

        public float Evaluate(float time)
        {
            if (_keys.Length == 0)
            {
                return 0f;
            }
            if (time <= _keys[0].time)
            {
                return _keys[0].value;
            }
            for (int i = 1; i < _keys.Length; i++)
            {
                Keyframe a = _keys[i - 1], b = _keys[i];
                if (time > b.time)
                {
                    continue;
                }
                float dt = b.time - a.time;
                if (dt <= 0f || float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
                {
                    return a.value;
                }
                float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
                return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                    + (3f * s2 - 2f * s3) * b.value + (s3 - s2) * dt * b.inTangent;
            }
            return _keys[_keys.Length - 1].value;
        }
    }
}
