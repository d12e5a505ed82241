// Stand-in for Unity's Addressables: the game's assets by key, as the stand-in game registers
// them. A key the game lacks gives a failed handle whose result is null.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        public T Result;
        public T WaitForCompletion() => Result;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<string, Func<Object>> catalog = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        // The stand-in game's part: an asset made on first load.
        public static void Register(string key, Func<Object> make) => catalog[key] = make;

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            string k = key as string ?? "";
            if (!loaded.TryGetValue(k, out var asset) && catalog.TryGetValue(k, out var make)) loaded[k] = asset = make();
            if (asset is T t) return new AsyncOperationHandle<T> { Result = t };
            Debug.LogError("InvalidKeyException: No Location found for Key=" + k);
            return new AsyncOperationHandle<T>();
        }
    }

    public class AssetReference
    {
        public string AssetGUID;
        public AssetReference(string guid) { AssetGUID = guid; }
        public object RuntimeKey => AssetGUID;
        public bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(AssetGUID);
    }

    public class AssetReferenceT<T> : AssetReference where T : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }
}
