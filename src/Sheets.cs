/*
 * Holds the mod's tuning and asset data as static tables, with one row class per sheet and one
 * array per table, all filled in when the type initializes. Rows link to each other only through
 * matching strings. An Attacks row names a Skills id in skill, a Skills row names a DiveSources id
 * in icon, and an Animations row names a DiveSources id in source. The arrays are static readonly,
 * which stops an array from being replaced, but every field is public and writable, so elements
 * and their fields can still be changed. No initializer reads another table, so their textual
 * order does not matter.
 */
namespace CopyXSurvivor {
    // Everything from the spreadsheet.
    public static class Sheets {
        /// <summary>
        /// One row per survivor, and the Survivor table holds a single row. color is a "#RRGGBB"
        /// string. portraitSource holds "portrait", the id of a DiveSources row, and that row names
        /// the bundle and asset.
        /// </summary>
        public sealed class SurvivorRow {
            public string id; public string name; public string bodyName;
            /// <summary>
            /// Base and level stats come in pairs: baseHealth 110 with levelHealth 33, and
            /// baseDamage 12 with levelDamage 2.4. The level value is 30% of the base for health
            /// (33 / 110) and 20% for damage (2.4 / 12).
            /// </summary>
            public float baseHealth; public float levelHealth; public float baseRegen; public float baseArmor;
            public float baseDamage; public float levelDamage; public float baseMoveSpeed;
            /// <summary>
            /// baseJumpCount is stored as a float like the other numbers, though its one value, 1,
            /// is whole. sortPosition 100.5 is fractional.
            /// </summary>
            public float baseJumpCount; public float sortPosition;
            public string color; public string portraitSource; public string blurb;
        }

        /// <summary>
        /// One row per skill, keyed by id. slot is primary, secondary, utility or special, and form
        /// groups the rows. The four "base" rows fill all four slots, the two "seraph" rows fill
        /// only primary and secondary, and the single "etank" row sits on special. icon is a
        /// DiveSources id, while iconFile is a path under Icons/, or "-" when the row has none
        /// (Copy Buster).
        /// </summary>
        public sealed class SkillsRow {
            public string id; public string slot; public string name; public string desc;
            /// <summary>
            /// stateMachine is "Weapon" for the shooting skills and "Body" for Hunter Dash, Seraph
            /// Ascension and E-Tank. cooldown is in seconds, as the descriptions confirm: 18 for
            /// Seraph Ascension and 2.5 for Light Rain. stocks is a float, and Hunter Dash is the
            /// only row with 2.
            /// </summary>
            public string state; public string stateMachine; public float cooldown; public float stocks;
            /// <summary>
            /// interrupt holds a priority name as a string: "Any", "Skill", "PrioritySkill" or
            /// "Frozen". mustKeyPress is false only on the two rapid-fire primaries, Copy Buster
            /// and Light Orbs. isCombatSkill is false only on E-Tank.
            /// </summary>
            public string interrupt; public bool mustKeyPress; public bool isCombatSkill;
            public string icon; public string form;
            /// <summary>
            /// desc carries the game's &lt;style=...&gt; rich-text tags for the skill tooltip,
            /// while overview is a short plain sentence.
            /// </summary>
            public string iconFile; public bool showInSelect; public string overview;
        }

        /// <summary>
        /// One row per look. The three charge_ ids are the same strings as the ids of the charge
        /// rows in Attacks and Sounds, so one element key reaches all three tables. badge is a path
        /// under Icons/, or "-" for the base look, which has none. glow is "#RRGGBB".
        /// </summary>
        public sealed class ColorsRow {
            public string id; public string texture; public string when; public string glow; public string badge;
        }

        /// <summary>
        /// One row per source of hits. skill names a Skills id, and kind is either "projectile" or
        /// "blast". The blast rows (beam, dash) give radius as an area. The charge and orb
        /// projectile rows carry radius 0.
        /// </summary>
        public sealed class AttacksRow {
            public string id; public string skill; public string kind;
            /// <summary>
            /// damageCoef is a multiple of damage shown as a percentage in the skill text: 0.8
            /// reads as 80%, 2.5 as 250%, 4 as 400% and 3 as 300%. The three charge rows hold 15,
            /// equal to Charge.maxCoef. For the orb row, interval 0.45 gives 1 / 0.45, about 2.2
            /// per second, which the Light Orbs text rounds to "about twice a second".
            /// </summary>
            public float damageCoef; public float procCoef; public float interval; public float force; public float radius;
            /// <summary>
            /// projectile is "-" for blasts, a game prefab path, or "copyx:BusterShot". In that
            /// last form, the part after the colon is the id of the Projectiles row and the prefix
            /// is the Survivor id. effect uses "-" the same way, and only the orb row has none.
            /// </summary>
            public string damageType; public string projectile; public string effect; public string sound;
        }

        /// <summary>
        /// baseProjectile names a game prefab path. coreColor and glowColor are "#RRGGBB" strings.
        /// In the only row, speed 120 times lifetime 1.6 comes to 192, the travel distance if the
        /// speed holds for the whole lifetime.
        /// </summary>
        public sealed class ProjectilesRow {
            public string id; public string baseProjectile; public float speed; public float lifetime;
            public string coreColor; public string glowColor; public float size; public float light; public float trailTime;
        }

