// Stand-in for Risk of Rain 2's content loading (RoR2.ContentManagement): the game raises
// collectContentPackProviders, runs each provider's three steps (load static content, generate
// its content pack, finalize) and keeps the packs, which the catalogs are filled from.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
    public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class LoadStaticContentAsyncArgs
    {
        public void ReportProgress(float fraction) { }
    }

    public class GetContentPackAsyncArgs
    {
        public ContentPack output;
        public void ReportProgress(float fraction) { }
    }

    public class FinalizeAsyncArgs
    {
        public void ReportProgress(float fraction) { }
    }

    public static class ContentManager
    {
        public static event CollectContentPackProvidersDelegate collectContentPackProviders;

        // Every pack loaded at boot, the game's own first.
        public static ContentPack[] allLoadedContentPacks = new ContentPack[0];

        // The boot's content load: collects the providers and runs each one's steps to the end,
        // a provider's pack starting fresh.
        internal static void LoadContent(ContentPack gameContent)
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(p => providers.Add(p));
            var packs = new List<ContentPack> { gameContent };
            foreach (var provider in providers)
            {
                Debug.Log("[content] loading " + provider.identifier);
                var pack = new ContentPack { identifier = provider.identifier };
                RunToEnd(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                RunToEnd(provider.GenerateContentPackAsync(new GetContentPackAsyncArgs { output = pack }));
                RunToEnd(provider.FinalizeAsync(new FinalizeAsyncArgs()));
                packs.Add(pack);
            }
            allLoadedContentPacks = packs.ToArray();
        }

        // Nested enumerators are run as the game's loader runs them, inside the outer one.
        static void RunToEnd(IEnumerator steps)
        {
            if (steps == null) return;
            while (steps.MoveNext())
                if (steps.Current is IEnumerator nested) RunToEnd(nested);
        }
    }

    public class ContentPack
    {
        public string identifier = "";
        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();

        // Adds what src holds to dst's collections.
        public static void Copy(ContentPack src, ContentPack dst)
        {
            dst.bodyPrefabs.Add(src.bodyPrefabs.ToArray());
            dst.survivorDefs.Add(src.survivorDefs.ToArray());
            dst.skillDefs.Add(src.skillDefs.ToArray());
            dst.skillFamilies.Add(src.skillFamilies.ToArray());
            dst.entityStateTypes.Add(src.entityStateTypes.ToArray());
            dst.projectilePrefabs.Add(src.projectilePrefabs.ToArray());
        }
    }

    // Assets kept by name: a null asset or a second one with a name already held is refused
    // with an error line.
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        readonly List<T> assets = new List<T>();

        public void Add(T[] newAssets)
        {
            foreach (var asset in newAssets)
            {
                string name = NameOf(asset);
                if (name == null) Debug.LogError("NamedAssetCollection<" + typeof(T).Name + ">: null asset refused");
                else if (assets.Any(a => NameOf(a) == name)) Debug.LogError("NamedAssetCollection<" + typeof(T).Name + ">: an asset named \"" + name + "\" is already held");
                else assets.Add(asset);
            }
        }

        static string NameOf(T asset) =>
            asset is UnityEngine.Object o ? (o ? o.name : null) : asset is Type t ? t.FullName : asset?.ToString();

        public IEnumerator<T> GetEnumerator() => assets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
