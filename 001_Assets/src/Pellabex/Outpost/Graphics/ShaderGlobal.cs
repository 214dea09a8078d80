/*
 * Plain data descriptors for global shader inputs, each pairing a display name with a shader
 * property or keyword name and a default value. The abstract base holds the two names shared by
 * the float, vector, color and texture variants. GlobalShaderKeyword stands apart with an on/off
 * default. These types only store values; nothing here applies them to shaders.
 */
using UnityEngine;

namespace Pellabex.Outpost.Graphics
{
    public abstract class ShaderGlobal
    {
        public string DisplayName;
        public string PropertyName;

        protected ShaderGlobal(string displayName, string propertyName)
        {
            DisplayName = displayName;
            PropertyName = propertyName;
        }
    }
    
    public class FloatShaderGlobal : ShaderGlobal
    {
        public float DefaultValue;

        public FloatShaderGlobal(string displayName, string propertyName, float defaultValue) 
            : base(displayName, propertyName)
        {
            DefaultValue = defaultValue;
        }
    }
    
    public class VectorShaderGlobal : ShaderGlobal
    {
        public Vector4 DefaultValue;

        public VectorShaderGlobal(string displayName, string propertyName, Vector4 defaultValue) 
            : base(displayName, propertyName)
        {
            DefaultValue = defaultValue;
        }
    }
    
    public class ColorShaderGlobal : ShaderGlobal
    {
        public Color DefaultValue;

        public ColorShaderGlobal(string displayName, string propertyName, Color defaultValue) 
            : base(displayName, propertyName)
        {
            DefaultValue = defaultValue;
        }
    }
    
    public class TextureShaderGlobal : ShaderGlobal
    {
        public Texture DefaultValue;
        public Vector4 ScaleOffset;
        
        /// <summary>
        /// Takes a scale-offset vector instead of a texture, so DefaultValue stays null until it is
        /// assigned directly.
        /// </summary>
        public TextureShaderGlobal(string displayName, string propertyName, Vector4 scaleOffset) 
            : base(displayName, propertyName)
        {
            ScaleOffset = scaleOffset;
        }
    }
    
    public class GlobalShaderKeyword
    {
        public string DisplayName;
        public string KeywordName;
        public bool DefaultValue;

        public GlobalShaderKeyword(string displayName, string keywordName, bool defaultValue)
        {
            DisplayName = displayName;
            KeywordName = keywordName;
            DefaultValue = defaultValue;
        }
    }
}