        /// <summary>
        /// Holds the charge curve for the row whose id matches the ElementalCharge skill. minCoef 2
        /// and maxCoef 15 are the 200% and 1500% in that skill's text, a 7.5-fold spread between
        /// the weakest and strongest shot, reached over maxSeconds 5. levelSeconds and shotSizes
        /// are comma-separated lists kept as single strings, so a reader has to split them on
        /// commas.
        /// </summary>
        public sealed class ChargeRow {
            public string id; public float minCoef; public float maxCoef; public float maxSeconds; public string levelSeconds;
            /// <summary>
            /// orbMinSize 0.15 and orbMaxSize 0.9 bound a size range six times wide. shotSizes
            /// holds five entries climbing from 1 to 3.5, independent of the three levelSeconds
            /// marks.
            /// </summary>
            public float orbMinSize; public float orbMaxSize; public float lightRange; public string shotSizes;
        }

        /// <summary>
        /// One row per sound event. cue names an entry in the bank, and when says in words when it
        /// plays. volume runs from 0.55 to 1 across the table. chance is 1 on every row except
        /// dash_voice at 0.5. cooldown is 0 on 14 of the 24 rows, and the longest are pinch_voice
        /// at 20 and hurt_voice at 4.
        /// </summary>
        public sealed class SoundsRow {
            public string id; public string bank; public string cue; public string awbIndex;
            public string when; public float volume; public float chance; public float cooldown;
        }

        /// <summary>
        /// Each row names a bundle by its file name in bundleFile and an asset inside it.
        /// Skills.icon, Survivor.portraitSource and Animations.source refer to rows by id.
        /// Sounds.bank holds the bundleFile value itself instead.
        /// </summary>
        public sealed class DiveSourcesRow {
            public string id; public string bundleFile; public string asset; public string use;
        }

        /// <summary>
        /// source is a DiveSources id, either "male_buster" or "copyx_motion", and clip is a clip
        /// name inside that bundle. loop separates looping clips from one-shot ones. when is
        /// descriptive text, not a key any table matches on.
        /// </summary>
        public sealed class AnimationsRow {
            public string id; public string clip; public string source; public bool loop; public string when;
        }

        /// <summary>
        /// Two rows, "air" and "slide", that differ only in speed, duration and followGround. The
        /// slide is slower but lasts 0.14 longer, so speed times duration comes to 1.512 (3.6 ×
        /// 0.42) against 1.176 (4.2 × 0.28) for the air row. anim "dash" is the id of an Animations
        /// row. Damage for the dash lives in the "dash" Attacks row, not here.
        /// </summary>
        public sealed class DashRow {
            public string id; public float speed; public float duration; public bool followGround;
            /// <summary>
            /// wallRefresh is true on both rows, in line with the Hunter Dash text that dashing
            /// into a wall fully recharges it. wallCheckReach 0.9 is shorter than the 1.25 reach of
            /// the WallKick row in Movement.
            /// </summary>
            public string anim; public string surgeLine; public string surgeLight; public bool wallRefresh; public float wallCheckReach; public string shellMaterial;
        }

        /// <summary>
        /// A single WallKick row. slideFallSpeed is negative, -2.5, so its sign marks a downward
        /// speed. coyoteTime 0.2 and inputBuffer 0.18 are short timing windows of nearly the same
        /// size. maxWallTilt 0.6 and holdTowardDot 0.3 are fractions between 0 and 1.
        /// </summary>
        public sealed class MovementRow {
            public string id; public float reach; public float kickAway; public float kickUpMultiplier; public float slideFallSpeed; public float cooldown; public bool faceAway;
            public float coyoteTime; public float inputBuffer; public float maxWallTilt; public float slideFxInterval; public float holdTowardDot;
        }

        /// <summary>
        /// A single row whose id matches the ETank skill. healFraction 1 and invincibleSeconds 2
        /// are the full heal and the 2 seconds of invincibility in that skill's text. stateSeconds
        /// 1.4 is a separate, shorter length. flashColors and barColors pack "#RRGGBB" colours into
        /// one comma-separated string each, with two and four entries.
        /// </summary>
        public sealed class EtankRow {
            public string id; public float healFraction; public float invincibleSeconds; public float stateSeconds;
            public string flashColors; public float flashSeconds; public float flashAlpha; public string auraColor;
            public string icon; public string keyLabel; public bool defaultOnSpecial;
            /// <summary>
            /// barSegStart 186 to barSegEnd 944 spans 758 of barWidthPx 966, leaving 186 before the
            /// segments and 22 after. Split evenly over barSegments 32, that is about 23.7 per
            /// segment.
            /// </summary>
            public float barSegments; public string barColors; public float barHeight;
            public string barFull; public string barEmpty; public float barSegStart; public float barSegEnd; public float barWidthPx;
            public string pillarOuter; public string pillarInner; public float pillarHeight; public string pillarMaterial; public float barGap;
            /// <summary>
            /// fullAtDamage 5000 is the damage total for a full meter. Over barSegments 32 that is
            /// 156.25 damage per segment.
            /// </summary>
            public float fullAtDamage;
        }

