/*
 * Pairs a finished WWW request with the asset bundle it produced; both are set at construction and
 * are read-only afterwards.
 */
namespace Pellabex.Parzival.Assets
{
    public class LoadAssetBundleTaskResult
    {
        public LoadAssetBundleTaskResult(UnityEngine.WWW www, UnityEngine.AssetBundle assetBundle)
        {
            WWW = www;
            AssetBundle = assetBundle;
        }

        public UnityEngine.WWW WWW { get; }
        public UnityEngine.AssetBundle AssetBundle { get; }
    }
}
