using UnityEngine.AddressableAssets;

namespace CopyXSurvivor
{
    public partial class Content
    {
        /// <summary>A game asset by its Addressables key, loaded once and kept in cache. A key the
        /// game lacks gives null, cached as well, so its warning is written once.</summary>
        public static T Load<T>(string key) where T : UnityEngine.Object
        {
            if (cache.TryGetValue(key, out var cached)) return cached as T;
            T asset = Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
            if (asset == null) Plugin.Log.LogWarning("game asset not found: " + key);
            cache[key] = asset;
            return asset;
        }
    }
}
