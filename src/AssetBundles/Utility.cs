using UnityEngine;

namespace AssetBundles
{
    public class Utility
    {
        public const string AssetBundlesOutputPath = "AssetBundles";

        public static string GetPlatformName()
        {
            return GetPlatformForAssetBundles(Application.platform);
        }
		
		private static string GetPlatformForAssetBundles(RuntimePlatform platform)
		{
			switch(platform)
			{
                case RuntimePlatform.Android:
                    // These folder names must match the ones the bundles were built under; the
                    // Android and iOS names differ from the platform names.
                    return "Android2";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS3";
				case RuntimePlatform.WebGLPlayer:
					return "WebGL";
				case RuntimePlatform.WindowsPlayer:
					return "Windows";
                case RuntimePlatform.OSXPlayer:
					return "OSX";
                // Add more build targets for your own.
                default:
					// Unlisted platforms, including the editors, get null.
					return null;
			}
		}
    }
}