        /// <summary>
        /// Rows hold only text: what a feature does, how it attaches to the game, and where it runs
        /// in multiplayer.
        /// </summary>
        public sealed class HooksRow {
            public string id; public string what; public string how; public string network;
        }

        /// <summary>
        /// blurb is a verbatim string, so each doubled quote inside it stands for one quote mark in
        /// the text.
        /// </summary>
        public static readonly SurvivorRow[] Survivor = new SurvivorRow[] { new SurvivorRow {
                id = "copyx", name = "Copy X", bodyName = "CopyXBody", baseHealth = 110f, levelHealth = 33f, baseRegen = 1f,
                baseArmor = 0f, baseDamage = 12f, levelDamage = 2.4f, baseMoveSpeed = 7.5f, baseJumpCount = 1f,
                sortPosition = 100.5f, color = @"#6FA8FF", portraitSource = @"portrait",
                blurb = @"Copy X is the final boss in Mega Man Zero, the ruler of Neo Arcadia, he's the copy of the legendary hero ""X"" and this fact is not known to the citizens of Neo Arcadia."
            } };

        /// <summary>
        /// Seven rows, two of them on the special slot: Seraph Ascension with form "base" and
        /// E-Tank with form "etank". The E-Tank text says it takes over that slot when the meter is
        /// full, and Etank.defaultOnSpecial is true.
        /// </summary>
        public static readonly SkillsRow[] Skills = new SkillsRow[] { new SkillsRow {
                id = "CopyBuster", slot = "primary", name = "Copy Buster", desc = @"Rapid-fire buster shots for <style=cIsDamage>80% damage</style>.",
                state = "FireBuster", stateMachine = "Weapon", cooldown = 0f, stocks = 1f, interrupt = "Any",
                mustKeyPress = false, isCombatSkill = true, icon = "burst", form = "base",
                iconFile = "-", showInSelect = true, overview = "Fire rapid buster shots."
            }, new SkillsRow {
                id = "ElementalCharge", slot = "secondary", name = "Elemental Charge Shot", desc = @"Hold to charge your buster for up to 5 seconds; power grows exponentially and the shot gets bigger, from <style=cIsDamage>200%</style> up to <style=cIsDamage>1500% damage</style>. Each shot cycles <style=cIsDamage>Fire</style> (ignite), <style=cIsUtility>Ice</style> (freeze) and <style=cIsDamage>Thunder</style> (shock).",
                state = "ChargeElemental", stateMachine = "Weapon", cooldown = 4f, stocks = 1f, interrupt = "Skill",
                mustKeyPress = true, isCombatSkill = true, icon = "showcase", form = "base",
                iconFile = "Icons/ElementalCharge.png", showInSelect = true, overview = "Hold to charge your buster."
            }, new SkillsRow {
                id = "HunterDash", slot = "utility", name = "Hunter Dash", desc = @"Surge forward in a crackle of energy, dealing <style=cIsDamage>300% damage</style> to every enemy in your path. In midair you <style=cIsUtility>dash</style>; on the ground you <style=cIsUtility>slide</style> low. Dashing into a wall <style=cIsUtility>fully recharges</style> Hunter Dash.",
                state = "HunterDash", stateMachine = "Body", cooldown = 3f, stocks = 2f, interrupt = "PrioritySkill",
                mustKeyPress = true, isCombatSkill = true, icon = "portrait", form = "base",
                iconFile = "Icons/HunterDash.png", showInSelect = true, overview = "Surge forward through enemies, dashing in midair or sliding on the ground."
            }, new SkillsRow {
                id = "SeraphAscension", slot = "special", name = "Seraph Ascension", desc = @"Become <style=cIsUtility>Seraph Copy X</style> for 8 seconds: <style=cIsUtility>fly</style> (hold Jump to rise), and your skills become <style=cIsDamage>Light Orbs</style> and <style=cIsDamage>Light Rain</style>. Cooldown 18s.",
                state = "StartSeraph", stateMachine = "Body", cooldown = 18f, stocks = 1f, interrupt = "Frozen",
                mustKeyPress = true, isCombatSkill = true, icon = "passive_icon", form = "base",
                iconFile = "Icons/SeraphAscension.png", showInSelect = true, overview = "Become Seraph Copy X."
            }, new SkillsRow {
                id = "LightOrbs", slot = "primary", name = "Light Orbs", desc = @"<style=cIsUtility>Seraph form.</style> Fire large orbs of light about twice a second; each bursts for <style=cIsDamage>250% damage</style>.",
                state = "FireLightOrb", stateMachine = "Weapon", cooldown = 0f, stocks = 1f, interrupt = "Any",
                mustKeyPress = false, isCombatSkill = true, icon = "passive_icon", form = "seraph",
                iconFile = "Icons/LightOrbs.png", showInSelect = true, overview = "Fire large orbs of light."
            }, new SkillsRow {
                id = "LightRain", slot = "secondary", name = "Light Rain", desc = @"<style=cIsUtility>Seraph form.</style> Call down beams of light on up to <style=cIsDamage>6</style> enemies ahead, each striking a 5m area for <style=cIsDamage>400% damage</style>. Cooldown 2.5s.",
                state = "LightRain", stateMachine = "Weapon", cooldown = 2.5f, stocks = 1f, interrupt = "Skill",
                mustKeyPress = true, isCombatSkill = true, icon = "passive_icon", form = "seraph",
                iconFile = "Icons/LightRain.png", showInSelect = true, overview = "Call down beams of light on the enemies ahead."
            }, new SkillsRow {
                id = "ETank", slot = "special", name = "E-Tank", desc = @"When the E-Tank meter is full (it fills as you deal damage), R uses it instead of Seraph Ascension: restore <style=cIsHealing>all your health</style> and become <style=cIsUtility>invincible</style> for 2 seconds.",
                state = "UseETank", stateMachine = "Body", cooldown = 0f, stocks = 1f, interrupt = "Frozen",
                mustKeyPress = true, isCombatSkill = false, icon = "portrait", form = "etank",
                iconFile = "Icons/etank.png", showInSelect = true, overview = "Fill the E-Tank by dealing damage, then use it to restore your health."
            } };

