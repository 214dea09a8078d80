// Stand-in for BestHTTP.Extensions (Best HTTP/2 Unity plug-in, not served on NuGet): the string helpers the game calls.
using System.Globalization;

namespace BestHTTP.Extensions
{
    public static class Extensions
    {
        /// <summary>The string's integer value, or defaultValue when it is not an integer.</summary>
        public static int ToInt32(this string str, int defaultValue = 0)
        {
            if (str == null)
            {
                return defaultValue;
            }

            return int.TryParse(str.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        }
    }
}
