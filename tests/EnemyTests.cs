/*
 * Checks the alien enemies on a fresh level from Game.Start: the EnemyStateMachine's life and
 * action states, the claw and throw executors, the EnemyDefense guard, EnemyHealth, and the
 * runtime profile built from archetype, population traits and difficulty. Tests either drive the
 * player with Game.Play and Game.WalkTo, or set the player's position directly with Place and step
 * the engine. RunUntil together with Note records the order of distinct action substates over
 * time. HitBrawler sends hits straight to HitResolver.ResolveHit. Expected health values rest on
 * the brawler's 100 and the thrower's 60 maximum health, which the archetype test asserts.
 */
using System;
using System.Collections.Generic;
using Sytatia.Example;
using UnityEngine;
using Xunit;

namespace Sytatia.Tests
{
    /// <summary>The aliens find, face, choose, claw, throw, guard, die and evolve.</summary>
    public class EnemyTests
    {
        [Fact]
        public void BrawlerFindsThePlayerAndTurnsToFaceHim()
        {
            Level level = Game.Start();
            // At spawn the brawler faces more than 30° away from the point (6, 1, 0); holding D
            // for a second moves the player sideways, towards that side.
            Assert.True(Bearing(level.Brawler, new Vector3(6f, 1f, 0f)) > 30f);

            Game.Play("hold D", "seconds 1", "release D", "seconds 0.5");

            Assert.Same(level.Player.transform, level.Brawler.Target);
            Assert.Equal("FaceTarget", Action(level.Brawler));
            // A bearing within 1°, after 0.5 s of standing still, shows that the turn has
            // finished.
            Assert.True(Bearing(level.Brawler, level.Player.transform.position) < 1f);
        }

        [Fact]
        public void TurnsAtTheTurnSpeedOfItsProfile()
        {
            Level level = Game.Start();
            // The player stands 5 m straight behind the thrower.
            Place(level, level.Thrower, 180f, 5f);

            Game.Play("seconds 0.25");

            // Starting 180° off, a quarter second leaves 120°, so the thrower turns 60° in 0.25 s,
            // or 240° per second, checked to whole degrees.
            Assert.Equal(120f, Bearing(level.Thrower, level.Player.transform.position), 0);
        }

        [Fact]
        public void WithoutAPlayerItStaysUnaware()
        {
            Level level = Game.Start();
            // With the player object inactive, the brawler has nothing to find.
            level.Player.SetActive(false);

            Game.Play("seconds 1.5");

            // Path reads the whole state chain, so Unaware/Idle is the Unaware state with its Idle
            // substate.
            Assert.Equal("Unaware/Idle", Path(level.Brawler.CurrentActionState));
        }

        [Fact]
        public void BrawlerGuardsAsThePlayerClosesInThenClaws()
        {
            Level level = Game.Start();
            // seen starts with the action at spawn, and Note adds an action only when it differs
            // from the last one recorded, so seen ends up as the order of distinct actions.
            var seen = new List<string> { Action(level.Brawler) };

            Game.Play("hold W");
            // Note returns the action it was given, so each frame the lambda both records the
            // action and tests it; the wait gives up after 4 s.
            RunUntil(() => Note(seen, Action(level.Brawler)) == "Melee", 4f);
            Game.Play("release W");

            Assert.Equal(new[] { "FaceTarget", "Defense", "FaceTarget", "Melee" }, seen);
        }

        [Theory]
        [InlineData("Brawler", 0f, 6f, "FaceTarget")]   // beyond its guard, and it cannot throw
        [InlineData("Brawler", 0f, 3f, "Defense")]      // inside the guard's range only
        [InlineData("Brawler", 0f, 1.5f, "Melee")]      // the claw outranks the guard
        [InlineData("Brawler", 180f, 1.5f, "FaceTarget")] // behind it: outside both start angles
        [InlineData("Thrower", 0f, 6f, "Throw")]
        [InlineData("Thrower", 0f, 2.5f, "FaceTarget")] // past the claw, short of the throw
        public void ChoosesItsActionByRangeAngleAndCapability(string name, float bearing, float distance, string action)
        {
            Level level = Game.Start();
            EnemyStateMachine enemy = name == "Brawler" ? level.Brawler : level.Thrower;
            Place(level, enemy, bearing, distance);

            // A single step after Place is enough for the enemy to choose, so the action read
            // reflects the new range and bearing.
            Engine.Step();

            Assert.Equal(action, Action(enemy));
        }

