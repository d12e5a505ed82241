// Stand-in for Risk of Rain 2's own assets, served through Addressables by key: the Commando body
// and display, the Lemurian body (a monster for the tests to fight), the Mage projectiles and the
// firebolt ghost, the effects the plug-in names, the HGStandard shader and three materials. Each is
// a plain prefab with the components the game's would have, kept under an inactive holder as
// prefabs are.
using System;
using System.Linq;
using EntityStates;
using KinematicCharacterController;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    public static class GameAssets
    {
        // Bodies' own capsules are on a layer that no attack or cast looks at.
        const int BodyLayer = 8;
        static GameObject holder;

        public static void Register()
        {
            Addressables.Register(StandInGame.CommandoBodyKey, () => Body("CommandoBody", "COMMANDO_BODY_NAME", TeamIndex.None, 110f, 33f, 12f));
            Addressables.Register(StandInGame.CommandoDisplayKey, Display);
            Addressables.Register(StandInGame.LemurianBodyKey, () => Body("LemurianBody", "LEMURIAN_BODY_NAME", TeamIndex.Monster, 480f, 144f, 11f));
            Addressables.Register("RoR2/Base/Mage/MageFireboltGhost.prefab", FireboltGhost);
            Addressables.Register("RoR2/Base/Mage/MageFireboltBasic.prefab", () => Projectile("MageFireboltBasic", 0f, true));
            Addressables.Register("RoR2/Base/Mage/MageLightningboltBasic.prefab", () => Projectile("MageLightningboltBasic", 0f, true));
            Addressables.Register("RoR2/Base/Mage/MageIceBombProjectile.prefab", () => Projectile("MageIceBombProjectile", 2f, false));
            Addressables.Register("RoR2/Base/Mage/MageLightningBombProjectile.prefab", () => Projectile("MageLightningBombProjectile", 6f, false));
            foreach (var key in new[]
            {
                "RoR2/Base/Commando/HitsparkCommando.prefab", "RoR2/Base/Commando/TracerCommandoDefault.prefab",
                "RoR2/Base/Commando/MuzzleflashFMJ.prefab", "RoR2/Base/Common/VFX/CharacterLandImpact.prefab",
                "RoR2/Base/Lightning/LightningStrikeImpact.prefab",
            })
                Addressables.Register(key, () => Prefab(NameOf(key)));
            Addressables.Register("RoR2/Base/Shaders/HGStandard.shader", () => HGStandard);
            // Each of these materials uses Sprites/Default and has only a name; the game's
            // materials are built on its own shaders and textures.
            foreach (var key in new[] { "RoR2/Base/Bell/matBellBuffBeam.mat", "RoR2/Base/Common/VFX/matJellyfishLightningSphere.mat", "RoR2/Base/Loader/matLightningLongYellow.mat" })
                Addressables.Register(key, () => new Material(Shader.Find("Sprites/Default")) { name = NameOf(key) });
        }

        /// <summary>
        /// A bare shader object that carries only a name and a list of property names; the game's
        /// HGStandard is a compiled shader, so nothing drawn with it here looks or renders as it
        /// does in the game.
        /// </summary>
        static readonly Shader HGStandard = new Shader
        {
            name = "Hopoo Games/Deferred/Standard",
            properties = new[] { "_MainTex", "_Color", "_EmColor", "_EmPower", "_Smoothness", "_SpecularStrength", "_Cull" },
        };

        static string NameOf(string key) => System.IO.Path.GetFileNameWithoutExtension(key);

        static GameObject Prefab(string name, params Type[] components)
        {
            if (!holder)
            {
                holder = new GameObject("GamePrefabs");
                holder.SetActive(false);
            }
            // Parented first, so that no component wakes in the prefab.
            var go = new GameObject(name);
            go.transform.SetParent(holder.transform, false);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(T));
            go.transform.SetParent(parent.transform, false);
            return go.GetComponent<T>();
        }

        // A small box mesh for the stand-in models.
        static Mesh Box(string name)
        {
            var mesh = new Mesh { name = name };
            mesh.SetVertices(new[] { -1, 1 }.SelectMany(x => new[] { 0, 2 }.SelectMany(y => new[] { -1, 1 }.Select(z => new Vector3(x * 0.3f, y * 0.9f, z * 0.2f)))).ToList());
            mesh.SetTriangles(new[] { 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5, 0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3 }.ToList(), 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        // The model: its renderer, a muzzle and the hurt box for the given health.
        static Transform Model(GameObject parent, string name, HealthComponent health)
        {
            var model = Child<CharacterModel>(parent, name);
            model.gameObject.AddComponent<ModelSkinController>();
            model.gameObject.AddComponent<Animator>();
            var mesh = Child<SkinnedMeshRenderer>(model.gameObject, name + "Mesh");
            mesh.sharedMesh = Box(name + "Mesh");
            mesh.sharedMaterials = new[] { new Material(HGStandard) { name = "mat" + name } };
            model.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = mesh, defaultMaterial = mesh.sharedMaterial } };
            model.mainSkinnedMeshRenderer = mesh;
            var muzzle = new GameObject("MuzzleRight").transform;
            muzzle.SetParent(model.transform, false);
            muzzle.localPosition = new Vector3(0.3f, 1.2f, 0.4f);
            model.gameObject.AddComponent<ChildLocator>().transformPairs = new[] { new ChildLocator.NameTransformPair { name = "MuzzleRight", transform = muzzle } };
            if (health)
            {
                // At the body's middle, where attacks aim.
                var box = Child<CapsuleCollider>(model.gameObject, "HurtBox");
                box.gameObject.layer = LayerIndex.entityPrecise.intVal;
                box.transform.localPosition = new Vector3(0f, 0.91f, 0f);
                box.height = 1.8f;
                box.isTrigger = true;
                box.gameObject.AddComponent<HurtBox>().healthComponent = health;
            }
            return model.transform;
        }

        // A body: capsule, motor, input bank, health, team, skills, its Body and Weapon machines and its model.
        static GameObject Body(string name, string token, TeamIndex team, float health, float levelHealth, float damage)
        {
            var go = Prefab(name, typeof(NetworkIdentity), typeof(CharacterBody), typeof(TeamComponent), typeof(HealthComponent),
                typeof(InputBankTest), typeof(CharacterDirection), typeof(CapsuleCollider), typeof(KinematicCharacterMotor), typeof(CharacterMotor),
                typeof(SkillLocator), typeof(CharacterDeathBehavior), typeof(ModelLocator));
            go.layer = BodyLayer;
            var body = go.GetComponent<CharacterBody>();
            body.baseNameToken = token;
            body.baseMaxHealth = health;
            body.levelMaxHealth = levelHealth;
            body.baseDamage = damage;
            body.levelDamage = damage * 0.2f;
            go.GetComponent<TeamComponent>().teamIndex = team;
            var capsule = go.GetComponent<CapsuleCollider>();
            capsule.height = 1.82f;
            go.GetComponent<CharacterMotor>().capsuleCollider = capsule;

            var bodyMachine = go.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.initialStateType = bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weapon = go.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            weapon.initialStateType = weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));
            go.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weapon };
            var death = go.GetComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.idleStateMachine = new[] { weapon };

            var skills = go.GetComponent<SkillLocator>();
            GenericSkill Slot(string slot, string machine)
            {
                var def = ScriptableObject.CreateInstance<SkillDef>();
                def.name = def.skillName = name + slot;
                def.activationState = new SerializableEntityStateType(typeof(Idle));
                def.activationStateMachineName = machine;
                var family = ScriptableObject.CreateInstance<SkillFamily>();
                family.name = name + slot + "Family";
                family.variants = new[] { new SkillFamily.Variant { skillDef = def } };
                var skill = go.AddComponent<GenericSkill>();
                skill.skillName = slot;
                skill._skillFamily = family;
                return skill;
            }
            skills.primary = Slot("Primary", "Weapon");
            skills.secondary = Slot("Secondary", "Weapon");
            skills.utility = Slot("Utility", "Body");
            skills.special = Slot("Special", "Body");
            skills.passiveSkill.enabled = true;

            var modelBase = new GameObject("ModelBase");
            modelBase.transform.SetParent(go.transform, false);
            modelBase.transform.localPosition = Vector3.down * 0.91f;
            go.GetComponent<ModelLocator>().modelTransform = Model(modelBase, "mdl" + name.Replace("Body", ""), go.GetComponent<HealthComponent>());
            return go;
        }

        static GameObject Display()
        {
            var go = Prefab("CommandoDisplay");
            Model(go, "mdlCommando", null);
            return go;
        }

        static GameObject FireboltGhost()
        {
            var go = Prefab("MageFireboltGhost", typeof(MeshRenderer), typeof(ParticleSystem), typeof(Light));
            go.GetComponent<MeshRenderer>().sharedMaterial = new Material(HGStandard) { name = "matMageFirebolt" };
            Child<TrailRenderer>(go, "Trail").widthMultiplier = 0.5f;
            return go;
        }

        // A Mage projectile: straight flight, damage, and an explosion for the bombs.
        static GameObject Projectile(string name, float blastRadius, bool firebolt)
        {
            var go = Prefab(name, typeof(NetworkIdentity), typeof(ProjectileController), typeof(ProjectileSimple), typeof(ProjectileDamage));
            var controller = go.GetComponent<ProjectileController>();
            controller.ghostPrefabAddress = new AssetReferenceT<GameObject>(firebolt ? "RoR2/Base/Mage/MageFireboltGhost.prefab" : "");
            if (!firebolt) controller.ghostPrefab = Prefab(name + "Ghost", typeof(MeshRenderer), typeof(Light));
            var simple = go.GetComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = firebolt ? 80f : 40f;
            simple.lifetime = 4f;
            if (blastRadius > 0f) go.AddComponent<ProjectileExplosion>().blastRadius = blastRadius;
            else go.AddComponent<ProjectileSingleTargetImpact>();
            return go;
        }
    }
}
