/*
 * Builds a custom survivor for the game's content system and hands it over as a content pack.
 * LoadStaticContentAsync runs Build once, which fills the static Pack, SkillDefs, Tokens and
 * prefab fields; GenerateContentPackAsync then copies Pack into the game's output, so Build must
 * already have run. Build reads the first Survivor sheet row and every Skills row, clones the
 * Commando body and display prefabs, makes one SkillDef per skill row and a SkillFamily per slot,
 * and swaps the Commando meshes for the DiVE model through DressModel. Pack entries are added only
 * at the end of Build, so if Build throws earlier the pack stays empty and the error is only
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace CopyXSurvivor
{
    public partial class Content : IContentPackProvider
    {
        public string identifier => "lorviro.copyxsurvivor";

        /// <summary>
        /// Filled only by the last steps of Build and copied out by GenerateContentPackAsync.
        /// </summary>
        public static readonly ContentPack Pack = new ContentPack();
        /// <summary>
        /// Keyed by the sheet row id; a repeated id overwrites the earlier def, so only the last
        /// one reaches the pack.
        /// </summary>
        public static readonly Dictionary<string, SkillDef> SkillDefs = new Dictionary<string, SkillDef>();
        /// <summary>
        /// Token key to display text; every key starts with the COPYX_ prefix used in Build.
        /// </summary>
        public static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();

        public static GameObject BodyPrefab;
        public static GameObject DisplayPrefab;
        public static SurvivorDef Survivor;

        static readonly Dictionary<string, UnityEngine.Object> cache = new Dictionary<string, UnityEngine.Object>();

        public System.Collections.IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            try
            {
                // Caught here so a failed build is logged and loading still reports full progress
                // instead of stopping.
                Build();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Copy X could not be built: " + e);
            }
            args.ReportProgress(1f);
            yield break;
        }

        public System.Collections.IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies whatever Build put into Pack into the output the game supplied.
            ContentPack.Copy(Pack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public System.Collections.IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }

        static GameObject holder;

        public static GameObject Fx(string key)
        {
            return Load<GameObject>(key);
        }

        static GameObject Clone(GameObject original, string name, bool networked)
        {
            // Created once, on first use, and shared as the parent of every clone.
            if (holder == null)
            {
                // Inactive, so Instantiate does not wake the copy's components.
                holder = new GameObject("CopyXPrefabs");
                holder.SetActive(false);
                // Keeps the holder, and so every clone under it, alive across scene loads.
                UnityEngine.Object.DontDestroyOnLoad(holder);
            }
            // Parenting under the inactive holder keeps the copy inactive too.
            GameObject g = UnityEngine.Object.Instantiate(original, holder.transform);
            g.name = name;

            NetworkIdentity ni = g.GetComponent<NetworkIdentity>();
            if (ni != null)
            {
                if (networked)
                {
                    // The asset id comes from an MD5 hash of a fixed prefix plus the clone's name,
                    // so every machine computes the same id for the same name; two clones given
                    // one name would share an id.
                    using (var md5 = System.Security.Cryptography.MD5.Create())
                    {
                        // The 16 hash bytes become 32 lowercase hex characters, the text
                        // NetworkHash128.Parse reads.
                        string hex = string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes("lorviro.copyxsurvivor/" + name)).Select(b => b.ToString("x2")));
                        // m_AssetId is private, so it is set through reflection.
                        typeof(NetworkIdentity).GetField("m_AssetId", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(ni, NetworkHash128.Parse(hex));
                    }
                }
            }
            return g;
        }

        public static GameObject CloneNetworked(GameObject o, string name) { return Clone(o, name, true); }
        /// <summary>
        /// A plain clone keeps whatever NetworkIdentity asset id the original carried.
        /// </summary>
        public static GameObject ClonePlain(GameObject o, string name) { return Clone(o, name, false); }

        // the DiVE UI's own icons, for skills that do not carry one of their own
        static Sprite Icon(string id)
        {
            Sprite s;
            // Null when the id is not among the loaded DiVE sprites.
            return DiveAssets.Sprites.TryGetValue(id, out s) ? s : null;
        }

        /// <summary>A skill's own icon from the sheet's iconFile column, falling back to one of the
        /// game's icons by name when there is none.</summary>
        static Sprite SkillIcon(Sheets.SkillsRow r)
        {
            try
            {
                // A "personal:" prefix is nine characters and is cut off, so
                // "personal:icons/a.png" becomes "icons/a.png"; a value of "-" means the row has
                // no file.
                string rel = r.iconFile.StartsWith("personal:") ? r.iconFile.Substring(9) : r.iconFile;
                if (rel != "-")
                {
                    // Relative to the folder that holds the plugin's own assembly.
                    string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Content).Assembly.Location), rel);
                    if (System.IO.File.Exists(path))
                    {
                        // Starts as a 2×2 texture; LoadImage resizes it to the image's real size.
                        var t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        ImageConversion.LoadImage(t, System.IO.File.ReadAllBytes(path));
                        t.wrapMode = TextureWrapMode.Clamp;
                        return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, a null iconFile included, is only logged, and the game icon below
                // is used instead.
                Plugin.Log.LogWarning("icon " + r.id + ": " + e.Message);
            }
            // Also reached when the file is missing or the column is "-".
            return Icon(r.icon);
        }

        // ---------------------------------------------------------------

        static void Build()
        {
            // Only the first survivor row is used; an empty sheet throws and aborts Build.
            var s = Sheets.Survivor[0];
            string tokenPrefix = "COPYX_";

            Tokens[tokenPrefix + "NAME"] = s.name;
            Tokens[tokenPrefix + "SUBTITLE"] = "The Perfect Copy";
            Tokens[tokenPrefix + "OUTRO"] = "..and so he left, still certain he was the true hero.";
            Tokens[tokenPrefix + "FAIL"] = "..and so he vanished, a copy without an original.";
            Tokens[tokenPrefix + "LORE"] = "Copy X, from your copy of MEGA MAN X DiVE Offline.";

            // --- buster shot ---
            try { BusterShot.Build(); }
            catch (Exception e) { Plugin.Log.LogError("buster shot: " + e); }

            // --- charged shots ---
            try { ChargedShots.Build(); }
            catch (Exception e) { Plugin.Log.LogError("charged shots: " + e); }

            // --- body ---
            BodyPrefab = Clone(Load<GameObject>("RoR2/Base/Commando/CommandoBody.prefab"), s.bodyName, true);
            CharacterBody body = BodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = tokenPrefix + "NAME";
            body.subtitleNameToken = tokenPrefix + "SUBTITLE";
            body.baseMaxHealth = s.baseHealth;
            body.levelMaxHealth = s.levelHealth;
            body.baseRegen = s.baseRegen;
            // Regen per level is fixed at a fifth of base regen, e.g. base 2.5 gives 0.5 per
            // level.
            body.levelRegen = s.baseRegen * 0.2f;
            body.baseArmor = s.baseArmor;
            body.baseDamage = s.baseDamage;
            body.levelDamage = s.levelDamage;
            body.baseMoveSpeed = s.baseMoveSpeed;
            // The cast truncates, so a sheet value of 2.9 gives two jumps.
            body.baseJumpCount = (int)s.baseJumpCount;
            // If the colour text does not parse, c keeps its default, transparent black, for both
            // body and survivor.
            ColorUtility.TryParseHtmlString(s.color, out Color c);
            body.bodyColor = c;

            // the portrait from the DiVE UI atlas, converted to a texture of its own
            var portrait = DiveAssets.SpriteToTexture(Icon(s.portraitSource));
            // When the sprite is missing or cannot be converted, the Commando portrait stays.
            if (portrait != null) body.portraitIcon = portrait;

            BodyPrefab.AddComponent<WallKick>();
            BodyPrefab.AddComponent<ETank.Trigger>();
            BodyPrefab.AddComponent<VoiceEvents>();
            // the form lives in its own state machine, so switching forms never interrupts the
            // move that is firing
            var seraphMachine = BodyPrefab.AddComponent<EntityStateMachine>();
            seraphMachine.customName = "Seraph";
            seraphMachine.initialStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));
            seraphMachine.mainStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));
            var netMachine = BodyPrefab.GetComponent<NetworkStateMachine>();
            // Appended to the network state machine's list so the new machine is included
            // alongside the copied ones.
            netMachine.stateMachines = netMachine.stateMachines.Concat(new[] { seraphMachine }).ToArray();
            // and the death has to stop that machine too
            var deathBehavior = BodyPrefab.GetComponent<CharacterDeathBehavior>();
            // A null list is treated as empty before the new machine is appended.
            if (deathBehavior) deathBehavior.idleStateMachine =
                (deathBehavior.idleStateMachine ?? new EntityStateMachine[0]).Concat(new[] { seraphMachine }).ToArray();

            // --- skills ---
            var stateTypes = new List<Type> { typeof(States.FireElemental), typeof(States.SeraphTransform), typeof(UseETank) };

            // each skill's state type, looked up by name from the sheet's state column: one source
            // file per state, so adding one is adding one file and one sheet row
            var pluginAsm = typeof(States.FireBuster).Assembly;
            Type findState(string name)
            {
                // Looks in CopyXSurvivor.States first, then CopyXSurvivor itself with throwOnError
                // set, so an unknown name throws and stops Build before anything reaches the pack.
                return pluginAsm.GetType("CopyXSurvivor.States." + name) ?? pluginAsm.GetType("CopyXSurvivor." + name, true);
            }

            foreach (var r in Sheets.Skills)
            {
                var sd = ScriptableObject.CreateInstance<SkillDef>();
                sd.name = "CopyX" + r.id;
                sd.skillName = "CopyX" + r.id;
                // The id is upper-cased into the token key, e.g. "ElementalCharge" gives
                // COPYX_ELEMENTALCHARGE_NAME.
                sd.skillNameToken = tokenPrefix + r.id.ToUpperInvariant() + "_NAME";
                sd.skillDescriptionToken = tokenPrefix + r.id.ToUpperInvariant() + "_DESC";
                Tokens[sd.skillNameToken] = r.name;
                Tokens[sd.skillDescriptionToken] = r.desc;
                sd.icon = SkillIcon(r);

                var stateType = findState(r.state);
                stateTypes.Add(stateType);
                sd.activationState = new EntityStates.SerializableEntityStateType(stateType);
                sd.activationStateMachineName = r.stateMachine;
                // Enum.Parse matches the column text to an InterruptPriority member name and
                // throws when none matches.
                sd.interruptPriority = (EntityStates.InterruptPriority)Enum.Parse(typeof(EntityStates.InterruptPriority), r.interrupt);
                sd.baseRechargeInterval = r.cooldown;
                // Truncated like the jump count; each use and recharge moves one stock.
                sd.baseMaxStock = (int)r.stocks;
                sd.rechargeStock = 1;
                sd.requiredStock = 1;
                sd.stockToConsume = 1;
                sd.mustKeyPress = r.mustKeyPress;
                sd.isCombatSkill = r.isCombatSkill;
                // every skill but the utility stops sprinting when used
                sd.canceledFromSprinting = false;
                sd.cancelSprintingOnActivation = r.slot != "utility";
                // only ElementalCharge starts its cooldown once the skill ends
                sd.fullRestockOnAssign = true;
                sd.beginSkillCooldownOnSkillEnd = r.id == "ElementalCharge";
                sd.resetCooldownTimerOnUse = false;

                // Stored before the locator step, which looks the defs up by id.
                SkillDefs[r.id] = sd;
            }

            // --- skill locator ---
            var loc = BodyPrefab.GetComponent<SkillLocator>();
            List<SkillFamily> families = new List<SkillFamily>();
            // Each of the four main slots gets a one-variant family holding the first sheet row
            // with that slot and form "base"; First throws when a slot has no such row.
            void family(GenericSkill gs, string slot)
            {
                SkillFamily f = ScriptableObject.CreateInstance<SkillFamily>();
                f.name = "CopyX" + slot + "Family";
                var key = Sheets.Skills.First(r => r.slot == slot && r.form == "base");
                f.variants = new[] { new SkillFamily.Variant
                {
                    skillDef = SkillDefs[key.id],
                    viewableNode = new ViewablesCatalog.Node(key.id, false, null)
                } };
                // The family is written straight into the GenericSkill's backing field.
                gs._skillFamily = f;
                families.Add(f);
            }

            family(loc.primary, "primary");
            family(loc.secondary, "secondary");
            family(loc.utility, "utility");
            family(loc.special, "special");
            // The copied Commando passive is turned off.
            loc.passiveSkill.enabled = false;

            // the Seraph form's skills and the E-Tank get slots of their own, shown in character
            // select but hidden from the loadout
            foreach (var r in Sheets.Skills.Where(r => (r.form == "seraph" || r.form == "etank") && r.showInSelect))
            {
                GenericSkill gs = BodyPrefab.AddComponent<GenericSkill>();
                // Seraph slot names join the raw slot text, e.g. "Seraphprimary"; every shown
                // etank row gets the name "ETank".
                gs.skillName = r.form == "etank" ? "ETank" : "Seraph" + r.slot;
                gs.hideInCharacterSelect = false;
                gs.hideInLoadoutSelect = true;
                SkillFamily f = ScriptableObject.CreateInstance<SkillFamily>();
                f.name = "CopyX" + r.id + "Family";
                f.variants = new[] { new SkillFamily.Variant
                {
                    skillDef = SkillDefs[r.id],
                    viewableNode = new ViewablesCatalog.Node(r.id, false, null)
                } };
                gs._skillFamily = f;
                families.Add(f);
            }

            // The description is the survivor blurb followed by one "< ! >" line per skill row of
            // every form, seraph rows prefixed with "Seraph", all inside one colour tag.
            Tokens[tokenPrefix + "DESC"] = s.blurb + "<color=#CCD3E0>\n\n" + string.Join("\n\n",
                Sheets.Skills.Select(r => "< ! > " + (r.form == "seraph" ? "Seraph " : "") + r.name + ": " + r.overview)) + "</color>\n";

            // --- model ---
            DressModel(BodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject, false);

            // display (character select) ---
            DisplayPrefab = Clone(Load<GameObject>("RoR2/Base/Commando/CommandoDisplay.prefab"), "CopyXDisplay", false);
            var displayModel = DisplayPrefab.GetComponentInChildren<CharacterModel>(true);
            // Falls back to the display prefab's root when no CharacterModel is found, inactive
            // children included.
            DressModel(displayModel ? displayModel.gameObject : DisplayPrefab, true);

            // --- survivor def ---
            Survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            Survivor.name = "CopyX";
            // The same name is set on both fields.
            Survivor.cachedName = "CopyX";
            Survivor.bodyPrefab = BodyPrefab;
            Survivor.displayPrefab = DisplayPrefab;
            Survivor.displayNameToken = tokenPrefix + "NAME";
            Survivor.descriptionToken = tokenPrefix + "DESC";
            Survivor.outroFlavorToken = tokenPrefix + "OUTRO";
            Survivor.mainEndingEscapeFailureFlavorToken = tokenPrefix + "FAIL";
            // Shares the body colour parsed earlier.
            Survivor.primaryColor = c;
            Survivor.desiredSortPosition = s.sortPosition;

            // Everything reaches the pack only here, at the very end of Build.
            Pack.bodyPrefabs.Add(new[] { BodyPrefab });
            Pack.survivorDefs.Add(new[] { Survivor });
            Pack.skillDefs.Add(SkillDefs.Values.ToArray());
            Pack.skillFamilies.Add(families.ToArray());
            // Distinct because several skill rows may name the same state type.
            Pack.entityStateTypes.Add(stateTypes.Distinct().ToArray());

            // The state count is the same distinct count sent to the pack.
            Plugin.Log.LogInfo("Copy X built: " + SkillDefs.Count + " skills, " + stateTypes.Distinct().Count() + " states");
        }

        // ---------------------------------------------------------------

        /// <summary>An image from the plugin folder, or null when it is not there.</summary>
        public static Texture2D LoadPluginTexture(string rel)
        {
            // Same lookup as SkillIcon, but with no prefix handling and no fallback icon.
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Content).Assembly.Location), rel);
            if (!System.IO.File.Exists(path)) return null;
            var t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            ImageConversion.LoadImage(t, System.IO.File.ReadAllBytes(path));
            t.wrapMode = TextureWrapMode.Clamp;
            return t;
        }

        // the first unlit shader the game has, looked up once
        static Shader unlitShader;
        static bool unlitLooked;

        public static Material UnlitMaterial(Texture tex, Color color)
        {
            // The flag makes the shader search run once even when it finds nothing, leaving
            // unlitShader null.
            if (!unlitLooked)
            {
                unlitLooked = true;
                // The three shader names are tried in order and the first found is kept.
                unlitShader = Shader.Find("Sprites/Default")
                              ?? Shader.Find("Legacy Shaders/Particles/Alpha Blended")
                              ?? Shader.Find("UI/Default");
                Plugin.Log.LogInfo("effect shader: " + (unlitShader ? unlitShader.name : "none, using the game's standard one"));
            }
            // With no unlit shader found, the HGStandard material from MakeMaterial is used
            // instead.
            Material m = unlitShader ? new Material(unlitShader) : MakeMaterial(tex);
            m.mainTexture = tex;
            m.color = color;
            // Particle-style shaders read their tint from _TintColor rather than the main colour.
            if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", color);
            // 3100 sorts after Unity's default transparent queue of 3000, so these draw after
            // ordinary transparent objects.
            m.renderQueue = 3100;
            return m;
        }

        public static Material MakeMaterial(Texture tex)
        {
            // Every material made here uses the game's HGStandard shader with fixed low smoothness
            // and specular.
            var m = new Material(Load<Shader>("RoR2/Base/Shaders/HGStandard.shader"));
            m.mainTexture = tex;
            m.SetColor("_Color", Color.white);
            m.SetFloat("_Smoothness", 0.1f);
            m.SetFloat("_SpecularStrength", 0.15f);
            // A cull mode of 0 is Unity's CullMode.Off, so back faces are drawn.
            m.SetFloat("_Cull", 0f); // double sided
            return m;
        }

        static void DressModel(GameObject model, bool display)
        {
            // the skin controller copied from the commando would put the commando's meshes back
            var skin = model.GetComponent<ModelSkinController>();
            // Removed at once rather than at the end of the frame, before the model is rebuilt
            // below.
            if (skin) UnityEngine.Object.DestroyImmediate(skin);

            // every mesh renderer under the model is hidden, nested ones too
            foreach (var r in model.GetComponentsInChildren<Renderer>(true))
            {
                // Only mesh renderers are hidden; particle, trail and other renderer types stay
                // on.
                if (r is SkinnedMeshRenderer || r is MeshRenderer)
                {
                    r.enabled = false;
                    r.gameObject.SetActive(false);
                }
            }

            // The DiVE model is placed at the model root, turned and scaled by the plugin's config
            // values.
            GameObject dive = UnityEngine.Object.Instantiate(DiveAssets.ModelPrefab, model.transform);
            dive.name = "CopyXDiVE";
            dive.transform.localPosition = Vector3.zero;
            dive.transform.localRotation = Quaternion.Euler(0f, Plugin.ModelYaw.Value, 0f);
            dive.transform.localScale = Vector3.one * Plugin.ModelScale.Value;

            Texture2D atlas;
            // When the atlas is missing, atlas stays null and the material gets no texture.
            DiveAssets.Textures.TryGetValue("ch_035_000", out atlas);
            Material mat = MakeMaterial(atlas);

            var infos = new List<CharacterModel.RendererInfo>();
            SkinnedMeshRenderer body = null;
            // Every skinned renderer of the DiVE model, inactive ones too, is switched on and
            // listed for the CharacterModel.
            foreach (var smr in dive.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                // One copy of the material per submesh, at least one, e.g. a mesh with three
                // submeshes gets three.
                smr.sharedMaterials = Enumerable.Repeat(mat, Math.Max(1, smr.sharedMesh ? smr.sharedMesh.subMeshCount : 1)).ToArray();
                // Bounds keep updating even when off screen, so the animated mesh is not culled by
                // stale bounds.
                smr.updateWhenOffscreen = true;
                smr.enabled = true;
                smr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                infos.Add(new CharacterModel.RendererInfo
                {
                    renderer = smr,
                    defaultMaterial = mat,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false
                });
                // The renderer with this exact name becomes the main skinned renderer; if none
                // matches, the copied one stays.
                if (smr.name == "Unchange_BodyMesh_m") body = smr;
            }

            // the renderer SeraphModel attaches to the model, when there is one
            var seraph = SeraphModel.Attach(dive.transform);
            // Attach may return null, in which case no extra renderer is listed.
            if (seraph)
            {
                infos.Add(new CharacterModel.RendererInfo
                {
                    renderer = seraph,
                    defaultMaterial = seraph.sharedMaterial,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false
                });
            }

            var cm = model.GetComponent<CharacterModel>();
            if (cm)
            {
                // The DiVE renderers replace the Commando's list, so the CharacterModel works on
                // the new meshes.
                cm.baseRendererInfos = infos.ToArray();
                if (body) cm.mainSkinnedMeshRenderer = body;
            }

            // The flag tells CopyXVisual whether this copy is the character-select display or the
            // gameplay body.
            dive.AddComponent<CopyXVisual>().displayMode = display;
        }
    }
}
