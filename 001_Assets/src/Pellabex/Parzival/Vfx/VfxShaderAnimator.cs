/*
 * Scrolls texture offsets on a list of renderers, each entry with its own velocity and optional
 * run time. It counts as destroyed as soon as it is stopped. Start turns each property name into a
 * shader id. Update advances active entries and turns each off once its Duration has passed.
 * InternalStop deactivates all entries and sets Destroyed, and InternalReset reactivates them with
 * time at zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    public class VfxShaderAnimator : VfxDestroyable
    {
        [SerializeField]
        private List<TextureController> textureControllers;

        private void Start()
        {
            for (var i = 0; i < textureControllers.Count; i++)
            {
                // Hashed once so Update can use integer ids.
                textureControllers[i].PropertyId = Shader.PropertyToID(textureControllers[i].PropertyName);
            }
        }

        private void Update()
        {
            for (var i = 0; i < textureControllers.Count; i++)
            {
                var textureController = textureControllers[i];

                if (!textureController.Active)
                {
                    continue;
                }

                // Renderer.material returns that renderer's own material instance, so offsets stay
                // off other renderers sharing the asset.
                var material = textureController.Renderer.material;
                var offset = material.GetTextureOffset(textureController.PropertyId);

                // OffsetVelocity is an amount per frame at the target rate: 0.01 with a target of
                // 60 moves 0.6 per second whatever the real frame rate.
                offset += textureController.OffsetVelocity * Application.targetFrameRate * UnityEngine.Time.deltaTime;

                material.SetTextureOffset(textureController.PropertyId, offset);

                // A Duration of zero or less runs until the effect is stopped.
                if (textureController.Duration > 0f)
                {
                    textureController.Time += UnityEngine.Time.deltaTime;

                    if (textureController.Time >= textureController.Duration)
                    {
                        textureController.Active = false;
                    }
                }
            }
        }

        protected override void InternalStop()
        {
            for (var i = 0; i < textureControllers.Count; i++)
            {
                var textureController = textureControllers[i];
                textureController.Active = false;
            }

            Destroyed = true;
        }

        protected override void InternalReset()
        {
            for (var i = 0; i < textureControllers.Count; i++)
            {
                var textureController = textureControllers[i];
                textureController.Active = true;
                textureController.Time = 0f;
            }
        }

        [global::System.Serializable]
        public class TextureController
        {
            public MeshRenderer Renderer;
            public string PropertyName;
            public Vector2 OffsetVelocity;
            public float Duration;

            /// <summary>
            /// Runtime state, not saved with the asset; Start and InternalReset set it.
            /// </summary>
            [global::System.NonSerialized]
            public int PropertyId;
            [global::System.NonSerialized]
            public float Time;
            /// <summary>
            /// Starts true so entries scroll from the first frame without needing a reset.
            /// </summary>
            [global::System.NonSerialized]
            public bool Active = true;
        }
    }
}
