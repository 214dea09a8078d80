// Stand-in for UnityEngine.AudioSource, AudioClip, AudioListener and UnityEngine.Audio mixers (Unity engine, not rebuilt): playback state follows the clip's length over real time; no sound is made.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    // The mixer asset is art: it holds whatever exposed parameters and groups the code asks for.
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        private readonly Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        // As Unity: false for a parameter that is not (yet) known to the mixer.
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (string.IsNullOrEmpty(subPath))
            {
                return new AudioMixerGroup[0];
            }
            if (!groups.TryGetValue(subPath, out AudioMixerGroup group))
            {
                group = new AudioMixerGroup { name = subPath, audioMixer = this };
                groups[subPath] = group;
            }
            return new[] { group };
        }
    }
}

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public enum AudioVelocityUpdateMode
    {
        Auto = 0,
        Fixed = 1,
        Dynamic = 2
    }

    public class AudioClip : Object
    {
        // A placeholder clip (art does not exist) has no length.
        public float length { get; set; }
        public int frequency { get; set; } = 44100;
    }

    public class AudioListener : Behaviour
    {
    }

    // isPlaying is true from Play until Stop, or, without loop, until the clip's length has run in real time (at the pitch);
    // a zero-length placeholder clip therefore finishes after one frame, and looped plays until stopped. The engine loop
    // only drives scripts, so the play clock is read off Time when asked. A disabled source stops, as in Unity.
    public class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        private int playFrame;
        private float basePosition;     // position at stamp
        private float stamp;            // unscaled time the position was last based at
        private float delayUntil;       // unscaled time the delayed start begins
        private float pitchValue = 1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float panStereo { get; set; }
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public bool spatializePostEffects { get; set; }
        public float spread { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; } = AudioVelocityUpdateMode.Auto;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float pitch
        {
            get => pitchValue;
            set
            {
                Rebase();
                pitchValue = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                Evaluate();
                return playing && !paused;
            }
        }

        public float time
        {
            get
            {
                Evaluate();
                float length = ClipLength;
                float position = Position();
                return loop && length > 0f ? position % length : position;
            }
            set
            {
                basePosition = Mathf.Max(0f, value);
                stamp = Now;
            }
        }

        public int timeSamples
        {
            get => Mathf.FloorToInt(time * Frequency);
            set => time = Mathf.Max(0, value) / (float)Frequency;
        }

        public void Play() => Begin(0f);

        public void PlayDelayed(float delaySeconds) => Begin(Mathf.Max(0f, delaySeconds));

        // dspTime is read as the real time since start-up.
        public void PlayScheduled(double dspTime) => Begin((float)System.Math.Max(0.0, dspTime - Time.realtimeSinceStartup));

        public void Stop()
        {
            playing = false;
            paused = false;
            basePosition = 0f;
            stamp = Now;
            delayUntil = 0f;
        }

        public void Pause()
        {
            Evaluate();
            if (playing && !paused)
            {
                Rebase();
                paused = true;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                paused = false;
                stamp = Now;
            }
        }

        private static float Now => Time.unscaledTime;
        private float ClipLength => clip != null ? clip.length : 0f;
        private int Frequency => clip != null && clip.frequency > 0 ? clip.frequency : 44100;

        // As Unity: a disabled source, or one without a clip, does not play.
        private void Begin(float delaySeconds)
        {
            if (clip == null || !isActiveAndEnabled)
            {
                playing = false;
                return;
            }
            if (playing)
            {
                basePosition = 0f;
            }
            playing = true;
            paused = false;
            playFrame = Time.frameCount;
            stamp = Now;
            delayUntil = Now + delaySeconds;
        }

        private float Position()
        {
            if (!playing || paused)
            {
                return basePosition;
            }
            float from = Mathf.Max(stamp, delayUntil);
            return basePosition + Mathf.Max(0f, Now - from) * Mathf.Abs(pitchValue);
        }

        private void Rebase()
        {
            basePosition = Position();
            stamp = Mathf.Max(Now, delayUntil);
        }

        private void Evaluate()
        {
            if (!playing)
            {
                return;
            }
            if (!isActiveAndEnabled)
            {
                Stop();
                return;
            }
            if (paused || loop || Time.frameCount <= playFrame)
            {
                return;
            }
            if (Position() >= ClipLength)
            {
                Stop();
            }
        }
    }
}
