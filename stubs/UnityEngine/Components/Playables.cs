// Stand-in for UnityEngine.Playables.PlayableDirector and UnityEngine.Timeline.TimelineAsset (Unity engine and Timeline package, not rebuilt): the director's time runs with the frame loop over the asset's duration; no tracks are evaluated.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2
    }

    public struct PlayableBinding
    {
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0.0;
        public virtual IEnumerable<PlayableBinding> outputs => new PlayableBinding[0];
    }

    // The director's time runs in game time (Unity's default DirectorUpdateMode.GameTime) from Play; at the asset's end it
    // wraps (Loop), holds (Hold) or stops and rewinds (None). The engine loop only drives scripts, so the clock is read off
    // Time when asked. A disabled director stops.
    public class PlayableDirector : Behaviour
    {
        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        private bool playing;
        private double baseTime;
        private float stamp;
        private int playFrame;

        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
        public double duration => playableAsset != null ? playableAsset.duration : 0.0;

        public PlayState state
        {
            get
            {
                Evaluate();
                return playing ? PlayState.Playing : PlayState.Paused;
            }
        }

        public double time
        {
            get
            {
                Evaluate();
                double t = Current();
                double length = duration;
                if (!playing || t < length)
                {
                    return t;
                }
                return extrapolationMode == DirectorWrapMode.Loop ? (length > 0.0 ? t % length : 0.0) : length;
            }
            set
            {
                baseTime = value;
                stamp = Time.time;
            }
        }

        public void Play()
        {
            if (playableAsset == null || !isActiveAndEnabled)
            {
                return;
            }
            if (!playing)
            {
                stamp = Time.time;
            }
            playing = true;
            playFrame = Time.frameCount;
        }

        public void Play(PlayableAsset asset, DirectorWrapMode mode)
        {
            playableAsset = asset;
            extrapolationMode = mode;
            baseTime = 0.0;
            stamp = Time.time;
            playing = false;
            Play();
        }

        public Object GetGenericBinding(Object key)
        {
            return key != null && bindings.TryGetValue(key, out Object value) ? value : null;
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (key != null)
            {
                bindings[key] = value;
            }
        }

        private double Current() => playing ? baseTime + (Time.time - stamp) : baseTime;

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
            if (extrapolationMode == DirectorWrapMode.None && Time.frameCount > playFrame && Current() >= duration)
            {
                Stop();
            }
        }

        // Unity: stopping ends playback and rewinds.
        private void Stop()
        {
            playing = false;
            baseTime = 0.0;
        }
    }
}

namespace UnityEngine.Timeline
{
    // The timeline is art: a placeholder has no tracks and no length unless given them.
    public class TimelineAsset : Playables.PlayableAsset
    {
        private readonly List<Playables.PlayableBinding> outputList = new List<Playables.PlayableBinding>();

        public double fixedDuration { get; set; }

        public override double duration => fixedDuration;
        public override IEnumerable<Playables.PlayableBinding> outputs => outputList;
    }
}