        /// <summary>
        /// Four rows, base first, then Fire, Ice and Thunder. That is the same order the
        /// ElementalCharge text gives for its cycle.
        /// </summary>
        public static readonly ColorsRow[] Colors = new ColorsRow[] { new ColorsRow { id = "base", texture = "ch_035_000", when = "start, and after the Seraph form ends", glow = "#FFE15A", badge = "-"
            }, new ColorsRow { id = "charge_fire", texture = "ch_035_002", when = "next charge shot is Fire", glow = "#FF6A2A", badge = "Icons/badge_fire.png"
            }, new ColorsRow { id = "charge_ice", texture = "ch_035_004", when = "next charge shot is Ice", glow = "#6FE3FF", badge = "Icons/badge_ice.png"
            }, new ColorsRow { id = "charge_thunder", texture = "ch_035_003", when = "next charge shot is Thunder", glow = "#8CFF5A", badge = "Icons/badge_thunder.png" } };

        /// <summary>
        /// The three charge rows share damageCoef 15, interval 0.4, force 600 and effect. They
        /// differ in damageType, projectile and sound, and charge_fire and charge_thunder share the
        /// sound Play_mage_m1_shoot. Their damageType names IgniteOnHit, Freeze2s and Shock5s line
        /// up with ignite, freeze and shock in the skill text.
        /// </summary>
        public static readonly AttacksRow[] Attacks = new AttacksRow[] { new AttacksRow {
                // This buster row is the only projectile row whose projectile is a "copyx:" id
                // instead of a game prefab path.
                id = "buster", skill = "CopyBuster", kind = "projectile", damageCoef = 0.8f, procCoef = 1f,
                interval = 0.2f, force = 100f, radius = 0.4f, damageType = "Generic", projectile = "copyx:BusterShot",
                effect = "RoR2/Base/Commando/HitsparkCommando.prefab", sound = "Play_commando_M1"
            }, new AttacksRow {
                id = "charge_fire", skill = "ElementalCharge", kind = "projectile", damageCoef = 15f, procCoef = 1f,
                interval = 0.4f, force = 600f, radius = 0f, damageType = "IgniteOnHit", projectile = "RoR2/Base/Mage/MageFireboltBasic.prefab",
                effect = "RoR2/Base/Commando/MuzzleflashFMJ.prefab", sound = "Play_mage_m1_shoot"
            }, new AttacksRow {
                id = "charge_ice", skill = "ElementalCharge", kind = "projectile", damageCoef = 15f, procCoef = 1f,
                interval = 0.4f, force = 600f, radius = 0f, damageType = "Freeze2s", projectile = "RoR2/Base/Mage/MageIceBombProjectile.prefab",
                effect = "RoR2/Base/Commando/MuzzleflashFMJ.prefab", sound = "Play_mage_m2_iceSpear_shoot"
            }, new AttacksRow {
                id = "charge_thunder", skill = "ElementalCharge", kind = "projectile", damageCoef = 15f, procCoef = 1f,
                interval = 0.4f, force = 600f, radius = 0f, damageType = "Shock5s", projectile = "RoR2/Base/Mage/MageLightningboltBasic.prefab",
                effect = "RoR2/Base/Commando/MuzzleflashFMJ.prefab", sound = "Play_mage_m1_shoot"
            }, new AttacksRow {
                id = "orb", skill = "LightOrbs", kind = "projectile", damageCoef = 2.5f, procCoef = 1f,
                interval = 0.45f, force = 300f, radius = 0f, damageType = "Generic", projectile = "RoR2/Base/Mage/MageLightningBombProjectile.prefab",
                effect = "-", sound = "Play_mage_m2_shoot"
            }, new AttacksRow {
                id = "beam", skill = "LightRain", kind = "blast", damageCoef = 4f, procCoef = 1f,
                interval = 0.12f, force = 800f, radius = 5f, damageType = "Generic", projectile = "-",
                effect = "RoR2/Base/Lightning/LightningStrikeImpact.prefab", sound = "Play_item_proc_lightningOnKill"
            }, new AttacksRow {
                id = "dash", skill = "HunterDash", kind = "blast", damageCoef = 3f, procCoef = 1f, interval = 0f,
                force = 1200f, radius = 2.4f, damageType = "Generic", projectile = "-",
                effect = "RoR2/Base/Commando/HitsparkCommando.prefab", sound = "Play_loader_m1_impact"
            } };

