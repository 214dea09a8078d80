/*
 * Pushes inspector-edited values into Unity's global shader state: colors, floats, vectors and
 * textures by property name, plus global keywords switched on or off. Apply runs from OnEnable, in
 * edit mode as well, and is public so other code can reapply after changing the lists. Lists are
 * applied in a fixed order, and within a list a later entry with the same Id overwrites an earlier
 * one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Parzival.Graphics
{
    [ExecuteInEditMode]
    public class MaterialGlobalPropertyApplier : MonoBehaviour
    {
        #region Property definition

        [Serializable]
        public abstract class MaterialProperty
        {
            /// <summary>
            /// Shader property name passed to the Shader.SetGlobal calls.
            /// </summary>
            public string Id;
        }

        [Serializable]
        public class FloatProperty : MaterialProperty
        {
            public float Value;
        }

        [Serializable]
        public class ColorProperty : MaterialProperty
        {
            public Color Value;
        }

        [Serializable]
        public class VectorProperty : MaterialProperty
        {
            public Vector4 Value;
        }

        [Serializable]
        public class TextureProperty : MaterialProperty
        {
            public Texture Value;
            
            /// <summary>
            /// Written to the matching &lt;Id&gt;_ST vector, which Unity shaders read as tiling in
            /// xy and offset in zw. The default (1,1,0,0) leaves the texture untransformed.
            /// </summary>
            public Vector4 ScaleOffset = new Vector4(1, 1, 0, 0);
        }

        [Serializable]
        public class KeywordState
        {
            public string name;
            public bool enabled;
        }
        #endregion

        [SerializeField]
        private List<ColorProperty> colorProperties = new List<ColorProperty>();

        [SerializeField, Space]
        private List<FloatProperty> floatProperties = new List<FloatProperty>();
        
        [SerializeField, Space]
        private List<VectorProperty> vectorProperties = new List<VectorProperty>();
        
        [SerializeField, Space]
        private List<TextureProperty> textureProperties = new List<TextureProperty>();

        [SerializeField, Space]
        private List<KeywordState> keywords = new List<KeywordState>();

        private void OnEnable()
        {
            Apply();
        }

        private void OnDestroy()
        {
            // Disables every listed keyword regardless of its enabled flag. The global property
            // values set by Apply are left in place.
            foreach (var keyword in keywords)
            {
                Shader.DisableKeyword(keyword.name);
            }
        }

        public void Apply()
        {
            foreach (var property in colorProperties)
            {
                Shader.SetGlobalColor(property.Id, property.Value);
            }
            foreach (var property in floatProperties)
            {
                Shader.SetGlobalFloat(property.Id, property.Value);
            }
            foreach (var property in vectorProperties)
            {
                Shader.SetGlobalVector(property.Id, property.Value);
            }
            foreach (var property in textureProperties)
            {
                Shader.SetGlobalTexture(property.Id, property.Value);
                // Example: an Id of _NoiseTex also sets _NoiseTex_ST from ScaleOffset.
                Shader.SetGlobalVector($"{property.Id}_ST", property.ScaleOffset);
            }

            foreach (var keyword in keywords)
            {
                if (keyword.enabled)
                {
                    Shader.EnableKeyword(keyword.name);
                }
                else
                {
                    Shader.DisableKeyword(keyword.name);
                }
            }
        }
    }
}
