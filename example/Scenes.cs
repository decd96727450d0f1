/*
 * Builds the game's two scenes from code and keeps references to the level it built. Register
 * creates the shared Assets, names the layers and gives the scene manager one builder per build
 * index; BuildMenu and BuildLevel run when those scenes load. BuildLevel lays out the world, adds
 * the managers and calls BuildPlayer. It then makes inactive prefab templates for the saveable
 * props, places instances of them, adds the enemies, save point and teleporter, and only then
 * publishes the result through Level. The builders read Assets, so Register has to run before
 * either scene loads.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cinemachine;

namespace Sytatia.Example
{
    /// <summary>
    /// The scenes by build index, as their scene files would hold them: 0 the menu, 2 the level.
    /// The tests build theirs with the same code: Scenes.Register(), then SceneManager.LoadScene(0)
    /// (for the GameManager) and SceneManager.LoadScene(2), and find things through Scenes.Level.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// MenuIndex is also the scene the level's teleporter loads.
        /// </summary>
        public const int MenuIndex = 0;
        public const int LevelIndex = 2;

        // Layers, as the project's tag manager would name them.
        public const int GroundLayer = 6;
        /// <summary>
        /// Each layer index becomes a mask bit elsewhere, as in 1 &lt;&lt; PlayerLayer, and
        /// Register names these same numbers.
        /// </summary>
        public const int PlayerLayer = 7;
        public const int AttractableLayer = 8;
        public const int InteractableLayer = 9;
        public const int EnemyLayer = 10;
        public const int EmbeddableLayer = 11;
        /// <summary>
        /// Layer 2 holds the pickups and the teleporter. The blade detectors' mask ~(1 &lt;&lt; 2)
        /// covers every layer but this one, so blade sweeps skip those objects.
        /// </summary>
        const int IgnoreRaycastLayer = 2;

        /// <summary>
        /// Set by Register and replaced on each call. BuildLevel, Alien and Thrown all read it.
        /// </summary>
        public static Assets Assets { get; private set; }

        /// <summary>The key objects of the level last built (null before).</summary>
        public static Level Level { get; private set; }

        /// <summary>Makes the assets, names the layers and registers both scenes.</summary>
        public static void Register()
        {
            // Each call makes a new Assets, so scenes built after a second Register get fresh
            // instances.
            Assets = new Assets();
            LayerMask.SetLayerName(GroundLayer, "Ground");
            LayerMask.SetLayerName(PlayerLayer, "Player");
            LayerMask.SetLayerName(AttractableLayer, "Attractable");
            LayerMask.SetLayerName(InteractableLayer, "Interactable");
            LayerMask.SetLayerName(EnemyLayer, "Enemy");
            LayerMask.SetLayerName(EmbeddableLayer, "Embeddable");
            // The builders run when the scene with that index loads, not here.
            SceneManager.RegisterScene(MenuIndex, "MainMenu", BuildMenu);
            SceneManager.RegisterScene(LevelIndex, "Level", BuildLevel);
        }

        public static void BuildMenu()
        {
            Make("MainMenu").AddComponent<MainMenu>();
            // Keeps itself with DontDestroyOnLoad; a second one (back in the menu) removes itself.
            Make("GameManager").AddComponent<GameManager>();
        }

        /*
         * The level, seen from above (x east, z north; the player spawns at the origin facing north,
         * and the mouse turns 0.1 degree per unit: `mouse -900 0` turns left 90 degrees):
         *
         *   spawn            (0, 1.1, 0)    facing north (+z), camera at 1.7 m
         *   blades pickup    (0, 1, 3)      3 m ahead
         *   brawler          (0, 1, 9)      9 m ahead, faces the spawn; melee within 1.8 m, guards within 3.5 m
         *   thrower          (-10, 1, 16)   north-west; throws rocks at 3..12 m
         *   glove station    west: box on a pedestal (-4, 1.45, 0), spear (-4, 1.25, -2.5), rock (-4, 1.375, -5)
         *   embeddable wall  x = -12 (z -6..6), 12 m west of the spawn; dash west to stop short of it
         *   crate            (4, 0.5, 3)    breaks into two pickups drawn from health and pistol ammo
         *   vase             (4, 0.3, 5)    breakable
         *   barrels          (6.5, 0.6, 3) and (7.7, 0.6, 3): explosives east of the crate, close enough to chain
         *   pickups          a row 3 m south: health (3, 1, -3), pistol ammo (5, 1, -3), pistol (7, 1, -3)
         *   save point       (0, 1, -3)     3 m behind the spawn: turn round and press the interact key
         *   teleporter       (7, 1.5, -6.5) 3.5 m south of the pistol, back to the menu (build index 0)
         *   low ceiling      x 6..10, z -1.5..1.5, underside 1.3 m: 6 m east, crouch to pass under it
         *   ledge            the floor ends at x = 12 and drops 3 m to a lower floor (x 12..30)
         *   ramp             x -7..-12.8, z -11.5..-8.5: rises 15 degrees westward to 1.5 m, floor beyond it
         */
        public static void BuildLevel()
        {
            // Every prop, weapon and enemy config below comes from this one shared Assets
            // instance.
            Assets a = Assets;
            var level = new Level();

            // Prefab templates hang under this inactive object, so their components stay dormant.
            // Place clones them to the scene root, where each clone is active because its own
            // object is active.
            GameObject prefabs = Make("Prefabs (assets)");
            prefabs.SetActive(false);

            // World.
            Box("Floor", null, new Vector3(-4f, -0.5f, 7.5f), new Vector3(32f, 1f, 45f), GroundLayer);
            // The floor, centred at (-4, -0.5, 7.5) with size 32 by 1 by 45, spans x -20..12 and z
            // -15..30 with its top at y 0. The lower floor spans x 12..30 with its top at -3,
            // which makes the 3 m ledge. The low ceiling is 0.3 thick around y 1.45, so its
            // underside is at 1.3.
            Box("Lower Floor", null, new Vector3(21f, -3.5f, 7.5f), new Vector3(18f, 1f, 45f), GroundLayer);
            Box("Low Ceiling", null, new Vector3(8f, 1.45f, 0f), new Vector3(4f, 0.3f, 3f), GroundLayer);
            // The wall spans x -12.5..-12, y 0..4 and z -6..6. It sits on the embeddable layer,
            // which the spear's embedding mask selects.
            level.Wall = Box("Embeddable Wall", null, new Vector3(-12.25f, 2f, 0f), new Vector3(0.5f, 4f, 12f), EmbeddableLayer);
            // Each pedestal top is at y 1.2. The box (0.5 tall at 1.45), spear (0.1 at 1.25) and
            // rock (0.35 at 1.375) placed below each rest with their bottoms exactly on it.
            Box("Box Pedestal", null, new Vector3(-4f, 0.6f, 0f), new Vector3(1f, 1.2f, 1f), GroundLayer);
            Box("Spear Pedestal", null, new Vector3(-4f, 0.6f, -2.5f), new Vector3(1f, 1.2f, 1.6f), GroundLayer);
            Box("Rock Pedestal", null, new Vector3(-4f, 0.6f, -5f), new Vector3(1f, 1.2f, 1f), GroundLayer);
            // Rotating -15 degrees about z raises the west end. Half the 6 m length gives 3 sin
            // 15, about 0.78 m of rise either side of the centre at 0.68, so the west edge sits
            // near 1.5 m and the east edge near floor level. 3 cos 15, about 2.9 m either side of
            // x -9.9, gives x -12.8..-7.0.
            Box("Ramp", null, new Vector3(-9.9f, 0.68f, -10f), new Vector3(6f, 0.1f, 3f), GroundLayer)
                .transform.rotation = Quaternion.Euler(0f, 0f, -15f);

            // Managers.
            GameObject managers = Make("Managers");
            // The input manager, sorter, director and impact system share one object. Both aliens
            // take their population traits from this director.
            level.Input = managers.AddComponent<InputManager>();
            managers.AddComponent<InputPrioritySorter>();
            level.Director = managers.AddComponent<AlienEvolutionDirector>();
            var impacts = managers.AddComponent<SurfaceImpactSystem>();
            // Makes one impact-system entry per sound in Assets.ImpactSounds. Each entry gets its
            // own effect template, named after the clip and placed under the inactive prefabs
            // root, and a 1 s lifetime.
            foreach (var sound in a.ImpactSounds)
            {
                Wire.Add(impacts, "entries", ("damageType", sound.Key),
                    ("effectPrefab", Make("fx_" + sound.Value.name, prefabs.transform)),
                    ("effectLifetime", 1f), ("clips", new[] { sound.Value }));
            }

            // BuildPlayer fills the level's player, camera, weapon and HUD fields before any props
            // exist.
            BuildPlayer(level, a);

            // Saveable props: each is a prefab with a PrefabGuid, and the scene holds instances of it.
            GameObject health = Pickup<HealthPickup>("Health Pickup", prefabs, "pickup-health", p => p.heal = 25);
            // The ammo pickup gives 12 pistol rounds, and the pistol pickup gives the gun with 6.
            // Both refer to the one shared pistol asset.
            GameObject ammo = Pickup<AmmoPickup>("Pistol Ammo", prefabs, "pickup-ammo-pistol", p =>
            {
                p.ammoCount = 12;
                Wire.Set(p, "gun", a.Pistol);
            });
            GameObject pistol = Pickup<GunPickup>("Pistol Pickup", prefabs, "pickup-pistol", p =>
            {
                Wire.Set(p, "gun", a.Pistol);
                Wire.Set(p, "ammoCount", 6);
            });
            GameObject blades = Pickup<DualBladePickup>("Blades Pickup", prefabs, "pickup-blades",
                p => Wire.Set(p, "dualBlade", a.Blades));

            // Crate, vase and barrel use layer 0. The glove's attractable mask and the
            // interactor's mask do not select that layer, but the blades' mask does.
            GameObject crate = Saveable(Box("Crate", prefabs.transform, Vector3.zero, Vector3.one, 0), "crate");
            // Wire.Set returns the component it was given, which lets these calls chain: health 30
            // of 30, then a drop list of the health and ammo templates, then two items to spawn.
            Wire.Set(Wire.Set(crate.AddComponent<Crate>(), "maxHealth", 30f), "currentHealth", 30f)
                .resources_prefabs = new List<GameObject> { health, ammo };
            Wire.Set(crate.GetComponent<Crate>(), "itemsToSpawn", 2);

            GameObject vase = Saveable(Box("Vase", prefabs.transform, Vector3.zero, new Vector3(0.4f, 0.6f, 0.4f), 0), "vase");
            // The vase breaks from 10 health, a third of the crate's 30.
            Wire.Set(Wire.Set(vase.AddComponent<Breakable>(), "maxHealth", 10f), "currentHealth", 10f);

            GameObject barrel = Saveable(Box("Barrel", prefabs.transform, Vector3.zero, new Vector3(0.6f, 1.2f, 0.6f), 0), "barrel");
            // Barrels start at 20 of 20 with a 1.5 fuse and the shared explosion config of radius
            // 4. The two placed below stand 1.2 m apart centre to centre, well inside that radius.
            var explosive = barrel.AddComponent<Explosive>();
            Wire.Set(explosive, "maxHealth", 20f);
            Wire.Set(explosive, "currentHealth", 20f);
            Wire.Set(explosive, "explosionConfig", a.Explosion);
            Wire.Set(explosive, "fuseDuration", 1.5f);

            // The box, rock and spear differ only in size, mass, impact behaviour and guid, and
            // the spear alone gets an embedding component.
            GameObject box = Thrown("Box", prefabs, new Vector3(0.5f, 0.5f, 0.5f), 2f, VelocityImpactBehavior.Dull, "box");
            GameObject rock = Thrown("Rock", prefabs, new Vector3(0.35f, 0.35f, 0.35f), 1f, VelocityImpactBehavior.Dull, "rock");
            GameObject spear = Thrown("Spear", prefabs, new Vector3(0.1f, 0.1f, 1.2f), 1f, VelocityImpactBehavior.Sharp, "spear");
            var embedding = spear.AddComponent<SharpObjectEmbedding>();
            Wire.Set(embedding, "embeddableLayers", (LayerMask)(1 << EmbeddableLayer));
            // The tip's local 0.5 is scaled by the spear's 1.2 z scale to 0.6 m, which is exactly
            // the spear's front end.
            Wire.Set(embedding, "embeddingPoint", Make("Tip", spear.transform, new Vector3(0f, 0f, 0.5f)).transform);

            var objectManager = managers.AddComponent<ObjectManager>();
            var prefabList = new List<PrefabData>();
            // The list names all ten templates, and each one carries a PrefabGuid from Saveable.
            // Every prop placed below is a clone of one of them.
            foreach (GameObject prefab in new[] { health, ammo, pistol, blades, crate, vase, barrel, box, rock, spear })
                prefabList.Add(new PrefabData { prefabAsset = prefab });
            Wire.Set(objectManager, "prefabs", prefabList);

            level.BladesPickup = Place(blades, new Vector3(0f, 1f, 3f));
            level.HealthPickup = Place(health, new Vector3(3f, 1f, -3f));
            level.AmmoPickup = Place(ammo, new Vector3(5f, 1f, -3f));
            level.GunPickup = Place(pistol, new Vector3(7f, 1f, -3f));
            level.Crate = Place(crate, new Vector3(4f, 0.5f, 3f));
            level.Vase = Place(vase, new Vector3(4f, 0.3f, 5f));
            // Placing the same barrel template twice gives two independent instances.
            level.Barrels = new[] { Place(barrel, new Vector3(6.5f, 0.6f, 3f)), Place(barrel, new Vector3(7.7f, 0.6f, 3f)) };
            level.Box = Place(box, new Vector3(-4f, 1.45f, 0f));
            level.Spear = Place(spear, new Vector3(-4f, 1.25f, -2.5f));
            level.Rock = Place(rock, new Vector3(-4f, 1.375f, -5f));

            // Enemies: both get the population's traits from the director.
            level.Brawler = Alien("Brawler", new Vector3(0f, 1f, 9f), 180f, a.Brawler, level.Director);
            // Only the brawler gets an EnemyDefense, for its Guard Up action.
            Wire.Set(level.Brawler.gameObject.AddComponent<EnemyDefense>(), "defaultConfig", a.Guard);
            level.Thrower = Alien("Thrower", new Vector3(-10f, 1f, 16f), 135f, a.Thrower, level.Director);
            // The hand sits 0.4 m right, 0.6 m up and 0.5 m ahead of the thrower, and it is the
            // emitter's spawn point.
            GameObject hand = Make("Hand", level.Thrower.transform, new Vector3(0.4f, 0.6f, 0.5f));
            Wire.Set(hand.AddComponent<StraightLinePickupEmitter>(), "spawnPoint", hand.transform);
            // This writes the shared ThrowAction asset, so each build of the level points it at
            // that build's rock template.
            Wire.Set(a.ThrowAction, "projectilePrefab", rock);

            // Save point: its interaction calls the GameManager kept from the menu.
            GameObject savePoint = Box("Save Point", null, new Vector3(0f, 1f, -3f), new Vector3(1f, 2f, 0.5f), InteractableLayer);
            level.SavePoint = savePoint.AddComponent<Interactable>();
            level.SavePoint.onInteract = new UnityEngine.Events.UnityEvent();
            // With the null-conditional call, an interaction does nothing when no GameManager
            // exists, as when the level loads without the menu first.
            level.SavePoint.onInteract.AddListener(() => GameManager.Instance?.SaveGame());

            // The trigger's 2 by 3 by 2 scale around y 1.5 covers x 6..8, y 0..3 and z -7.5..-5.5.
            // On layer 2, the blade sweeps ignore it.
            GameObject teleporter = Make("Teleporter", null, new Vector3(7f, 1.5f, -6.5f), IgnoreRaycastLayer);
            teleporter.transform.localScale = new Vector3(2f, 3f, 2f);
            teleporter.AddComponent<BoxCollider>().isTrigger = true;
            level.Teleporter = teleporter.AddComponent<SceneTeleporter>();
            level.Teleporter.sceneIndexToLoad = MenuIndex;

            // Level is assigned last, so it never refers to a half-built level. Until this line it
            // still holds the previous build, or null.
            Level = level;
        }

        static void BuildPlayer(Level level, Assets a)
        {
            // The player spawns at y 1.1 with a 2 m capsule, so its bottom starts 0.1 m above the
            // floor top at 0.
            GameObject player = Make("Player", null, new Vector3(0f, 1.1f, 0f), PlayerLayer);
            level.Player = player;
            level.Body = player.AddComponent<Rigidbody>();
            level.Body.mass = 1f;
            level.Body.interpolation = RigidbodyInterpolation.Interpolate;
            var capsule = player.AddComponent<CapsuleCollider>();
            capsule.height = 2f;
            capsule.radius = 0.4f;
            player.AddComponent<AudioSource>();
            level.Health = player.AddComponent<PlayerHealth>();
            Wire.Set(level.Health, "resourceDefinition", a.Health);
            var registry = player.AddComponent<PlayerResourceRegistry>();
            Wire.Set(registry, "resourceRoot", player.transform);
            level.Movement = player.AddComponent<PlayerStateMachine>();
            level.Cam = player.AddComponent<CamStateMachine>();
            var parry = player.AddComponent<DualBladeParryDefense>();
            Wire.Set(parry, "blockResourceDefinition", a.Block);

            // Camera, with the arms under it so the blades and the glove follow the view.
            GameObject cameraObject = Make("Main Camera", player.transform, new Vector3(0f, 0.6f, 0f), PlayerLayer);
            cameraObject.tag = "MainCamera";
            level.Camera = cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<AudioListener>();
            // The interactor rides on the camera. It uses the camera state machine and the
            // interactable mask 1 << 9, which is 512.
            var interactor = cameraObject.AddComponent<Interactor>();
            interactor.cam = level.Cam;
            Wire.Set(interactor, "interactableLayer", (LayerMask)(1 << InteractableLayer));

            // The arms are a child at the camera's origin, so every weapon component follows the
            // view.
            GameObject arms = Make("Weapon Holder", cameraObject.transform, Vector3.zero, PlayerLayer);
            var animator = arms.AddComponent<Animator>();
            animator.runtimeAnimatorController = a.Arms;
            arms.AddComponent<AudioSource>();
            arms.AddComponent<CinemachineImpulseSource>();
            // The Rig must exist before blades.handIK is looked up below, because
            // GetComponentInChildren finds it on this child.
            Make("Hand IK", arms.transform).AddComponent<Rig>();
            Make("LeftHandIK", arms.transform).AddComponent<TwoBoneIKConstraint>().weight = 1f;
            // restPos is 1 m ahead of the camera and 0.1 m below it. It becomes the glove's
            // restPos.
            GameObject restPos = Make("Rest Pos", arms.transform, new Vector3(0f, -0.1f, 1f), PlayerLayer);

            // The arsenal, the blade, glove and gun machines and the ammo all sit on the arms
            // object, beside its single Animator.
            level.Arsenal = arms.AddComponent<Arsenal>();
            level.Blades = arms.AddComponent<DualBladeStateMachine>();
            arms.AddComponent<DualBladeDriver>();
            level.Glove = arms.AddComponent<GloveStateMachine>();
            level.Guns = arms.AddComponent<GunStateMachine>();
            level.Ammo = arms.AddComponent<PlayerAmmo>();

            DualBladeStateMachine blades = level.Blades;
            blades.player = player;
            blades.anim = animator;
            blades.handIK = arms.GetComponentInChildren<Rig>();
            // The catalog holds the one blade asset. Its dash draws on the Dash resource, which
            // the HUD binds below.
            Wire.Set(blades, "dualBladeCatalog", new List<DualBladeScriptableObject> { a.Blades });
            Wire.Set(blades, "dashResourceDefinition", a.Dash);
            Wire.Set(blades, "rightBladeModel", Blade("Right Blade", arms, blades, DualBladeHand.Right, 0.35f));
            Wire.Set(blades, "leftBladeModel", Blade("Left Blade", arms, blades, DualBladeHand.Left, -0.35f));

            GloveStateMachine glove = level.Glove;
            // The glove receives the movement and camera machines, the shared arms animator and
            // the player's parry component. Its attract mask is 1 << 8, which is 256.
            Wire.Set(glove, "player", level.Movement);
            Wire.Set(glove, "camStateMachine", level.Cam);
            Wire.Set(glove, "armsAnimator", animator);
            Wire.Set(glove, "dualBladeParryDefense", parry);
            Wire.Set(glove, "attractableLayer", (LayerMask)(1 << AttractableLayer));
            glove.restPos = restPos;

            // The gun catalog holds both guns, while the level places a pickup only for the
            // pistol.
            Wire.Set(level.Guns, "gunCatalog", new List<GunScriptableObject> { a.Pistol, a.Shotgun });
            Wire.Set(level.Ammo, "resourceDefinition", a.Ammo);
            Wire.Set(level.Ammo, "gunSelector", level.Guns);

            // HUD.
            GameObject hud = Make("HUD", player.transform);
            // The binder reads from the player's resource registry. The four bindings at the end
            // pair each resource asset with its widget.
            var hudBinder = hud.AddComponent<PlayerCombatResourceHUD>();
            Wire.Set(hudBinder, "resourceRegistry", registry);

            GameObject healthBar = Make("Health Bar", hud.transform);
            // The front and back bars are both images using the cell sprite, and Status reads
            // their fill amounts.
            level.HealthFront = Image("Front", healthBar, a.Cell);
            level.HealthBack = Image("Back", healthBar, a.Cell);
            var healthWidget = healthBar.AddComponent<PlayerHealthBarWidget>();
            Wire.Set(healthWidget, "frontHealthBar", level.HealthFront);
            Wire.Set(healthWidget, "backHealthBar", level.HealthBack);

            GameObject ammoText = Make("Ammo Text", hud.transform);
            level.AmmoText = ammoText.AddComponent<TextMeshProUGUI>();
            Wire.Set(ammoText.AddComponent<PlayerAmmoWidget>(), "ammoText", level.AmmoText);

            // Dash and block get three cells each. Cells returns both the images and, through out,
            // the widget the binder needs.
            level.DashCells = Cells("Dash Cells", hud, a.Cell, 3, out SegmentedResourceWidget dashWidget);
            level.BlockCells = Cells("Block Cells", hud, a.Cell, 3, out SegmentedResourceWidget blockWidget);

            level.Crosshair = Image("Crosshair", hud, a.DefaultCrosshair);
            var crosshair = level.Crosshair.gameObject.AddComponent<PlayerCrosshair>();
            Wire.Set(crosshair, "interactCrosshair", a.InteractCrosshair);
            // The interactor holds the crosshair component, which carries the interact sprite.
            interactor.crosshair = crosshair;

            // Each binding pairs a resource asset from Assets with a widget built above.
            Wire.Add(hudBinder, "bindings", ("resource", a.Health), ("widget", healthWidget));
            Wire.Add(hudBinder, "bindings", ("resource", a.Ammo), ("widget", ammoText.GetComponent<PlayerAmmoWidget>()));
            Wire.Add(hudBinder, "bindings", ("resource", a.Dash), ("widget", dashWidget));
            Wire.Add(hudBinder, "bindings", ("resource", a.Block), ("widget", blockWidget));
        }

        // A blade model: its detector sweeps three points reaching 1.6 m ahead of the hand.
        static GameObject Blade(string name, GameObject arms, DualBladeStateMachine owner, DualBladeHand hand, float x)
        {
            // The blades sit 0.35 m to either side, 0.25 m down and 0.3 m ahead of the camera; the
            // sign of x picks the side.
            GameObject model = Make(name, arms.transform, new Vector3(x, -0.25f, 0.3f), PlayerLayer);
            model.AddComponent<CinemachineImpulseSource>();
            var detector = model.AddComponent<DualBladeDetector>();
            Wire.Set(detector, "stateMachine", owner);
            Wire.Set(detector, "hand", hand);
            Wire.Set(detector, "bladeRadius", 0.12f);
            // ~(1 << 2) sets every bit except bit 2, so the sweep hits every layer but
            // IgnoreRaycast.
            Wire.Set(detector, "hittableLayers", (LayerMask)~(1 << IgnoreRaycastLayer));
            // The points run base, middle and tip along local z at 0, 0.8 and 1.6.
            Wire.Set(detector, "bladePoints", new[]
            {
                Make("Base", model.transform).transform,
                Make("Middle", model.transform, new Vector3(0f, 0f, 0.8f)).transform,
                Make("Tip", model.transform, new Vector3(0f, 0f, 1.6f)).transform,
            });
            return model;
        }

        static EnemyStateMachine Alien(string name, Vector3 position, float yaw,
            EnemyArchetypeConfig archetype, AlienEvolutionDirector director)
        {
            GameObject alien = Make(name, null, position, EnemyLayer);
            // The yaw turns the alien about the vertical axis only.
            alien.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            var capsule = alien.AddComponent<CapsuleCollider>();
            // The capsule matches the player's: 2 m tall with a 0.4 m radius.
            capsule.height = 2f;
            capsule.radius = 0.4f;
            alien.AddComponent<EnemyHealth>();
            var profile = alien.AddComponent<EnemyRuntimeProfile>();
            Wire.Set(profile, "archetype", archetype);
            // The profile starts from the archetype and takes population evolution from the shared
            // director, rebuilding when the population changes.
            Wire.Set(profile, "inheritPopulationEvolution", true);
            Wire.Set(profile, "evolutionDirector", director);
            Wire.Set(profile, "rebuildWhenPopulationChanges", true);
            var melee = alien.AddComponent<EnemyMeleeExecutor>();
            // The fallback attack is the shared claw swipe. Its origin is a child 0.3 m up and 0.3
            // m ahead.
            Wire.Set(melee, "fallbackAttackConfig", Assets.MeleeAttack);
            Wire.Set(melee, "attackOrigin", Make("Claw", alien.transform, new Vector3(0f, 0.3f, 0.3f)).transform);
            GameObject head = Make("Head", alien.transform, new Vector3(0f, 0.8f, 0f));
            Wire.Set(alien.AddComponent<CombatAimTarget>(), "aimPoint", head.transform);
            // The animator sits on a child named Model and uses the Alien controller, whose state
            // names are the ones the enemy action configs refer to.
            Make("Model", alien.transform).AddComponent<Animator>().runtimeAnimatorController = Assets.Alien;
            // The state machine is added last, after every other component on the alien exists,
            // and it is what the caller keeps.
            return alien.AddComponent<EnemyStateMachine>();
        }

        // A pickup prefab: a kinematic body with a trigger, marked for saving.
        static GameObject Pickup<T>(string name, GameObject prefabs, string guid, System.Action<T> setup)
            where T : MonoBehaviour
        {
            // Pickups go on layer 2, so blade sweeps skip them. A kinematic body without gravity
            // stays where Place puts it.
            GameObject pickup = Make(name, prefabs.transform, Vector3.zero, IgnoreRaycastLayer);
            var body = pickup.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
            var trigger = pickup.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 0.5f;
            // setup runs on the new component before the PrefabGuid is added. The template is
            // returned, not placed.
            setup(pickup.AddComponent<T>());
            return Saveable(pickup, guid);
        }

        // A loose body the glove can attract and throw, which hurts what it strikes when thrown.
        static GameObject Thrown(string name, GameObject prefabs, Vector3 size, float mass,
            VelocityImpactBehavior behavior, string guid)
        {
            // These bodies go on the attractable layer, which the glove's 1 << 8 mask selects.
            GameObject body = Box(name, prefabs.transform, Vector3.zero, size, AttractableLayer);
            body.AddComponent<Rigidbody>().mass = mass;
            body.AddComponent<RigidbodyImpactReporter>();
            var source = body.AddComponent<VelocityImpactDamageSource>();
            Wire.Set(source, "config", Assets.ThrownImpact);
            Wire.Set(source, "behavior", behavior);
            return Saveable(body, guid);
        }

        static GameObject Saveable(GameObject prefab, string guid)
        {
            // The guid string marks the template, and BuildLevel's ObjectManager list includes
            // every object passed through here.
            prefab.AddComponent<PrefabGuid>().guid = guid;
            return prefab;
        }

        // A prefab instance placed in the scene.
        static GameObject Place(GameObject prefab, Vector3 position) =>
            Object.Instantiate(prefab, position, Quaternion.identity);

        static Image[] Cells(string name, GameObject hud, Sprite sprite, int count, out SegmentedResourceWidget widget)
        {
            GameObject row = Make(name, hud.transform);
            var cells = new Image[count];
            // Cells are named from 1, so a row holds Cell 1 to Cell 3.
            for (int i = 0; i < count; i++)
            {
                cells[i] = Image("Cell " + (i + 1), row, sprite);
                cells[i].gameObject.AddComponent<UIGlow>();
            }
            widget = row.AddComponent<SegmentedResourceWidget>();
            // The widget gets its own list of the same Image objects that are returned to the
            // caller.
            Wire.Set(widget, "segments", new List<Image>(cells));
            return cells;
        }

        static Image Image(string name, GameObject parent, Sprite sprite)
        {
            var image = Make(name, parent.transform).AddComponent<Image>();
            image.sprite = sprite;
            return image;
        }

        // A solid block with a renderer; its collider is sized by the scale.
        static GameObject Box(string name, Transform parent, Vector3 position, Vector3 size, int layer)
        {
            GameObject box = Make(name, parent, position, layer);
            box.transform.localScale = size;
            box.AddComponent<BoxCollider>();
            // Each box gets a new Material, so no two boxes share one.
            box.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            return box;
        }

        /// <summary>
        /// The parent is set first without keeping the world position, so position is local to the
        /// parent, or world when parent is null. Example: the camera at (0, 0.6, 0) under the
        /// player at (0, 1.1, 0) starts at world y 1.7.
        /// </summary>
        static GameObject Make(string name, Transform parent = null, Vector3 position = default, int layer = 0)
        {
            var gameObject = new GameObject(name);
            gameObject.layer = layer;
            if (parent != null)
                gameObject.transform.SetParent(parent, false);
            gameObject.transform.localPosition = position;
            return gameObject;
        }
    }

    /// <summary>Handy references to the key objects of a built level (props are the scene's instances).</summary>
    public sealed class Level
    {
        /// <summary>
        /// Filled by BuildLevel and BuildPlayer, and published through Scenes.Level only once the
        /// level is complete.
        /// </summary>
        public GameObject Player;
        public Rigidbody Body;
        public PlayerStateMachine Movement;
        public PlayerHealth Health;
        public CamStateMachine Cam;
        public Camera Camera;
        public Arsenal Arsenal;
        public DualBladeStateMachine Blades;
        public GloveStateMachine Glove;
        public GunStateMachine Guns;
        public PlayerAmmo Ammo;
        public Image HealthFront;
        public Image HealthBack;
        public TextMeshProUGUI AmmoText;
        public Image[] DashCells;
        public Image[] BlockCells;
        public Image Crosshair;
        public InputManager Input;
        public AlienEvolutionDirector Director;
        public EnemyStateMachine Brawler;
        public EnemyStateMachine Thrower;
        public GameObject BladesPickup;
        public GameObject HealthPickup;
        public GameObject AmmoPickup;
        public GameObject GunPickup;
        public GameObject Crate;
        public GameObject Vase;
        /// <summary>
        /// Holds the two barrel instances, with the one at x 6.5 first.
        /// </summary>
        public GameObject[] Barrels;
        public GameObject Box;
        public GameObject Spear;
        public GameObject Rock;
        /// <summary>
        /// Unlike the props, the wall is built directly in the scene and has no prefab template.
        /// </summary>
        public GameObject Wall;
        public Interactable SavePoint;
        public SceneTeleporter Teleporter;
    }
}