        public static readonly ChargeRow[] Charge = new ChargeRow[] { new ChargeRow {
                // The levelSeconds marks 1.5, 3.5 and 5 split the 5-second hold into spans of 1.5,
                // 2 and 1.5. The last mark equals maxSeconds.
                id = "ElementalCharge", minCoef = 2f, maxCoef = 15f, maxSeconds = 5f, levelSeconds = "1.5,3.5,5",
                orbMinSize = 0.15f, orbMaxSize = 0.9f, lightRange = 6f, shotSizes = "1,1.5,2,2.75,3.5"
            } };

        /// <summary>
        /// Only BusterShot is listed, reached as copyx:BusterShot from the buster attack. Its
        /// baseProjectile is the same prefab path the charge_fire attack fires.
        /// </summary>
        public static readonly ProjectilesRow[] Projectiles = new ProjectilesRow[] { new ProjectilesRow {
                id = "BusterShot", baseProjectile = "RoR2/Base/Mage/MageFireboltBasic.prefab", speed = 120f, lifetime = 1.6f,
                coreColor = @"#FFFFF0", glowColor = @"#FFD21E", size = 0.42f, light = 4f, trailTime = 0.09f
            } };

        /// <summary>
        /// Each bank is the bundleFile of a row in DiveSources: snd_voice, snd_skills or
        /// snd_moves. awbIndex is a string because rain_voice, rain_sound and etank_voice list two
        /// comma-separated entries.
        /// </summary>
        public static readonly SoundsRow[] Sounds = new SoundsRow[] { new SoundsRow {
                // Rows sharing a when text play together: spawn_voice with spawn_teleport,
                // dash_sound with dash_voice, the two seraph rows, and the two rain rows. Every
                // *_voice row uses the snd_voice bank. charge_fire, charge_ice and charge_thunder
                // reuse the ids of the matching Colors and Attacks rows.
                id = "spawn_voice", bank = "32c698b761a3d1da8c25ba55df30f6b3", cue = "v_ch035_start01", awbIndex = "4", when = "drops into a stage",
                volume = 1f, chance = 1f, cooldown = 0f
            }, new SoundsRow {
                id = "spawn_teleport", bank = "289164b629be7aacd8e2b013dbb6cdf8", cue = "ch035_teleport_in", awbIndex = "8", when = "drops into a stage",
                volume = 0.8f, chance = 1f, cooldown = 0f
            }, new SoundsRow {
                id = "buster_shot", bank = "6c2cc1b8bfc8fc28fecc7517b9b83bd4", cue = "ch035_shot_01", awbIndex = "4", when = "each Copy Buster shot",
                volume = 0.55f, chance = 1f, cooldown = 0.05f
            }, new SoundsRow {
                id = "charge_loop", bank = "6c2cc1b8bfc8fc28fecc7517b9b83bd4", cue = "ch035_charge_lp", awbIndex = "15", when = "while charging the Elemental Charge Shot",
                volume = 0.6f, chance = 1f, cooldown = 0f
            }, new SoundsRow {
                id = "charge_max", bank = "6c2cc1b8bfc8fc28fecc7517b9b83bd4", cue = "ch035_chargemax", awbIndex = "16", when = "charge shot reaches full charge",
                volume = 0.8f, chance = 1f, cooldown = 0f
            }, new SoundsRow {
                id = "charge_voice", bank = "32c698b761a3d1da8c25ba55df30f6b3", cue = "v_ch035_skill02", awbIndex = "1", when = "releasing a charge shot",
                volume = 1f, chance = 1f, cooldown = 1f
            }, new SoundsRow {
                id = "charge_fire", bank = "6c2cc1b8bfc8fc28fecc7517b9b83bd4", cue = "ch035_shot_03_f", awbIndex = "11", when = "Fire charge shot",
                volume = 0.85f, chance = 1f, cooldown = 0f
            }, new SoundsRow {
                id = "charge_ice", bank = "6c2cc1b8bfc8fc28fecc7517b9b83bd4", cue = "ch035_shot_03_i", awbIndex = "12", when = "Ice charge shot",
                volume = 0.85f, chance = 1f, cooldown = 0f
            }, new SoundsRow {
                id = "charge_thunder", bank = "6c2cc1b8bfc8fc28fecc7517b9b83bd4", cue = "ch035_shot_03_t", awbIndex = "10", when = "Thunder charge shot",
                volume = 0.85f, chance = 1f, cooldown = 0f
            }, new SoundsRow {
                id = "dash_sound", bank = "289164b629be7aacd8e2b013dbb6cdf8", cue = "ch035_dash", awbIndex = "5", when = "Hunter Dash",
                volume = 0.8f, chance = 1f, cooldown = 0f
            }, new SoundsRow {
                id = "dash_voice", bank = "32c698b761a3d1da8c25ba55df30f6b3", cue = "v_ch035_attack01", awbIndex = "8", when = "Hunter Dash",
                volume = 1f, chance = 0.5f, cooldown = 1.5f
            }, new SoundsRow {
                id = "seraph_voice", bank = "32c698b761a3d1da8c25ba55df30f6b3", cue = "v_ch035_skill03", awbIndex = "5", when = "Seraph Ascension",
                volume = 1f, chance = 1f, cooldown = 0f
            }, new SoundsRow {
                id = "seraph_sound", bank = "6c2cc1b8bfc8fc28fecc7517b9b83bd4", cue = "ch035_exlight_start", awbIndex = "1", when = "Seraph Ascension",
                volume = 0.9f, chance = 1f, cooldown = 0f
            }, new SoundsRow {
                id = "orb_shot", bank = "6c2cc1b8bfc8fc28fecc7517b9b83bd4", cue = "ch035_shot_02", awbIndex = "5", when = "Light Orbs shot",
                volume = 0.7f, chance = 1f, cooldown = 0.1f
            }, new SoundsRow {
                id = "rain_voice", bank = "32c698b761a3d1da8c25ba55df30f6b3", cue = "v_ch035_skill01", awbIndex = "6,8", when = "Light Rain",
                volume = 1f, chance = 1f, cooldown = 1f
            }, new SoundsRow {
                id = "rain_sound", bank = "6c2cc1b8bfc8fc28fecc7517b9b83bd4", cue = "ch035_starstrike", awbIndex = "14,2", when = "Light Rain",
                volume = 0.9f, chance = 1f, cooldown = 0f
            }, new SoundsRow {
                id = "etank_voice", bank = "32c698b761a3d1da8c25ba55df30f6b3", cue = "v_ch035_unique01", awbIndex = "4,7", when = "using the E-Tank",
                volume = 1f, chance = 1f, cooldown = 0f
            }, new SoundsRow {
                id = "wallkick_sound", bank = "289164b629be7aacd8e2b013dbb6cdf8", cue = "ch035_kabekeri", awbIndex = "3", when = "wall kick",
                volume = 0.8f, chance = 1f, cooldown = 0f
            }, new SoundsRow {
                id = "wallgrab_sound", bank = "289164b629be7aacd8e2b013dbb6cdf8", cue = "ch035_kabepeta", awbIndex = "4", when = "grabbing a wall",
                volume = 0.7f, chance = 1f, cooldown = 0.6f
            }, new SoundsRow {
                id = "jump_sound", bank = "289164b629be7aacd8e2b013dbb6cdf8", cue = "ch035_jump", awbIndex = "1", when = "jumping",
                volume = 0.6f, chance = 1f, cooldown = 0.1f
            }, new SoundsRow {
                id = "land_sound", bank = "289164b629be7aacd8e2b013dbb6cdf8", cue = "ch035_chakuchi", awbIndex = "2", when = "landing",
                volume = 0.6f, chance = 1f, cooldown = 0.2f
            }, new SoundsRow {
                id = "hurt_voice", bank = "32c698b761a3d1da8c25ba55df30f6b3", cue = "v_ch035_hurt01", awbIndex = "2", when = "taking a big hit",
                volume = 1f, chance = 1f, cooldown = 4f
            }, new SoundsRow {
                id = "pinch_voice", bank = "32c698b761a3d1da8c25ba55df30f6b3", cue = "v_ch035_pinch01", awbIndex = "2", when = "health drops low",
                volume = 1f, chance = 1f, cooldown = 20f
            }, new SoundsRow {
                id = "death_voice", bank = "32c698b761a3d1da8c25ba55df30f6b3", cue = "v_ch035_lose01", awbIndex = "3", when = "dying",
                volume = 1f, chance = 1f, cooldown = 0f
            } };

