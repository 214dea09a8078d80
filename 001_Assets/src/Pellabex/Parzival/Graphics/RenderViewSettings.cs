/*
 * Holds a width, height and RawImage fixed at construction. It also has public fields with
 * defaults for a target's transform, flags for confetti, plinth, banner and victory plinth, and
 * camera and light settings.
 */
using UnityEngine;

// ReSharper disable InconsistentNaming
namespace Pellabex.Parzival.Graphics
{
    public class RenderViewSettings
    {
        #region RT

        /// <summary>
        /// Readonly, so size and image can only be set through the constructor; every other field
        /// can be changed afterwards.
        /// </summary>
        public readonly int Width;
        public readonly int Height;
        public readonly UnityEngine.UI.RawImage RawImage;

        #endregion

        // Target
        public Vector3 TargetPosition = Vector3.zero;
        public Vector3 TargetEulerAngles =  Vector3.zero;
        public Vector3 TargetLocalScale =  Vector3.one;
        public bool WithConfetti;
        public bool WithPlinth;
        public bool WithBanner;
        public bool WithVictoryPlinth;

        public bool CameraOrthographic;
        public float CameraOrthographicSize = 1f;
        public Vector3 CameraPosition = new Vector3(0f, 0.8f, -4.73f);
        public Vector3 CameraEulerAngles = new Vector3(4.67f, 0f, 0f);
        public float CameraFieldOfView = 15.2f;
        
        public Color AmbientColor = new Color(0.74f, 0.74f, 0.74f, 1f);
        public Vector3 DirectionalLightEulerAngles = new Vector3(26f, 254f, 0f);
        
        public RenderViewSettings(int width, int height, UnityEngine.UI.RawImage rawImage)
        {
            Width = width;
            Height = height;
            RawImage = rawImage;
        }
    }
}
