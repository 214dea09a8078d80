// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine, not rebuilt): prepare and play state over the clip's length in real time; no frames are decoded.
namespace UnityEngine.Video
{
    // The engine loop only drives scripts, so the play clock is read off Time when asked.
    public sealed class VideoPlayer : Behaviour
    {
        private bool playing;
        private float startTime;
        private int startFrame;

        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool isPrepared { get; private set; }

        // Length of the clip in seconds: the clip is art, a placeholder has none (so it ends after one frame).
        public double length => 0.0;

        // The frame target, a blank texture once prepared (the placeholder video's frame size is 1280x720).
        public Texture texture { get; private set; }

        public bool isPlaying
        {
            get
            {
                if (playing && (!isActiveAndEnabled || (!isLooping && Time.frameCount > startFrame && Time.unscaledTime - startTime >= length)))
                {
                    playing = false;
                }
                return playing;
            }
        }

        /// <summary>
        /// Unlike Unity, where Prepare runs asynchronously and isPrepared turns true only later,
        /// this stub prepares at once and sends no completion event.
        /// </summary>
        public void Prepare()
        {
            if (texture == null)
            {
                texture = new Texture2D(1280, 720);
            }
            isPrepared = true;
        }

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            Prepare();
            playing = true;
            startTime = Time.unscaledTime;
            startFrame = Time.frameCount;
        }

        public void Stop()
        {
            playing = false;
            isPrepared = false;
        }
    }
}