        /// <summary>
        /// Ten rows. Seven cover the model, animations and images, and three are the sound banks
        /// that Sounds names by bundleFile.
        /// </summary>
        public static readonly DiveSourcesRow[] DiveSources = new DiveSourcesRow[] { new DiveSourcesRow {
                // Only the model row gives a full asset path. The image and sound rows give a bare
                // asset name, and the two animation rows give "*".
                id = "model", bundleFile = "2096caa746641aee6cf07030418d1b46", asset = @"assets/main/art/newmodel/character/ch035_copyx (m)/ch035_000_u_s.prefab",
                use = @"body model; Unchange_* = normal form, Changed_* = Seraph form"
            }, new DiveSourcesRow {
                id = "male_buster", bundleFile = "813ab852e08a55f836ac5a30d516ba75", asset = "*",
                use = "movement and shooting animations"
            }, new DiveSourcesRow {
                id = "copyx_motion", bundleFile = "5073a1c52a38d35dd23fdefd8c109958", asset = "*",
                use = "Copy X's own skill and pose animations"
            }, new DiveSourcesRow {
                id = "portrait", bundleFile = "61ae74328e0b4b8961594726df49fde8", asset = "icon_ch_035_000",
                use = "survivor portrait and skill icons"
            }, new DiveSourcesRow {
                id = "passive_icon", bundleFile = "c64ae7ef8fa2421cab9b609ac0c516c5", asset = "icon_passive_035",
                use = "Seraph skill icons"
            }, new DiveSourcesRow {
                id = "showcase", bundleFile = "974be4caca11fe032d0aaf5e4bae9384", asset = "showcase_skill_035",
                use = "charge shot icon"
            }, new DiveSourcesRow {
                id = "burst", bundleFile = "76e692eb9290ffd3a682612381c40ce3", asset = "z8060",
                use = @"Copy Buster icon (DiVE's own burst art; the creator's picture is this same art)"
            }, new DiveSourcesRow {
                id = "snd_voice", bundleFile = "32c698b761a3d1da8c25ba55df30f6b3", asset = "VOICE_CH035_000",
                use = @"Copy X's voice lines (CRI sound bank, read and played at runtime)"
            }, new DiveSourcesRow {
                id = "snd_skills", bundleFile = "6c2cc1b8bfc8fc28fecc7517b9b83bd4", asset = "ch035 skill sounds",
                use = "buster, charge and Seraph sounds"
            }, new DiveSourcesRow {
                id = "snd_moves", bundleFile = "289164b629be7aacd8e2b013dbb6cdf8", asset = "CharaSE_CH035_000",
                use = "dash, wall kick, jump, landing, teleport sounds"
            } };

