// Stand-in for UnityEngine.ParticleSystem (Unity engine, not rebuilt): play state is kept; no particles are simulated or drawn.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public float rotation { get; set; }
        }

        public bool isPlaying { get; private set; }

        public void Play(bool withChildren)
        {
            isPlaying = true;
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
                {
                    child.isPlaying = true;
                }
            }
        }

        // No particle is simulated: an emit request leaves nothing behind.
        public void Emit(EmitParams emitParams, int count)
        {
        }
    }
}
