// Stand-in for Risk of Rain 2's game flow: the console (RoR2.Console) and its commands, the local
// users (LocalUserManager, LocalUser), the lobby (NetworkUser, PreGameController), the run and its
// stage (Run, Stage), the host state (RoR2.Networking), and the stand-in's boot entry
// (StandInGame.Boot), which loads the content and reaches the title screen. Everything runs
// locally as a hosted game.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using RoR2.ContentManagement;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    // The stand-in's own entry: what the game does from launch to its title screen.
    public static class StandInGame
    {
        internal const string CommandoBodyKey = "RoR2/Base/Commando/CommandoBody.prefab";
        internal const string CommandoDisplayKey = "RoR2/Base/Commando/CommandoDisplay.prefab";
        internal const string LemurianBodyKey = "RoR2/Base/Lemurian/LemurianBody.prefab";

        static bool booted;

        // Once per process: a second call does nothing.
        public static void Boot()
        {
            if (booted) return;
            booted = true;
            GameAssets.Register();
            Language.currentLanguage = new Language("en");
            ContentManager.LoadContent(GameContent());
            BodyCatalog.Init(ContentManager.allLoadedContentPacks);
            SurvivorCatalog.Init(ContentManager.allLoadedContentPacks);
            // The title screen: the console and the player's profile signed in.
            new GameObject("Console", typeof(Console));
            LocalUserManager.AddUser(new LocalUser { userProfile = new UserProfile { name = "Player" } });
            Debug.Log("[game] title screen");
        }

        // The game's own content: its bodies and the Commando survivor.
        static ContentPack GameContent()
        {
            GameObject Load(string key) => Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();
            var pack = new ContentPack { identifier = "RoR2.BaseContent" };
            GameObject commando = Load(CommandoBodyKey);
            pack.bodyPrefabs.Add(new[] { commando, Load(LemurianBodyKey) });
            var survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.name = survivor.cachedName = "Commando";
            survivor.bodyPrefab = commando;
            survivor.displayPrefab = Load(CommandoDisplayKey);
            survivor.displayNameToken = "COMMANDO_BODY_NAME";
            survivor.descriptionToken = "COMMANDO_DESCRIPTION";
            survivor.primaryColor = new Color(0.93f, 0.6f, 0.24f);
            survivor.desiredSortPosition = 1f;
            pack.survivorDefs.Add(new[] { survivor });
            return pack;
        }
    }

    // The developer console: commands separated by ';', arguments by spaces; quotes keep an
    // argument whole.
    public class Console : MonoBehaviour
    {
        public static Console instance;

        // transition_command's commands, run on the next frame.
        readonly List<string> nextFrame = new List<string>();

        void Awake() => instance = this;

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        void Update()
        {
            var due = nextFrame.ToList();
            nextFrame.Clear();
            foreach (var cmd in due) SubmitCmd(null, cmd);
        }

        public void SubmitCmd(NetworkUser sender, string cmd)
        {
            foreach (var command in Split(cmd, ';', true))
            {
                var args = Split(command, ' ', false);
                if (args.Count == 0) continue;
                Debug.Log("[console] " + string.Join(" ", args));
                Execute(args[0], args.Skip(1).ToList());
            }
        }

        void Execute(string command, List<string> args)
        {
            switch (command)
            {
                case "transition_command":
                    if (args.Count > 0) nextFrame.Add(args[0]);
                    else Debug.LogError("transition_command needs the commands to run");
                    break;
                case "gamemode":
                    if (args.Count > 0) PreGameController.gameModeName = args[0];
                    else Debug.Log("gamemode is " + PreGameController.gameModeName);
                    break;
                case "host":
                    NetworkManagerSystem.Host();
                    break;
                case "pregame_start_run":
                    if (PreGameController.instance) PreGameController.instance.StartRun();
                    else Debug.LogError("pregame_start_run: there is no lobby");
                    break;
                default:
                    Debug.LogError("Console: unknown command \"" + command + "\"");
                    break;
            }
        }

        // Splits at the separator outside quotes, dropping empty parts; the quotes stay when a
        // part is split again later.
        static List<string> Split(string text, char separator, bool keepQuotes)
        {
            var parts = new List<string>();
            var part = new StringBuilder();
            bool quoted = false;
            foreach (char c in text ?? "")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    if (keepQuotes) part.Append(c);
                }
                else if (!quoted && (c == separator || separator == ' ' && char.IsWhiteSpace(c))) { parts.Add(part.ToString()); part.Clear(); }
                else part.Append(c);
            }
            parts.Add(part.ToString());
            return parts.Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
        }
    }

    public class UserProfile
    {
        public string name;
    }

    // A player at this machine. Its body is its master's body.
    public class LocalUser
    {
        public UserProfile userProfile;
        public CharacterMaster cachedMaster;
        public CharacterBody cachedBody => cachedMaster ? cachedMaster.GetBody() : null;
    }

    public static class LocalUserManager
    {
        static readonly List<LocalUser> localUsers = new List<LocalUser>();
        public static readonly ReadOnlyCollection<LocalUser> readOnlyLocalUsersList = localUsers.AsReadOnly();

        public static LocalUser GetFirstLocalUser() => localUsers.FirstOrDefault();

        internal static void AddUser(LocalUser user) => localUsers.Add(user);
    }

    // A player in the hosted game; the local ones belong to a LocalUser.
    public class NetworkUser : NetworkBehaviour
    {
        static readonly List<NetworkUser> localPlayers = new List<NetworkUser>();
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyLocalPlayersList = localPlayers.AsReadOnly();

        public LocalUser localUser;
        public BodyIndex bodyIndexPreference = BodyIndex.None;

        public string userName => localUser?.userProfile?.name ?? "";

        // The body the player picked in character select.
        public void CmdSetBodyPreference(BodyIndex newBodyIndex)
        {
            bodyIndexPreference = newBodyIndex;
            var body = BodyCatalog.GetBodyPrefab(newBodyIndex);
            Debug.Log("[lobby] " + userName + " picks " + (body ? body.gameObject.name : "nothing"));
        }

        internal static void CreateLocalPlayers()
        {
            BodyIndex commando = BodyCatalog.FindBodyIndex(Addressables.LoadAssetAsync<GameObject>(StandInGame.CommandoBodyKey).WaitForCompletion());
            foreach (var localUser in LocalUserManager.readOnlyLocalUsersList)
            {
                var user = new GameObject("NetworkUser", typeof(NetworkIdentity), typeof(NetworkUser)).GetComponent<NetworkUser>();
                user.localUser = localUser;
                user.bodyIndexPreference = commando;
                localPlayers.Add(user);
                Debug.Log("[lobby] " + user.userName + " joined");
            }
        }

        internal static void DestroyLocalPlayers()
        {
            foreach (var user in localPlayers) if (user) DestroyImmediate(user.gameObject);
            localPlayers.Clear();
        }
    }

    // The lobby: character select shows the first local player's chosen survivor.
    public class PreGameController : MonoBehaviour
    {
        public static PreGameController instance;
        // The gamemode console variable: the run the lobby starts.
        public static string gameModeName = "ClassicRun";

        // Stand-in: the survivor display that character select shows.
        public GameObject characterDisplay;
        BodyIndex shownBodyIndex = BodyIndex.None;

        void Awake() => instance = this;

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        void Update()
        {
            var user = NetworkUser.readOnlyLocalPlayersList.FirstOrDefault();
            if (!user || user.bodyIndexPreference == shownBodyIndex) return;
            shownBodyIndex = user.bodyIndexPreference;
            if (characterDisplay) Destroy(characterDisplay);
            var survivor = SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.GetBodyPrefab(shownBodyIndex));
            characterDisplay = survivor && survivor.displayPrefab ? Instantiate(survivor.displayPrefab, Vector3.zero, Quaternion.Euler(0f, 180f, 0f)) : null;
            Debug.Log("[lobby] character select shows " + (characterDisplay ? characterDisplay.name : "no survivor"));
        }

        // The lobby ends and the run begins.
        internal void StartRun()
        {
            instance = null;
            if (characterDisplay) Destroy(characterDisplay);
            Destroy(gameObject);
            new GameObject(gameModeName, typeof(Run)).GetComponent<Run>().Begin();
        }

        internal static void Close()
        {
            if (!instance) return;
            if (instance.characterDisplay) DestroyImmediate(instance.characterDisplay);
            DestroyImmediate(instance.gameObject);
            instance = null;
        }
    }

    // A run: one stage, each local player's master spawning the chosen body, the HUD and the
    // camera of the first local player.
    public class Run : MonoBehaviour
    {
        public static Run instance;

        // What the run made, gone when it ends.
        readonly List<GameObject> made = new List<GameObject>();

        void Awake() => instance = this;

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        internal void Begin()
        {
            Debug.Log("[run] " + name + " starts");
            var stage = Stage.Create();
            made.Add(stage.gameObject);
            BodyIndex commando = BodyCatalog.FindBodyIndex(Addressables.LoadAssetAsync<GameObject>(StandInGame.CommandoBodyKey).WaitForCompletion());
            int i = 0;
            foreach (var user in NetworkUser.readOnlyLocalPlayersList)
            {
                var masterObject = new GameObject("PlayerMaster", typeof(CharacterMaster));
                made.Add(masterObject);
                var master = masterObject.GetComponent<CharacterMaster>();
                master.bodyPrefab = BodyCatalog.GetBodyPrefab(user.bodyIndexPreference) ?? BodyCatalog.GetBodyPrefab(commando);
                master.teamIndex = TeamIndex.Player;
                if (user.localUser != null) user.localUser.cachedMaster = master;
                var body = master.SpawnBody(stage.spawnPosition + Vector3.right * (2f * i++), Quaternion.identity);
                Debug.Log("[run] " + user.userName + " spawns as " + (body ? body.gameObject.name : "nothing"));
            }
            var viewer = LocalUserManager.GetFirstLocalUser();
            if (viewer != null)
            {
                made.Add(UI.HUD.Create(viewer).gameObject);
                made.Add(CameraRigController.Create(viewer).gameObject);
            }
        }

        // Everything the run made goes at once, the players' bodies with their masters.
        internal static void End()
        {
            if (!instance) return;
            foreach (var g in instance.made.Where(g => g))
            {
                var master = g.GetComponent<CharacterMaster>();
                var body = master ? master.GetBody() : null;
                if (body) DestroyImmediate(body.gameObject);
                DestroyImmediate(g);
            }
            DestroyImmediate(instance.gameObject);
            instance = null;
        }
    }

    // The run's ground: a wide floor with its top at y = 0, and two walls near the spawn point for
    // the wall kick and the dash to meet.
    public class Stage : MonoBehaviour
    {
        public static Stage instance;

        // Stand-in: where the players' bodies appear, facing +z.
        public Vector3 spawnPosition = new Vector3(0f, 1f, 0f);
        public BoxCollider floor;
        // WallNorth across +z (its face at z = 20), WallEast across +x (its face at x = 20).
        public BoxCollider[] walls;

        void Awake() => instance = this;

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        internal static Stage Create()
        {
            var stage = new GameObject("Stage", typeof(Stage)).GetComponent<Stage>();
            stage.floor = Block(stage, "Floor", new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f));
            stage.walls = new[]
            {
                Block(stage, "WallNorth", new Vector3(0f, 10f, 20.5f), new Vector3(40f, 20f, 1f)),
                Block(stage, "WallEast", new Vector3(20.5f, 10f, 0f), new Vector3(1f, 20f, 40f)),
            };
            return stage;
        }

        static BoxCollider Block(Stage stage, string name, Vector3 position, Vector3 size)
        {
            var go = new GameObject(name, typeof(BoxCollider));
            go.layer = LayerIndex.world.intVal;
            go.transform.SetParent(stage.transform, false);
            go.transform.localPosition = position;
            var box = go.GetComponent<BoxCollider>();
            box.size = size;
            return box;
        }
    }
}

namespace RoR2.Networking
{
    // The host state: hosting ends whatever session was on (lobby or run), then the server is
    // active with a lobby holding a network user per local user.
    public class NetworkManagerSystem
    {
        internal static void Host()
        {
            Run.End();
            PreGameController.Close();
            NetworkUser.DestroyLocalPlayers();
            NetworkServer.active = true;
            Debug.Log("[network] hosting");
            NetworkUser.CreateLocalPlayers();
            new GameObject("PreGameController", typeof(PreGameController));
        }
    }
}
