/*
 * Keeps ambient, skybox, reflection and lightmap settings as serialized fields. It pushes them
 * into RenderSettings and LightmapSettings whenever the component is enabled, in edit mode as well
 * as in play mode, or whenever Apply is called.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Pellabex.Outpost.Levels
{
/// <summary>
/// It holds a lightmap runtime data that replaces the data of the baked in lightmap, so that loading later works
/// </summary>
    [ExecuteInEditMode]
    public class RuntimeLightmapManager : MonoBehaviour
    {
        [SerializeField] private Color ambientLight;
        [SerializeField] private AmbientMode ambientMode;
        [SerializeField] private float reflectionIntensity;
        [SerializeField] private RuntimeLightmapData[] runtimeLightmapDatas;
        [SerializeField] private LightmapsMode lightmapsMode;
        [SerializeField] private Material skyboxMaterial;

        /// <summary>
        /// Serializable pair of the color lightmap and shadow mask textures; the constructor copies
        /// both from a LightmapData.
        /// </summary>
        [System.Serializable]
        private class RuntimeLightmapData
        {
            public Texture2D LightmapColor;
            public Texture2D ShadowMask;

            public RuntimeLightmapData(LightmapData lightmapData)
            {
                LightmapColor = lightmapData.lightmapColor;
                ShadowMask = lightmapData.shadowMask;
            }
        }

        private void OnEnable()
        {
            Apply();
        }

        public void Apply()
        {
            RenderSettings.ambientMode = ambientMode;
            RenderSettings.skybox = skyboxMaterial;
            RenderSettings.ambientLight = ambientLight;
            RenderSettings.reflectionIntensity = reflectionIntensity;

            // A null array leaves the current lightmaps in place, while the lightmaps mode below
            // is set regardless.
            if (runtimeLightmapDatas != null)
            {
                // A new LightmapData array is built from the stored textures, with one entry per
                // stored pair in the same order, and assigned as a whole.
                var lightmapDatas = new LightmapData[runtimeLightmapDatas.Length];

                for (int i = 0; i < runtimeLightmapDatas.Length; i++)
                {
                    RuntimeLightmapData runtimeLightmapData = runtimeLightmapDatas[i];

                    var lightmapData = new LightmapData();
                    lightmapData.lightmapColor = runtimeLightmapData.LightmapColor;
                    lightmapData.shadowMask = runtimeLightmapData.ShadowMask;

                    lightmapDatas[i] = lightmapData;
                }

                LightmapSettings.lightmaps = lightmapDatas;
            }

            LightmapSettings.lightmapsMode = lightmapsMode;
        }
    }
}
