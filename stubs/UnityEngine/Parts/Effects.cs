// Stand-in for Unity's engine (UnityEngine): AudioClip, AudioSource, ParticleSystem, ParticleSystemRenderer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    /// <summary>Plays nothing aloud; isPlaying stays true while the clip's length (real time) has not elapsed.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        [NonSerialized] private float _time, _oneShot;
        [NonSerialized] private bool _playing;

        public bool isPlaying => _playing || _oneShot > 0f;

        public void Play()
        {
            if (clip != null && isActiveAndEnabled)
            {
                _time = 0f;
                _playing = true;
            }
        }

        public void Pause() => _playing = false;

        /// <summary>
        /// volumeScale is ignored here, as no sound is produced.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null && isActiveAndEnabled)
            {
                _oneShot = Math.Max(_oneShot, clip.length);
            }
        }

        internal override void EngineUpdate()
        {
            float dt = Time.unscaledDeltaTime;
            _oneShot = Math.Max(0f, _oneShot - dt);
            if (!_playing)
            {
                return;
            }
            _time += dt;
            if (_time >= clip.length)
            {
                _time = loop && clip.length > 0f ? _time % clip.length : 0f;
                _playing = loop && clip.length > 0f;
            }
        }
    }

    /// <summary>
    /// Particles are only counted: each lives startLifetime seconds (scaled time). While playing, the system emits
    /// rateOverTime a second for duration seconds (again and again when loop). playOnAwake plays it when its object
    /// becomes active.
    /// </summary>
    public class ParticleSystem : Component
    {
        public float duration = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float startLifetime = 1f;
        public float rateOverTime = 10f;
        public int maxParticles = 1000;
        [NonSerialized] private List<float> _particles = new List<float>();
        [NonSerialized] private float _elapsed, _toEmit;
        [NonSerialized] private bool _playing;
        [NonSerialized] private int _lastFrame = -10;

        public struct EmitParams
        {
            /// <summary>
            /// This stub ignores the colour, since particles carry only a lifetime; Unity gives
            /// emitted particles this colour.
            /// </summary>
            public Color startColor;
            /// <summary>0 keeps the system's startLifetime.</summary>
            public float startLifetime;
        }

        public bool isPlaying => _playing;

        public void Emit(int count) => Add(count, startLifetime);

        public void Emit(EmitParams emitParams, int count) =>
            Add(count, emitParams.startLifetime > 0f ? emitParams.startLifetime : startLifetime);

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps._playing = true;
                ps._elapsed = ps._toEmit = 0f;
            }
        }

        /// <summary>Stops emitting; particles already out live on.</summary>
        public void Stop(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps._playing = false;
            }
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (ps._playing || ps._particles.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        private void Add(int count, float lifetime)
        {
            for (int i = 0; i < count && _particles.Count < maxParticles; i++)
            {
                _particles.Add(lifetime);
            }
        }

        internal override void EngineUpdate()
        {
            if (_lastFrame < Time.frameCount - 1 && playOnAwake)
            {
                Play(false);
            }
            _lastFrame = Time.frameCount;
            float dt = Time.deltaTime;
            for (int i = 0; i < _particles.Count; i++)
            {
                _particles[i] -= dt;
            }
            _particles.RemoveAll(p => p <= 0f);
            if (!_playing)
            {
                return;
            }
            _elapsed += dt;
            _toEmit += rateOverTime * dt;
            int n = (int)_toEmit;
            _toEmit -= n;
            Emit(n);
            if (_elapsed >= duration)
            {
                _elapsed = loop ? _elapsed - duration : 0f;
                _playing = loop;
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public Material trailMaterial;
    }
}
