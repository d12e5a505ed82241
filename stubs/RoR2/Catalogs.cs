// Stand-in for Risk of Rain 2's catalogs: BodyIndex and BodyCatalog (every body prefab of the
// loaded content packs, the game's own first), SurvivorDef and SurvivorCatalog, and
// ViewablesCatalog's nodes. The boot fills the catalogs once the content packs are loaded.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ContentManagement;
using UnityEngine;

namespace RoR2
{
    // Values are catalog indices cast to it.
    public enum BodyIndex
    {
        None = -1
    }

    public static class BodyCatalog
    {
        static GameObject[] bodyPrefabs = new GameObject[0];
        static CharacterBody[] bodyComponents = new CharacterBody[0];

        public static int bodyCount => bodyPrefabs.Length;

        // A body prefab's index.
        public static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            int i = bodyObject ? Array.IndexOf(bodyPrefabs, bodyObject) : -1;
            return i >= 0 ? (BodyIndex)i : BodyIndex.None;
        }

        public static GameObject GetBodyPrefab(BodyIndex bodyIndex) =>
            (int)bodyIndex >= 0 && (int)bodyIndex < bodyCount ? bodyPrefabs[(int)bodyIndex] : null;

        // Each prefab's CharacterBody learns its index, which Instantiate copies into spawned bodies.
        internal static void Init(ContentPack[] packs)
        {
            bodyPrefabs = packs.SelectMany(p => p.bodyPrefabs).ToArray();
            bodyComponents = bodyPrefabs.Select(p => p.GetComponent<CharacterBody>()).ToArray();
            for (int i = 0; i < bodyPrefabs.Length; i++)
                if (bodyComponents[i]) bodyComponents[i].bodyIndex = (BodyIndex)i;
            Debug.Log("[content] BodyCatalog: " + bodyCount + " bodies");
        }
    }

    public enum SurvivorIndex
    {
        None = -1
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public Color primaryColor;
        public float desiredSortPosition;
    }

    public static class SurvivorCatalog
    {
        static SurvivorDef[] survivorDefs = new SurvivorDef[0];

        public static int survivorCount => survivorDefs.Length;
        // As character select lists them.
        public static IEnumerable<SurvivorDef> orderedSurvivorDefs => survivorDefs.OrderBy(d => d.desiredSortPosition);

        // The survivor of a body prefab.
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) =>
            body ? survivorDefs.FirstOrDefault(d => d.bodyPrefab == body) : null;

        internal static void Init(ContentPack[] packs)
        {
            survivorDefs = packs.SelectMany(p => p.survivorDefs).ToArray();
            Debug.Log("[content] SurvivorCatalog: " + string.Join(", ", orderedSurvivorDefs.Select(d => d.cachedName)));
        }
    }

    public static class ViewablesCatalog
    {
        // A place in the tree of things the game marks as new until viewed (loadout variants...).
        public class Node
        {
            public string name;
            public bool isFolder;
            public Node parent;
            public List<Node> children = new List<Node>();

            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name;
                this.isFolder = isFolder;
                this.parent = parent;
                parent?.children.Add(this);
            }
        }
    }
}
