/*
 * Colour helpers: build a Color from a float array or a hex string, set an Image's alpha, and
 * format a Color as six hex digits.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Utils
{
    public static class ColorUtils
    {
        public static Color FromArray(float[] input, float defaultAlpha = 1)
        {
            var color = new Color();
            color.r = input[0];
            color.g = input[1];
            color.b = input[2];
            // Only an array of exactly four elements supplies alpha; three or five elements both
            // fall back to defaultAlpha.
            if (input.Length == 4)
            {
                color.a = input[3];
            }
            else
            {
                color.a = defaultAlpha;
            }

            return color;
        }

        public static void SetImageTransparency(this Image targetImage, float transparency)
        {
            if (targetImage == null)
            {
                return;
            }

            var imageColor = targetImage.color;
            imageColor.a = transparency;
            targetImage.color = imageColor;
        }

        public static Color HexToColor(this string hex)
        {
            // Every "0x" and "#" anywhere in the string is removed, then fixed two-digit pairs are
            // read. Alpha stays 255 unless exactly eight digits remain. Example: "#FF8000" gives
            // 255, 128, 0, 255.
            hex = hex.Replace ("0x", string.Empty);
            hex = hex.Replace ("#", string.Empty);
            byte alpha = 255;
            var r = byte.Parse (hex.Substring (0, 2), NumberStyles.HexNumber);
            var g = byte.Parse (hex.Substring (2, 2), NumberStyles.HexNumber);
            var b = byte.Parse (hex.Substring (4, 2), NumberStyles.HexNumber);

            if (hex.Length == 8)
            {
                alpha = byte.Parse (hex.Substring (6, 2), NumberStyles.HexNumber);
            }

            // Color32 converts to Color by dividing each byte by 255.
            return new Color32 (r, g, b, alpha);
        }
        
        /// <summary>
        /// Converts a color into a nearest 6-digit hexdecimal representation
        /// NOTE: This does ignore the alpha, to keep it minimal.
        /// </summary>
        public static string ToRGBAHex(this Color c)
        {
            return string.Format("{0:X2}{1:X2}{2:X2}", ToByte(c.r), ToByte(c.g), ToByte(c.b));
        }

        private static byte ToByte(float f)
        {
            // The value is clamped and then truncated: 0.5 gives 127.5, which becomes 127.
            f = Mathf.Clamp01(f);
            return (byte)(f * 255);
        }
    }
}