        /// <summary>
        /// Seventeen rows. The dash and slide rows point to the same clip, buster_dash_loop. The
        /// copyx_motion rows are seraph_hover, transform, select and etank, and every other row
        /// uses male_buster. Seven rows have loop false, most of them shooting, kick and transform
        /// one-shots.
        /// </summary>
        public static readonly AnimationsRow[] Animations = new AnimationsRow[] { new AnimationsRow {
                id = "idle", clip = "buster_stand_loop", source = "male_buster", loop = true, when = "grounded, still"
            }, new AnimationsRow {
                id = "run", clip = "buster_run_loop", source = "male_buster", loop = true, when = "grounded, moving"
            }, new AnimationsRow {
                id = "run_shoot", clip = "buster_run_atk_mid_loop", source = "male_buster", loop = true, when = "grounded, moving, firing"
            }, new AnimationsRow {
                id = "stand_shoot", clip = "buster_stand_atk_mid", source = "male_buster", loop = false, when = "grounded, still, firing"
            }, new AnimationsRow {
                id = "jump", clip = "buster_jump_loop", source = "male_buster", loop = true, when = "airborne, rising"
            }, new AnimationsRow {
                id = "fall", clip = "buster_fall_loop", source = "male_buster", loop = true, when = "airborne, falling"
            }, new AnimationsRow {
                id = "air_shoot", clip = "buster_jump_atk_mid", source = "male_buster", loop = false, when = "airborne, firing"
            }, new AnimationsRow {
                id = "dash", clip = "buster_dash_loop", source = "male_buster", loop = true, when = "HunterDash"
            }, new AnimationsRow {
                id = "charge_release", clip = "buster_stand_charge_atk", source = "male_buster", loop = false, when = "ElementalCharge release"
            }, new AnimationsRow {
                id = "seraph_hover", clip = "ch035_skill_02_loop", source = "copyx_motion", loop = true, when = "seraph form"
            }, new AnimationsRow {
                id = "transform", clip = "ch035_skill_02_start", source = "copyx_motion", loop = false, when = "SeraphTransform"
            }, new AnimationsRow {
                id = "select", clip = "ch035_ui_debut_loop", source = "copyx_motion", loop = true, when = "character select"
            }, new AnimationsRow {
                id = "wallslide", clip = "buster_wallgrab_loop", source = "male_buster", loop = true, when = "sliding down a wall"
            }, new AnimationsRow {
                id = "walljump", clip = "buster_walljump_start", source = "male_buster", loop = false, when = "just kicked off a wall"
            }, new AnimationsRow {
                id = "wallslide_shoot", clip = "buster_wallgrab_atk_mid", source = "male_buster", loop = false, when = "shooting while sliding down a wall"
            }, new AnimationsRow {
                id = "slide", clip = "buster_dash_loop", source = "male_buster", loop = true, when = @"HunterDash on the ground (slide: his DiVE dash pose, leaning on one foot)"
            }, new AnimationsRow {
                id = "etank", clip = "ch035_dive_trigger_stand_start", source = "copyx_motion", loop = false, when = "using the E-Tank"
            } };

