/*
 * Builds every game asset as an object in code: sprites, player resource definitions, blade and
 * gun configs, enemy actions and archetypes, animator controllers and impact sounds. Most fields
 * come from static helpers run in field initializers. Create names a new ScriptableObject and
 * applies its field pairs through Wire.Set in order; State builds a named clip with its events,
 * and Layer and Controller wrap those clips into an animator controller. The constructor fills the
 * four fields that read other instance fields, because C# field initializers cannot reference
 * instance fields. Scenes.Register makes the instance that the level builder reads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sytatia.Example
{
    /// <summary>
    /// The project's assets made in code with plain values: what the .asset, .controller, .anim,
    /// audio and sprite files would hold. One set lives as long as the game (Scenes.Register makes it),
    /// so both scenes share the same instances, as Unity shares loaded assets.
    /// </summary>
    public sealed class Assets
    {
        public readonly Sprite DefaultCrosshair = Named(new Sprite(), "crosshair_dot");
        public readonly Sprite InteractCrosshair = Named(new Sprite(), "crosshair_interact");
        public readonly Sprite BladeCrosshair = Named(new Sprite(), "crosshair_blades");
        public readonly Sprite Cell = Named(new Sprite(), "hud_cell");

        /// <summary>
        /// Each definition gets the lower-case id as stableId and the label as both asset name and
        /// displayName. Scenes binds HUD widgets to these same instances, so each one must stay a
        /// single shared object.
        /// </summary>
        public readonly PlayerResourceDefinition Health = Resource("health", "Health");
        public readonly PlayerResourceDefinition Dash = Resource("dash", "Dash");
        public readonly PlayerResourceDefinition Block = Resource("block", "Block");
        public readonly PlayerResourceDefinition Ammo = Resource("ammo", "Ammo");

        public readonly DualBladeScriptableObject Blades;
        /// <summary>
        /// Gun starts the clip full: the pistol holds 12 of 12 with 24 in reserve out of a maximum
        /// of 48, and the shotgun holds 6 of 6 with 12 of 24.
        /// </summary>
        public readonly GunScriptableObject Pistol = Gun(1, "Pistol", clip: 12, reserve: 24, maxReserve: 48);
        public readonly GunScriptableObject Shotgun = Gun(2, "Shotgun", clip: 6, reserve: 12, maxReserve: 24);

        /// <summary>
        /// Both barrels placed in Scenes share this one config, so any change to it reaches every
        /// explosion. Its sound array holds a single clip.
        /// </summary>
        public readonly ExplosionConfig Explosion = Create<ExplosionConfig>("Barrel Explosion",
            ("radius", 4f), ("maximumDamage", 50f), ("maximumImpulse", 10f),
            ("explosionSounds", new[] { Clip("explosion") }));

        public readonly VelocityImpactDamageConfig ThrownImpact = Create<VelocityImpactDamageConfig>("Thrown Impact",
            ("minimumImpactSpeed", 6f), ("fullDamageSpeed", 25f), ("damage", 30f), ("damageTakenOnImpact", 5f));

        /// <summary>
        /// The cast turns bit PlayerLayer into a mask: 1 &lt;&lt; 7 is 128, which selects only the
        /// player layer. animationStateName names the claw_swipe state that the Alien controller
        /// below defines.
        /// </summary>
        public readonly EnemyMeleeAttackConfig MeleeAttack = Create<EnemyMeleeAttackConfig>("Claw Swipe",
            ("stableId", "claw_swipe"), ("maximumRange", 1.8f), ("maximumStartAngle", 60f),
            ("cooldown", 1.5f), ("selectionPriority", 1), ("baseDamage", 10f), ("reach", 1.6f),
            ("radius", 0.5f), ("targetLayers", (LayerMask)(1 << Scenes.PlayerLayer)),
            ("animationStateName", "claw_swipe"));

        /// <summary>
        /// Created with no field pairs, so it keeps EnemyDefenseConfig's own defaults.
        /// DefenseAction and the brawler's EnemyDefense in Scenes both point at this instance.
        /// </summary>
        public readonly EnemyDefenseConfig Guard = Create<EnemyDefenseConfig>("Alien Guard");
        public readonly EnemyDefenseActionConfig DefenseAction;
        /// <summary>
        /// projectilePrefab is left unset here. Scenes.BuildLevel writes it on this shared
        /// instance, pointing it at the rock template of each level it builds.
        /// </summary>
        public readonly EnemyProjectileThrowConfig ThrowAction = Create<EnemyProjectileThrowConfig>("Rock Throw",
            ("stableId", "rock_throw"), ("minimumRange", 3f), ("maximumRange", 12f), ("maximumStartAngle", 30f),
            ("cooldown", 3f), ("launchSpeed", 12f), ("animationStateName", "throw"));

        public readonly EnemyArchetypeConfig Brawler;
        public readonly EnemyArchetypeConfig Thrower;
        /// <summary>
        /// Wire.Set returns the EnemyStatModifiers it was given, so the modifier is built and
        /// filled within one expression before Create stores it.
        /// </summary>
        public readonly AlienEvolutionTrait ThickHide = Create<AlienEvolutionTrait>("Thick Hide",
            ("stableId", "thick_hide"), ("statModifiers", Wire.Set(new EnemyStatModifiers(), "maximumHealthAdditive", 50f)));

        /// <summary>
        /// Slash gives all seven slash states the same length and event timings. The Glove layer
        /// starts at weight 0, while the default layer starts at 1.
        /// </summary>
        public readonly RuntimeAnimatorController Arms = Controller("Arms",
            Layer("Default Layer", 1f,
                State("empty_rest", 1f, true),
                State("equip_DualBlade", 0.5f, false, ("EndEquip", 0.25f)),
                State("ready_DualBlade", 0.5f, true),
                State("parry_DualBlade", 0.6f, false, ("StartParry", 0.02f), ("EndParry", 0.5f)),
                State("stow_DualBlade", 0.4f, false),
                Slash("right_slash_DualBlade"), Slash("left_slash_DualBlade"),
                Slash("up_right_slash_DualBlade"), Slash("up_left_slash_DualBlade"),
                Slash("down_right_slash_DualBlade"), Slash("down_left_slash_DualBlade"),
                Slash("down_slash_DualBlade")),
            Layer("Glove", 0f,
                State("empty_Glove", 1f, true),
                State("idle_Glove", 1f, true),
                State("attract_Glove", 0.5f, false),
                State("hold_Glove", 1f, true),
                State("hold_large_Glove", 1f, true),
                State("charge_blast_Glove", 1f, true),
                State("blast_Glove", 0.4f, false, ("EndBlast", 0.3f)),
                State("blast_projectile_Glove", 0.4f, false, ("EndBlast", 0.3f))));

        /// <summary>
        /// Apart from the looping default state, these state names are the animationStateName
        /// values of the claw, throw and guard configs above.
        /// </summary>
        public readonly RuntimeAnimatorController Alien = Controller("Alien",
            Layer("Base Layer", 1f,
                State("default", 1f, true),
                State("claw_swipe", 1.2f, false),
                State("throw", 0.8f, false),
                State("guard", 0.7f, false)));

        /// <summary>
        /// The combined Impact | Energy value is a key of its own, separate from the Impact and
        /// Energy keys. Scenes.BuildLevel makes one impact-system entry for each pair.
        /// </summary>
        public readonly Dictionary<DamageType, AudioClip> ImpactSounds = new Dictionary<DamageType, AudioClip>
        {
            [DamageType.Slash] = Clip("impact_slash"),
            [DamageType.Impact] = Clip("impact_heavy"),
            [DamageType.MinorImpact] = Clip("impact_minor"),
            [DamageType.Energy] = Clip("impact_energy"),
            [DamageType.Impact | DamageType.Energy] = Clip("impact_plasma"),
        };

        public Assets()
        {
            // The two feedback configs are built first because the blade configs below take them.
            // Dotted names such as blocked.audioClips are passed to Wire.Set exactly as written.
            var feedback = Create<DualBladeCombatFeedbackConfig>("Wakizashi Feedback",
                ("slashClips", new[] { Clip("blade_swing") }), ("parryClips", new[] { Clip("blade_parried") }));
            var defenseFeedback = Create<DualBladeDefenseFeedbackConfig>("Wakizashi Defense Feedback",
                ("blocked.audioClips", new[] { Clip("guard_block") }),
                ("perfectParry.audioClips", new[] { Clip("perfect_parry") }),
                ("guardBroken.audioClips", new[] { Clip("guard_break") }));

            // Blades and the three fields below it are assigned here, not in initializers, because
            // they read instance fields: BladeCrosshair, Guard, MeleeAttack and ThrowAction.
            Blades = Create<DualBladeScriptableObject>(DualBladeScriptableObject.DisplayName);
            Blades.ID = 1;
            // Each sub-config is a plain Create call that keeps its defaults, with two exceptions:
            // parry receives the defense feedback, and crosshair receives its icon and a 48 by 48
            // size after creation.
            Blades.DamageConfig = Create<DualBladeDamageConfig>("Wakizashi Damage");
            Blades.ImpactConfig = Create<DualBladeImpactConfig>("Wakizashi Impact");
            Blades.ParryConfig = Create<DualBladeParryConfig>("Wakizashi Parry", ("defenseFeedback", defenseFeedback));
            Blades.GestureConfig = Create<DualBladeGestureConfig>("Wakizashi Gestures");
            Blades.AnimationConfig = Create<DualBladeAnimationConfig>("Wakizashi Animation");
            Blades.FeedbackConfig = feedback;
            Blades.CrosshairConfig = Create<DualBladeCrosshairConfig>("Wakizashi Crosshair");
            Blades.CrosshairConfig.icon = BladeCrosshair;
            Blades.CrosshairConfig.dimensions = new Vector2(48f, 48f);

            DefenseAction = Create<EnemyDefenseActionConfig>("Guard Up",
                ("stableId", "guard_up"), ("maximumRange", 3.5f), ("maximumStartAngle", 90f), ("cooldown", 2.5f),
                ("selectionPriority", 0), ("defenseConfig", Guard), ("animationStateName", "guard"));

            // The brawler sets no baseStats, so it keeps the archetype's defaults. Both loadouts
            // hold the same MeleeAttack instance; the thrower's seven stat numbers are passed as
            // they stand.
            Brawler = Create<EnemyArchetypeConfig>("Brawler",
                ("stableId", "brawler"),
                ("baseCapabilities", EnemyCapability.GroundMovement | EnemyCapability.MeleeAttack | EnemyCapability.Blocking),
                ("baseCombatLoadout", Create<EnemyCombatLoadout>("Brawler Loadout",
                    ("actions", new EnemyCombatActionConfig[] { MeleeAttack, DefenseAction }))));

            Thrower = Create<EnemyArchetypeConfig>("Thrower",
                ("stableId", "thrower"),
                ("baseStats", new EnemyRuntimeStats(60f, 3f, 5f, 240f, 1f, 1f, 1f)),
                ("baseCapabilities", EnemyCapability.GroundMovement | EnemyCapability.MeleeAttack | EnemyCapability.ThrowAttack),
                ("baseCombatLoadout", Create<EnemyCombatLoadout>("Thrower Loadout",
                    ("actions", new EnemyCombatActionConfig[] { MeleeAttack, ThrowAction }))));
        }

        /// <summary>
        /// Each call makes a new AudioClip, so two clips with the same name are still different
        /// objects.
        /// </summary>
        public static AudioClip Clip(string name) => Named(new AudioClip(), name);

        static T Named<T>(T asset, string name) where T : Object
        {
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// Pairs are applied in order, so a field named twice ends with the later value. With no
        /// pairs, the result is just a named instance.
        /// </summary>
        public static T Create<T>(string name, params (string field, object value)[] fields) where T : ScriptableObject
        {
            T asset = Named(ScriptableObject.CreateInstance<T>(), name);
            foreach (var (field, value) in fields)
                Wire.Set(asset, field, value);
            return asset;
        }

        static PlayerResourceDefinition Resource(string id, string displayName) =>
            Create<PlayerResourceDefinition>(displayName, ("stableId", id), ("displayName", displayName));

        /// <summary>
        /// Only the ID and the ammo are set here; every other gun setting keeps its default.
        /// </summary>
        static GunScriptableObject Gun(int id, string name, int clip, int reserve, int maxReserve)
        {
            var gun = Create<GunScriptableObject>(name);
            gun.ID = id;
            gun.AmmoConfig = new AmmoConfig { currentClip = clip, clipSize = clip, currentAmmo = reserve, maxAmmo = maxReserve };
            return gun;
        }

        /// <summary>
        /// The layers are copied into a new list, so later changes to the params array do not reach
        /// the controller.
        /// </summary>
        static RuntimeAnimatorController Controller(string name, params AnimatorControllerLayer[] layers)
        {
            var controller = Named(new RuntimeAnimatorController(), name);
            controller.layers = new List<AnimatorControllerLayer>(layers);
            return controller;
        }

        static AnimatorControllerLayer Layer(string name, float weight, params AnimatorState[] states) =>
            new AnimatorControllerLayer { name = name, defaultWeight = weight, states = new List<AnimatorState>(states) };

        // A slash: damage window, chain window, then the end of the swing.
        static AnimatorState Slash(string name) => State(name, 0.5f, false,
            ("OpenDamageWindow", 0.08f), ("CloseDamageWindow", 0.2f), ("SlashChain", 0.25f), ("EndSlash", 0.4f));

        /// <summary>
        /// Each state gets its own new clip, named after the state, with one AnimationEvent per
        /// pair in the given order. Every event time used here falls inside its clip's length;
        /// Slash, for example, uses 0.08 to 0.4 in a 0.5 clip. Passing no events gives a clip with
        /// an empty event array.
        /// </summary>
        static AnimatorState State(string name, float length, bool loop, params (string function, float time)[] events)
        {
            var clip = Named(new AnimationClip(), name);
            clip.length = length;
            clip.isLooping = loop;
            var clipEvents = new AnimationEvent[events.Length];
            for (int i = 0; i < events.Length; i++)
                clipEvents[i] = new AnimationEvent { functionName = events[i].function, time = events[i].time };
            clip.events = clipEvents;
            return new AnimatorState { name = name, motion = clip };
        }
    }
}
