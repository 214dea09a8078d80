// Stand-in for UnityEngine.QualitySettings (Unity engine, not rebuilt): quality settings state only, nothing renders.

namespace UnityEngine
{
    public static class QualitySettings
    {
        /// <summary>MSAA sample count: 0 (off), 2, 4 or 8; other values fall to the nearest lower one, as Unity.</summary>
        public static int antiAliasing
        {
            get => msaa;
            set => msaa = value >= 8 ? 8 : value >= 4 ? 4 : value >= 2 ? 2 : 0;
        }

        private static int msaa;

        public static int vSyncCount { get; set; } = 1;
        public static bool softParticles { get; set; }
    }
}
