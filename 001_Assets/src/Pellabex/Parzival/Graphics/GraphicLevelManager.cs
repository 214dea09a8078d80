/*
 * Picks one quality profile from a GraphicLevels asset at startup and pushes it into the engine.
 * It sets the frame-rate cap, screen resolution, MSAA, soft particles, graphics tier and global
 * shader LOD. SelectGraphicLevel tries, in order, an entry for this device model, one for this GPU
 * name, one for this graphics API, and finally the Default entry. The first instance becomes the
 * static singleton, and later ones destroy their GameObject before any selection runs.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;

namespace Pellabex.Parzival.Graphics
{
    public class GraphicLevelManager : MonoBehaviour
    {
        [SerializeField]
        private GraphicLevels levelConfig;

        [Header("Debug")]
        [SerializeField]
        private bool showGui;

        private StringBuilder stringBuilder;

        public static GraphicLevelManager Instance { get; private set; }

        public GraphicLevel CurrentGraphicLevel { get; private set; }

        private void Awake()
        {
            if (Instance == null)
                Instance = this;
            else
            {
                Destroy(gameObject);
                return;
            }
            
            // Null when no entry matches and the asset has no Default entry. SetGraphicLevel reads
            // its fields without a check, so the asset needs a Default entry.
            CurrentGraphicLevel = SelectGraphicLevel();

            SetGraphicLevel(CurrentGraphicLevel);
        }

        private void SetGraphicLevel(GraphicLevel graphicLevel)
        {
            Application.targetFrameRate = GetFps(graphicLevel.fpsTarget);

            var height = Screen.height;
            var width = Screen.width;
            
            // Ultra keeps the current screen size and skips SetResolution entirely. Other values
            // cap the short side at resolutionSizes[maxResolution] and scale the long side by the
            // current aspect ratio.
            if (graphicLevel.maxResolution != GraphicMaxResolution.Ultra)
            {
                if (Screen.orientation == ScreenOrientation.LandscapeLeft ||
                    Screen.orientation == ScreenOrientation.LandscapeRight)
                {
                    // Example: a 2560x1280 landscape screen with a size of 720 gives ratio 2,
                    // height 720 and width 1440. CeilToInt rounds any fractional width up.
                    var ratio = (float) Screen.width / Screen.height;
                    height = levelConfig.resolutionSizes[(int)graphicLevel.maxResolution];
                    width = Mathf.CeilToInt(height * ratio);
                }
                else if (Screen.orientation == ScreenOrientation.Portrait ||
                         Screen.orientation == ScreenOrientation.PortraitUpsideDown)
                {
                    // Portrait mirrors this: 1280x2560 with size 720 gives width 720 and height
                    // 1440.
                    var ratio = (float) Screen.height / Screen.width;
                    width = levelConfig.resolutionSizes[(int)graphicLevel.maxResolution];
                    height = Mathf.CeilToInt(width * ratio);
                }

                // For any other orientation value, such as auto-rotation, width and height keep
                // the current screen size and are applied unchanged, in fullscreen.
                Screen.SetResolution(width, height, true);
            }

            // msaaLevelLevel is a power-of-two exponent: the default 2 gives 4 samples, and 3
            // gives 8.
            QualitySettings.antiAliasing = 1 << graphicLevel.msaaLevelLevel;
            
            QualitySettings.softParticles = graphicLevel.depthTexture;
            UnityEngine.Graphics.activeTier = graphicLevel.graphicsAndShaderTier;
            Shader.globalMaximumLOD = graphicLevel.shaderLod;
        }

        /// <summary>
        /// Computes the same size as SetGraphicLevel, through out parameters. For landscape or
        /// portrait it caps the short side and scales the long side; for Ultra or any other
        /// orientation it returns the current screen size.
        /// </summary>
        private void GetResolution(out int width, out int height, GraphicMaxResolution maxResolution)
        {
            if (maxResolution != GraphicMaxResolution.Ultra)
            {
                if (Screen.orientation == ScreenOrientation.LandscapeLeft ||
                    Screen.orientation == ScreenOrientation.LandscapeRight)
                {
                    var ratio = (float) Screen.width / Screen.height;
                    height = levelConfig.resolutionSizes[(int)maxResolution];
                    width = Mathf.CeilToInt(height * ratio);
                    return;
                }

                if (Screen.orientation == ScreenOrientation.Portrait ||
                    Screen.orientation == ScreenOrientation.PortraitUpsideDown)
                {
                    var ratio = (float) Screen.height / Screen.width;
                    width = levelConfig.resolutionSizes[(int)maxResolution];
                    height = Mathf.CeilToInt(width * ratio);
                    return;
                }
            }

            height = Screen.height;
            width = Screen.width;
        }

        private int GetFps(GraphicFpsTarget fpsTarget)
        {
            // Casts the enum to an index into fpsTargetValues (two entries by default), so each
            // enum value in use needs a slot there.
            return levelConfig.fpsTargetValues[(int)fpsTarget];
        }

        private GraphicLevel SelectGraphicLevel()
        {
            var levels = levelConfig.levels;
            
            // FirstOrDefault returns the first match in list order, so among duplicate entries the
            // earlier one wins. Names compare case-insensitively under the current culture.
            GraphicLevel level = levels.FirstOrDefault((lvl) =>
            {
                return lvl.type == GraphicLevelType.Device &&
                       string.Equals(lvl.name, SystemInfo.deviceModel, StringComparison.CurrentCultureIgnoreCase);
            });

            if (level != null)
            {
                return level;
            }
            
            level = levels.FirstOrDefault((lvl) =>
            {
                return lvl.type == GraphicLevelType.Gpu &&
                       string.Equals(lvl.name, SystemInfo.graphicsDeviceName, StringComparison.CurrentCultureIgnoreCase);
            });
            
            if (level != null)
            {
                return level;
            }
            
            level = levels.FirstOrDefault((lvl) =>
            {
                // Api entries match on graphicsDeviceType alone; their name is not consulted.
                return lvl.type == GraphicLevelType.Api && lvl.graphicsDeviceType == SystemInfo.graphicsDeviceType;
            });
            
            if (level != null)
            {
                return level;
            }
            
            return levels.FirstOrDefault((lvl) =>
            {
                return lvl.type == GraphicLevelType.Default;
            });
        }

        private void OnGUI()
        {
            if (!showGui) return;

            // The builder is created once and cleared every frame, so the overlay reuses one
            // buffer.
            if(stringBuilder == null)
                stringBuilder = new StringBuilder();
        
            stringBuilder.Clear();

            stringBuilder.Append("deviceModel: ").Append(SystemInfo.deviceModel).AppendLine();
            stringBuilder.Append("deviceName: ").Append(SystemInfo.deviceName).AppendLine();
            
            stringBuilder.Append("graphicsDeviceID: ").Append(SystemInfo.graphicsDeviceID).AppendLine();
            stringBuilder.Append("graphicsDeviceName: ").Append(SystemInfo.graphicsDeviceName).AppendLine();
            stringBuilder.Append("graphicsDeviceType: ").Append(SystemInfo.graphicsDeviceType).AppendLine();
            stringBuilder.Append("graphicsDeviceVersion: ").Append(SystemInfo.graphicsDeviceVersion).AppendLine();
            stringBuilder.Append("graphicsDeviceVendor: ").Append(SystemInfo.graphicsDeviceVendor).AppendLine();
            stringBuilder.Append("graphicsDeviceVendorID: ").Append(SystemInfo.graphicsDeviceVendorID).AppendLine();
            stringBuilder.Append("graphicsShaderLevel: ").Append(SystemInfo.graphicsShaderLevel).AppendLine();
            
            if (CurrentGraphicLevel != null)
            {
                stringBuilder.Append("name: ").Append(CurrentGraphicLevel.name).AppendLine();
                stringBuilder.Append("type: ").Append(CurrentGraphicLevel.type).AppendLine();
                stringBuilder.Append("gdt: ").Append(CurrentGraphicLevel.graphicsDeviceType).AppendLine();
            }

            GUI.color = Color.black;
            
            GUI.Label(new Rect(10, 10, 800, 800), stringBuilder.ToString());
        }
    }
}