        [Fact]
        public void WhileTheClawCoolsDownTheBrawlerGuardsInstead()
        {
            Level level = Game.Start();
            // 1.5 m in front is inside claw range, so the claw comes first; the test waits up to 3
            // s for the guard to follow.
            Place(level, level.Brawler, 0f, 1.5f);
            var seen = new List<string> { Action(level.Brawler) };

            RunUntil(() => Note(seen, Action(level.Brawler)) == "Defense", 3f);

            Assert.Equal(new[] { "FaceTarget", "Melee", "FaceTarget", "Defense" }, seen);
        }

        [Fact]
        public void BrawlersClawHurtsThePlayer()
        {
            Level level = Game.Start();
            Game.WalkTo(level.Brawler.transform.position, 1.5f);

            Assert.True(RunUntil(() => level.Health.CurrentHealth() < 100f, 3f));

            // One claw takes 10, so 100 - 10 = 90, and the bar's fill follows at 90 / 100 = 0.9.
            Assert.Equal(90f, level.Health.CurrentHealth(), 3);
            Assert.Equal(0.9f, level.HealthFront.fillAmount, 3);
        }

        [Fact]
        public void ThrowerThrowsARockThatHurtsThePlayer()
        {
            Level level = Game.Start();
            Game.WalkTo(level.Thrower.transform.position, 11.5f);

            Assert.True(RunUntil(() => level.Health.CurrentHealth() < 100f, 3f));

            VelocityImpactDamageSource rock = FindThrownRock(level);
            Assert.NotNull(rock);
            Assert.Equal("Rock(Clone)", rock.name);
            // A closing speed above 6 at impact shows the rock struck while flying, not by resting
            // contact.
            Assert.True(rock.LastImpactClosingSpeed > 6f);
        }

        [Fact]
        public void RockWithoutATargetFliesStraightFromTheHandAndIsCleanedUp()
        {
            Level level = Game.Start();
            StraightLinePickupEmitter hand = level.Thrower.ProjectileThrowExecutor;

            // With a null target, the rock is thrown along the hand's forward.
            Assert.True(hand.TryEmit(Scenes.Assets.ThrowAction, null));

            VelocityImpactDamageSource rock = FindThrownRock(level);
            Assert.True((rock.transform.position - hand.transform.position).magnitude < 0.001f);
            // The rock appears at the hand, with velocity forward × 12, each to within 0.001.
            Assert.True((rock.GetComponent<Rigidbody>().linearVelocity - hand.transform.forward * 12f).magnitude < 0.001f);
            Game.Play("seconds 4.9");
            Assert.True(rock != null);
            Game.Play("seconds 0.2");
            // The rock still exists at 4.9 s and is gone by 5.1 s, so its lifetime falls between
            // the two.
            Assert.True(rock == null);
        }

        [Fact]
        public void ProjectileWithoutABodyWarnsOnceAndIsStillCleanedUp()
        {
            Level level = Game.Start();
            StraightLinePickupEmitter hand = level.Thrower.ProjectileThrowExecutor;
            var pebble = new GameObject("Pebble");
            // A bare GameObject as the prefab has no Rigidbody; this config's lifetime is 1 s.
            var config = Assets.Create<EnemyProjectileThrowConfig>("Pebble Throw", ("projectilePrefab", pebble), ("lifetime", 1f));

            string output = Capture(() =>
            {
                Assert.True(hand.TryEmit(config, level.Player.transform));
                Assert.True(hand.TryEmit(config, level.Player.transform));
                // Both throws with the bodiless prefab succeed, while a config created with no
                // fields is refused.
                Assert.False(hand.TryEmit(Assets.Create<EnemyProjectileThrowConfig>("Empty Throw"), level.Player.transform));
                // 1.1 s runs past the 1 s lifetime, so both clones should be gone by the checks
                // below.
                Game.Play("seconds 1.1");
            });

            // Only one warning, although both throws met the same missing body.
            Assert.Single(Lines(output, "[Warning] [StraightLinePickupEmitter] Projectile prefab 'Pebble' has no Rigidbody"));
            // No Pebble(Clone) remains, so the clones were removed even without a body.
            Assert.Empty(Array.FindAll(UnityEngine.Object.FindObjectsByType<Transform>(), t => t.name == "Pebble(Clone)"));
        }