        public static readonly DashRow[] Dash = new DashRow[] { new DashRow {
                id = "air", speed = 4.2f, duration = 0.28f, followGround = false, anim = "dash",
                surgeLine = @"RoR2/Base/Loader/matLightningLongYellow.mat",
                surgeLight = @"#FFE14A",
                wallRefresh = true, wallCheckReach = 0.9f,
                shellMaterial = @"RoR2/Base/Common/VFX/matJellyfishLightningSphere.mat"
            }, new DashRow {
                id = "slide", speed = 3.6f, duration = 0.42f, followGround = true, anim = "dash",
                surgeLine = @"RoR2/Base/Loader/matLightningLongYellow.mat",
                surgeLight = @"#FFE14A",
                wallRefresh = true, wallCheckReach = 0.9f,
                shellMaterial = @"RoR2/Base/Common/VFX/matJellyfishLightningSphere.mat"
            } };

        public static readonly MovementRow[] Movement = new MovementRow[] { new MovementRow {
                id = "WallKick", reach = 1.25f, kickAway = 12f, kickUpMultiplier = 1.1f, slideFallSpeed = -2.5f,
                cooldown = 0.25f, faceAway = true,
                coyoteTime = 0.2f, inputBuffer = 0.18f, maxWallTilt = 0.6f, slideFxInterval = 0.12f,
                holdTowardDot = 0.3f
            } };

        public static readonly EtankRow[] Etank = new EtankRow[] { new EtankRow {
                // auraColor, pillarOuter and pillarInner are single colours. flashColors packs two
                // colours into one string, separated by a comma.
                id = "ETank", healFraction = 1f, invincibleSeconds = 2f, stateSeconds = 1.4f,
                flashColors = @"#FFFFFF,#2A3CFF",
                flashSeconds = 0.8f, flashAlpha = 0.35f, auraColor = @"#FFFFFF",
                icon = @"Icons/etank.png", keyLabel = "F", defaultOnSpecial = true,
                barSegments = 32f, barColors = @"#43E6FF,#5BFF8A,#FFE14A,#FF9A3A",
                barHeight = 230f, barFull = @"Icons/etank_bar_full.png", barEmpty = @"Icons/etank_bar_empty.png",
                barSegStart = 186f, barSegEnd = 944f, barWidthPx = 966f, pillarOuter = @"#1530FF", pillarInner = @"#FFFFFF", pillarHeight = 30f,
                pillarMaterial = @"RoR2/Base/Bell/matBellBuffBeam.mat", barGap = 14f, fullAtDamage = 5000f
            } };

        /// <summary>
        /// The network column says where each feature runs: "none" for language, divepath and
        /// testmode, and text about authority, the host or the local HUD for the rest. The divepath
        /// row lists its lookup sources in order, joined by "then".
        /// </summary>
        public static readonly HooksRow[] Hooks = new HooksRow[] { new HooksRow {
                id = "content", what = "register body, survivor, skills, states", how = "ContentManager.collectContentPackProviders", network = "cloned body gets its own NetworkIdentity assetId"
            }, new HooksRow {
                id = "language", what = "names and descriptions", how = "Harmony postfix on Language.GetLocalizedStringByToken", network = "none"
            }, new HooksRow {
                id = "visual", what = "show DiVE Copy X instead of Commando", how = "CopyXVisual on the model, Playables graph plays DiVE clips", network = "each client builds it locally"
            }, new HooksRow {
                id = "forms", what = "armored look always; Seraph model during the special", how = "CopyXVisual reads the Seraph state machine's state", network = "the Seraph state machine is networked"
            }, new HooksRow {
                id = "flight", what = "fly during Seraph", how = "SeraphTransform state: no gravity, Jump rises, sinks slowly otherwise", network = "runs where the body has authority"
            }, new HooksRow {
                id = "divepath", what = "find the player's DiVE folder", how = "env COPYX_DIVE_DIR, then %LOCALAPPDATA%/CopyXSurvivor/paths.cfg, then BepInEx config, then Steam libraries", network = "none"
            }, new HooksRow {
                id = "testmode", what = "Lorviro test checks", how = "LorviroTest writes pass/fail lines", network = "none"
            }, new HooksRow {
                id = "seraphmodel", what = "Seraph form model made for this mod", how = @"Seraph/seraph.obj + seraph.png beside the mod, shown by CopyXVisual during SeraphTransform; base look is the armored Changed_* parts", network = "each client shows it from the Seraph state"
            }, new HooksRow {
                id = "wallkick", what = "wall kick and wall slide", how = "WallKick component on the body: sphere casts for a wall, Jump kicks off it, holding into it slows the fall", network = "runs where the body has authority; the motor's movement is networked by the game"
            }, new HooksRow {
                id = "elementbadge", what = "next element badge on the M2 slot", how = "Harmony postfix on RoR2.UI.SkillIcon.LateUpdate adds a corner Image for Copy X's secondary", network = "local HUD only"
            }, new HooksRow {
                id = "etank", what = "E-Tank meter, fills from damage dealt; F (key item button) uses it", how = "GlobalEventManager.onClientDamageNotified fills an ETankMeter on the master; ETank state on the Body machine heals fully and grants brief invincibility; HUD meter and screen flash for the local player", network = "meter on the attacker's client; heal and invincibility applied where the server runs (solo and host)"
            } };
    }
}
