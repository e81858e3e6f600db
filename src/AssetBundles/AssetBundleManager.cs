using UnityEngine;

namespace AssetBundles
{
    /// <summary>
    /// Loads assets by bundle and asset name. The bundles are folders of Resources: an asset is Resources/bundle/asset.
    /// </summary>
    public class AssetBundleManager
    {
        public static string BundleShopSprite = "shopsprite";
        public static string BundleCrates = "crates";
        public static string BundleIconeCostruttore = "iconecostruttore";
        public static string BundleRiderData = "riderdata";

        /// <summary>
        /// The asset, or null when missing (logged unless silent).
        /// </summary>
        public static T GetAsset<T>(string bundleName, string assetName, bool silent = false) where T : Object
        {
            T asset = Resources.Load<T>(bundleName + "/" + assetName);
            if (asset == null && !silent)
            {
                Debug.LogWarning("[ASSET BUNDLE MANAGER] Asset '" + assetName + "' not found in bundle '" + bundleName + "'.");
            }
            return asset;
        }
    }
}