        [Fact]
        public void BrawlersGuardTakesMostOfTheSlash()
        {
            Level level = Game.Start();
            // The player stands in front of the brawler at z = 6.2, within 0.2.
            Game.WalkTo(new Vector3(0f, 1f, 6.2f), 0.2f);
            EnemyDefense guard = level.Brawler.Defense;
            bool windowSeen = false;
            Assert.True(RunUntil(() =>
            {
                // windowSeen latches once the parry window has opened. The wait ends only when the
                // guard is back in plain Guarding, so the slash meets the guard after the parry
                // window has closed.
                windowSeen |= guard.IsPerfectParryWindowActive;
                return windowSeen && guard.CurrentMode == EnemyDefenseMode.Guarding;
            }, 3f));

            Game.Play("hold mouse0", "frames 4", "release mouse0", "seconds 0.3");

            // The guarded slash costs 5, from 100 to 95, a quarter of the 20 a clean light slash
            // takes.
            Assert.Equal(95f, level.Brawler.Health.CurrentHealth, 3);
        }

        [Theory]
        [InlineData("guard", 11f, DamageType.Slash, HitDefenseOutcome.Passed, 80f)]  // from behind
        [InlineData("guard", 7f, DamageType.Impact, HitDefenseOutcome.Passed, 80f)] // not a slash
        [InlineData("none", 7f, DamageType.Slash, HitDefenseOutcome.Passed, 80f)]
        public void GuardCoversSlashesFromTheFront(string mode, float attackerZ, DamageType type,
            HitDefenseOutcome outcome, float health)
        {
            Level level = Game.Start();
            EnemyDefense guard = level.Brawler.Defense;
            var outcomes = new List<HitDefenseOutcome>();
            // outcomes records each Defended result; if the event never fires, the assert below
            // counts the hit as Passed.
            guard.Defended += (hit, result) => outcomes.Add(result);
            if (mode != "none")
                Assert.True(guard.BeginDefense(guard.DefaultConfig));
            if (mode == "parry")
                guard.OpenParryWindow();

            // The brawler stands 9 m ahead of the spawn, so an attacker at z = 7 is in front of it
            // and one at z = 11 is behind it.
            HitBrawler(level, type, 20f, new Vector3(0f, 1.1f, attackerZ));

            Assert.Equal(outcome, outcomes.Count > 0 ? outcomes[0] : HitDefenseOutcome.Passed);
            // Every row expects 80, the full 20 taken from 100, as no row's hit is stopped.
            Assert.Equal(health, level.Brawler.Health.CurrentHealth, 3);
        }

        [Fact]
        public void SlashesKillTheBrawler()
        {
            Level level = Game.Start();
            Game.WalkTo(new Vector3(0f, 1f, 6.2f), 0.2f);

            // The loop ends as soon as the brawler dies; 12 rounds only bound it.
            for (int i = 0; i < 12 && !level.Brawler.Health.IsDead; i++)
                Game.Play("hold mouse0", "frames 4", "release mouse0", "seconds 0.6");

            Assert.True(level.Brawler.Health.IsDead);
            // Status lists each alien by name, state and health, with two spaces after the name.
            Assert.Contains("Brawler  Dead | - | -  health 0/100", Program.Status());
            Assert.Contains("Thrower  Alive", Program.Status());
        }

