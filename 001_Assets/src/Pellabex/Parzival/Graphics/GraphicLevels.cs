/*
 * Serializable quality profiles for GraphicLevelManager, stored in an asset made from the
 * Graphics/Quality create menu. fpsTargetValues and resolutionSizes are lookup tables indexed by
 * each profile's GraphicFpsTarget and GraphicMaxResolution enum values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Pellabex.Parzival.Graphics
{
    [CreateAssetMenu(fileName = "GraphicQualityLevels", menuName = "Graphics/Quality", order = 1)]
    public class GraphicLevels : ScriptableObject
    {
        public List<GraphicLevel> levels;
        public int[] fpsTargetValues = new int[2];
        public int[] resolutionSizes = new int[3];
    }

    [Serializable]
    public class GraphicLevel : IComparable<GraphicLevel>
    {
        /// <summary>
        /// Compared to the device model for Device entries and to the GPU name for Gpu entries; not
        /// compared for Api or Default entries.
        /// </summary>
        public string name;
        public bool depthTexture;
        public GraphicLevelType type = GraphicLevelType.Device;
        public GraphicsDeviceType graphicsDeviceType = GraphicsDeviceType.Null;
        public GraphicFpsTarget fpsTarget = GraphicFpsTarget.High;
        public GraphicMaxResolution maxResolution = GraphicMaxResolution.High;
        public int msaaLevelLevel = 2;
        public GraphicsTier graphicsAndShaderTier = GraphicsTier.Tier2;
        public int shaderLod = 300;

        public int CompareTo(GraphicLevel other)
        {
            // Orders by type, then by name with ordinal comparison; a null other sorts before this
            // one.
            if (ReferenceEquals(this, other)) return 0;
            if (ReferenceEquals(null, other)) return 1;
            var typeComparison = type.CompareTo(other.type);
            if (typeComparison != 0) return typeComparison;
            return String.Compare(name, other.name, StringComparison.Ordinal);
        }
    }
}