        [Fact]
        public void DeadBrawlerIgnoresFurtherHitsAndNeverActsAgain()
        {
            Level level = Game.Start();
            EnemyHealth health = level.Brawler.Health;
            int deaths = 0;
            health.Died += hit => deaths++;

            HitBrawler(level, DamageType.Impact, 150f, new Vector3(0f, 1.1f, 7f));
            // 150 against 100 health kills the brawler; the second hit, of 10, comes after death.
            HitBrawler(level, DamageType.Impact, 10f, new Vector3(0f, 1.1f, 7f));
            level.Brawler.enabled = false;
            level.Brawler.enabled = true;
            // Turning the state machine off and on, then putting the player in claw range for a
            // second, gives the dead brawler every chance to act again.
            Place(level, level.Brawler, 0f, 1.5f);
            Game.Play("seconds 1");

            // One death event, health at 0 rather than below it, and the player's untouched 100
            // together show that nothing happened after death.
            Assert.Equal(1, deaths);
            Assert.Equal(0f, health.CurrentHealth);
            Assert.Equal("Dead", Path(level.Brawler.CurrentLifeState));
            Assert.Null(level.Brawler.CurrentActionState);
            Assert.Equal(EnemyMeleeExecutionPhase.Disabled, level.Brawler.MeleeExecutor.CurrentPhase);
            Assert.False(level.Brawler.Defense.BeginDefense(Scenes.Assets.Guard));
            Assert.Equal(100f, level.Health.CurrentHealth());
        }

        [Fact]
        public void EachAlienTakesItsBodyFromItsArchetypeAndTheDifficulty()
        {
            Level level = Game.Start();
            Assert.Equal(100f, level.Brawler.Health.MaxHealth);
            Assert.Equal(60f, level.Thrower.Health.MaxHealth);
            Assert.True(level.Brawler.RuntimeProfile.HasCapability(EnemyCapability.Blocking));
            Assert.False(level.Thrower.RuntimeProfile.HasCapability(EnemyCapability.Blocking));

            // A 0.5 multiplier bonus on the brawler alone raises its maximum to 100 × 1.5 = 150,
            // while current health stays at 100 and the thrower is unchanged.
            level.Brawler.RuntimeProfile.SetDifficultyModifiers(Modifiers("maximumHealthMultiplierBonus", 0.5f));

            Assert.Equal(150f, level.Brawler.Health.MaxHealth, 3);
            Assert.Equal(100f, level.Brawler.Health.CurrentHealth, 3);
            Assert.Equal(60f, level.Thrower.Health.MaxHealth);
        }

        [Fact]
        public void DifficultyAppliesAfterTheTraits()
        {
            Level level = Game.Start();
            level.Director.SetActivePopulationTraits(new[] { Scenes.Assets.ThickHide });

            level.Brawler.RuntimeProfile.SetDifficultyModifiers(Modifiers("maximumHealthMultiplierBonus", 0.5f));

            // ThickHide adds 50, and then the bonus multiplies: (100 + 50) × 1.5 = 225, where the
            // other order would give 100 × 1.5 + 50 = 200.
            Assert.Equal((100f + 50f) * 1.5f, level.Brawler.Health.MaxHealth, 3);
        }

        // The fallback body must not stack the bonuses on each rebuild.
        [Fact]
        public void SameDifficultyTwiceOnAnAlienWithoutArchetypeKeepsItsMaximumHealth()
        {
            Game.Start();
            // The test relies on EnemyHealth already being on the object once the profile is
            // added, since the next line reads it.
            var alien = new GameObject("Plain Alien").AddComponent<EnemyRuntimeProfile>();
            EnemyHealth health = alien.GetComponent<EnemyHealth>();
            EnemyStatModifiers tougher = Modifiers("maximumHealthAdditive", 50f);

            alien.SetDifficultyModifiers(tougher);
            Assert.Equal(150f, health.MaxHealth, 3);
            // An additive 50 on the base 100 gives 150, and applying it a second time must still
            // give 150, not 200.
            alien.SetDifficultyModifiers(tougher);
            Assert.Equal(150f, health.MaxHealth, 3);
        }

        [Theory]
        [InlineData(EnemyCapability.ThrowAttack, EnemyCapability.None, 100f, 70f)]  // needs a throw
        [InlineData(EnemyCapability.None, EnemyCapability.Blocking, 100f, 70f)]     // cannot go with a guard
        public void TraitOnlyFitsAliensWithTheRightCapabilities(EnemyCapability required,
            EnemyCapability incompatible, float brawler, float thrower)
        {
            Level level = Game.Start();
            // The trait is +10 maximum health, gated by the required or incompatible capability.
            var trait = Trait(("requiredCapabilities", required), ("incompatibleCapabilities", incompatible),
                ("statModifiers", Modifiers("maximumHealthAdditive", 10f)));

            level.Director.SetActivePopulationTraits(new[] { trait });

            // In both rows only the thrower qualifies, going from 60 to 70: the brawler cannot
            // throw, and it has Blocking, which the thrower lacks.
            Assert.Equal(brawler, level.Brawler.Health.MaxHealth, 3);
            Assert.Equal(thrower, level.Thrower.Health.MaxHealth, 3);
        }

        [Fact]
        public void TraitThatTakesTheGuardAwayStopsTheBrawlerGuarding()
        {
            Level level = Game.Start();
            level.Director.SetActivePopulationTraits(new[] { Trait(("removedCapabilities", EnemyCapability.Blocking)) });
            // 3 m in front, where the theory above gives Defense, the brawler without Blocking
            // stays in FaceTarget.
            Place(level, level.Brawler, 0f, 3f);

            Game.Play("seconds 1");

            Assert.Equal("FaceTarget", Action(level.Brawler));
            Assert.False(level.Brawler.Defense.BeginDefense(Scenes.Assets.Guard));
        }

        [Fact]
        public void PopulationTraitsReshapeTheLivingAliens()
        {
            Level level = Game.Start();

            level.Director.SetActivePopulationTraits(new[] { Scenes.Assets.ThickHide });

            Assert.Contains("Brawler  Alive", Program.Status());
            // ThickHide raises the maximum by 50 but not current health: 100/150 for the brawler
            // and 60/110 for the thrower.
            Assert.Contains("health 100/150", Program.Status());
            Assert.Contains("health 60/110", Program.Status());
        }

        [Fact]
        public void NewSpawnGetsThePopulationsTraitsAtFullHealth()
        {
            Level level = Game.Start();
            // ThickHide is listed twice, yet the spawn ends at 150, not 200.
            level.Director.SetActivePopulationTraits(new[] { Scenes.Assets.ThickHide, Scenes.Assets.ThickHide });

            // The clone made after the traits are set starts at full health at the raised maximum.
            EnemyStateMachine spawn = UnityEngine.Object.Instantiate(level.Brawler, new Vector3(3f, 1f, 12f), Quaternion.identity);
            Assert.Equal(150f, spawn.Health.MaxHealth, 3);
            Assert.Equal(150f, spawn.Health.CurrentHealth, 3);

            // A null trait list clears the traits, and the clone's current health follows its
            // maximum back down to 100.
            level.Director.SetActivePopulationTraits(null);
            Assert.Equal(100f, spawn.Health.MaxHealth, 3);
            Assert.Equal(100f, spawn.Health.CurrentHealth, 3);
        }

        [Fact]
        public void AlienNotEvolvingWhileAliveKeepsItsBodyUntilRebuilt()
        {
            Level level = Game.Start();
            EnemyRuntimeProfile profile = level.Brawler.RuntimeProfile;
            // The flag is set first and the component toggled after, so the profile's enable
            // handling runs with the flag already false.
            Wire.Set(profile, "rebuildWhenPopulationChanges", false);
            profile.enabled = false;
            profile.enabled = true;

            level.Director.SetActivePopulationTraits(new[] { Scenes.Assets.ThickHide });
            Assert.Equal(100f, level.Brawler.Health.MaxHealth, 3);
            // Only the brawler keeps 100; the thrower still rebuilds and takes ThickHide's +50,
            // reaching 110.
            Assert.Equal(110f, level.Thrower.Health.MaxHealth, 3);

            // A manual rebuild applies the trait that was held back: 150.
            profile.RebuildRuntimeProfile();
            Assert.Equal(150f, level.Brawler.Health.MaxHealth, 3);
        }

        // Puts the player at a distance from the enemy, at a bearing from its facing (0 = in front).
        static void Place(Level level, EnemyStateMachine enemy, float bearing, float distance)
        {
            // Turns the enemy's forward by bearing about the y axis and scales it by distance; for
            // example, bearing 180 at distance 5 lands 5 m straight behind.
            Vector3 offset = Quaternion.Euler(0f, bearing, 0f) * enemy.transform.forward * distance;
            Vector3 position = enemy.transform.position + offset;
            // Height is fixed at 1.1, and the velocity is cleared so the moved player does not
            // keep sliding.
            level.Player.transform.position = new Vector3(position.x, 1.1f, position.z);
            level.Body.linearVelocity = Vector3.zero;
        }

        static void HitBrawler(Level level, DamageType type, float amount, Vector3 from)
        {
            level.Player.transform.position = from;
            Collider body = level.Brawler.GetComponent<Collider>();
            // The hit point is the point of the brawler's collider nearest to the attacker, and
            // the two direction vectors run from that point to the attacker and back.
            Vector3 point = body.ClosestPoint(from);
            HitResolver.ResolveHit(body, new DamageInfo(amount, type, point, (from - point).normalized,
                (point - from).normalized, level.Player, level.Player));
        }

        static float Bearing(EnemyStateMachine enemy, Vector3 point)
        {
            Vector3 to = point - enemy.transform.position;
            // Flattening the offset onto the ground plane keeps height differences out of the
            // bearing; the result runs from 0 to 180.
            return Vector3.Angle(enemy.transform.forward, new Vector3(to.x, 0f, to.z));
        }

        /// <summary>
        /// Gives null when there is no action state, as for a dead enemy, or no substate.
        /// </summary>
        static string Action(EnemyStateMachine enemy) => enemy.CurrentActionState?.CurrentSubstate()?.DebugName;

        static string Path(EnemyBaseState state)
        {
            // Joins the state and each nested substate with /, as in Unaware/Idle; a null state
            // gives null.
            string path = state?.DebugName;
            for (EnemyBaseState sub = state?.CurrentSubstate(); sub != null; sub = sub.CurrentSubstate())
                path += "/" + sub.DebugName;
            return path;
        }

        static string Note(List<string> seen, string state)
        {
            // seen must already hold one entry; the callers seed it with the starting action.
            if (seen[seen.Count - 1] != state)
                seen.Add(state);
            return state;
        }

        static VelocityImpactDamageSource FindThrownRock(Level level)
        {
            foreach (var body in UnityEngine.Object.FindObjectsByType<VelocityImpactDamageSource>())
            {
                // Matches by the instigator that armed the body and returns the first match, or
                // null when there is none.
                if (body.LastArmedInstigator == level.Thrower.gameObject)
                    return body;
            }
            return null;
        }

        /// <summary>
        /// Sets one field of a fresh EnemyStatModifiers by name and returns that object for the
        /// profile or trait to take.
        /// </summary>
        static EnemyStatModifiers Modifiers(string field, float value) => Wire.Set(new EnemyStatModifiers(), field, value);

        static AlienEvolutionTrait Trait(params (string field, object value)[] fields) =>
            Assets.Create<AlienEvolutionTrait>("Test Trait", fields);

        internal static bool RunUntil(Func<bool> condition, float seconds)
        {
            // Time moves on by FrameTime per step. The condition is checked before each step and
            // once more at the end, so the result is true as soon as it holds, and false only if
            // it still fails after the given seconds.
            for (float t = 0f; t < seconds; t += Engine.FrameTime)
            {
                if (condition())
                    return true;
                Engine.Step();
            }
            return condition();
        }

        internal static string Capture(Action play)
        {
            var previous = Console.Out;
            var output = new System.IO.StringWriter();
            // The finally puts the old writer back even when play throws, so a failed assert does
            // not leave later tests writing into this buffer.
            Console.SetOut(output);
            try
            {
                play();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return output.ToString();
        }

        internal static string[] Lines(string output, string start) =>
            Array.FindAll(output.Split('\n'), line => line.StartsWith(start));
    }
}
