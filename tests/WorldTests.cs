/*
 * Exercises how world objects take damage and react: breakables and crates, explosive barrels and
 * their fuses, thrown bodies that hurt on impact, spears that embed and come loose, and the
 * effects and sounds of surface impacts. Most tests bypass the weapons and call
 * HitResolver.ResolveHit through the Hit helper, or launch a body with Throw, which sets its pose
 * and velocity and arms it for a thrower. Slash and Game.Play drive real input where the blades
 * are involved. Sound lines are read from captured console output through helpers on EnemyTests,
 * which also supplies RunUntil for waiting on a condition.
 */
using System;
using System.Collections.Generic;
using Sytatia.Example;
using UnityEngine;
using Xunit;

namespace Sytatia.Tests
{
    /// <summary>Breakables, crates, explosives, thrown bodies, sharp bodies, surface impacts.</summary>
    public class WorldTests
    {
        [Fact]
        public void VaseBreaksUnderTheBlades()
        {
            Level level = Game.Start();
            Game.WalkTo(level.BladesPickup.transform.position);
            // South of the vase, the right blade in line with it.
            level.Player.transform.position = new Vector3(3.65f, 1.1f, 3.9f);
            Game.Play("mouse 0 -450 5", "seconds 0.3");

            Slash();
            Game.Play("frames 1");

            Assert.True(level.Vase == null);
        }

        /// <summary>
        /// The vase starts at 10 health: a slash of 4 leaves 6, a slash of 10 breaks it at 0, and a
        /// hit of type None is ignored, so it keeps all 10.
        /// </summary>
        [Theory]
        [InlineData(DamageType.Slash, 4f, 6f)]
        [InlineData(DamageType.Slash, 10f, 0f)]
        [InlineData(DamageType.None, 50f, 10f)]
        public void VaseLosesHealthToTypedHitsAndBreaksAtZero(DamageType type, float amount, float left)
        {
            Level level = Game.Start();
            var vase = level.Vase.GetComponent<Breakable>();

            Hit(level.Vase, type, amount, level.Vase.transform.position + Vector3.forward);
            Game.Play("frames 1");

            Assert.Equal(left, vase.CurrentHealth);
            Assert.Equal(left == 0f, vase.IsBroken);
            Assert.Equal(left == 0f, level.Vase == null);
        }

        /// <summary>
        /// Each row sets one private field through Wire.Set: accepting only Explosion ignores a
        /// slash of 50; listing Impact as instant-break breaks on 1 damage; a 5-point minimum
        /// ignores a hit of 4.
        /// </summary>
        [Theory]
        [InlineData("acceptedDamageTypes", DamageType.Explosion, DamageType.Slash, 50f, false)]
        [InlineData("instantBreakDamageTypes", DamageType.Impact, DamageType.Impact, 1f, true)]
        [InlineData("minimumDamagePerHit", 5f, DamageType.Slash, 4f, false)]
        public void BreakRulesFilterHits(string rule, object value, DamageType type, float amount, bool broken)
        {
            Level level = Game.Start();
            var vase = Wire.Set(level.Vase.GetComponent<Breakable>(), rule, value);

            Hit(level.Vase, type, amount, level.Vase.transform.position + Vector3.forward);

            Assert.Equal(broken, vase.IsBroken);
            // A filtered hit must leave the full starting health of 10, not a reduced value.
            Assert.Equal(broken ? 0f : 10f, vase.CurrentHealth);
        }

        [Fact]
        public void CrateBreaksIntoLootTheObjectManagerTracks()
        {
            Level level = Game.Start();
            Game.WalkTo(level.BladesPickup.transform.position);
            Vector3 crate = level.Crate.transform.position;
            Game.WalkTo(crate, 1.4f);
            Game.Play("seconds 0.3", "mouse 0 -250 5");

            // Two slashes are needed here; the crate is expected to be gone after the second.
            Slash();
            Slash();

            Assert.True(level.Crate == null);
            var data = new ObjectConsumableData();
            ObjectManager.Instance.SaveData(ref data);
            // Loot is matched by being saved at exactly the crate's old position; the crate itself
            // must be gone from the destructable list, so it is not respawned on load.
            List<ConsumableData> loot = data.consumableList.FindAll(item => item.position == crate);
            Assert.Equal(2, loot.Count);
            Assert.All(loot, item => Assert.Contains(item.guid, new[] { "pickup-health", "pickup-ammo-pistol" }));
            Assert.DoesNotContain(data.destructableList, item => item.guid == "crate");
        }

        [Fact]
        public void BarrelExplodesAndLightsTheNextOnesFuse()
        {
            Level level = Game.Start();
            Explosive first = level.Barrels[0].GetComponent<Explosive>();
            Explosive second = level.Barrels[1].GetComponent<Explosive>();
            float firstTime = 0f, secondTime = 0f;
            // The Broken handlers record when each barrel went, so the gap between the two
            // explosions can be checked at the end.
            first.Broken += hit => firstTime = Time.time;
            second.Broken += hit => secondTime = Time.time;
            Game.WalkTo(level.BladesPickup.transform.position);
            // Approaching from the +z side first makes the final walk and the slash come from that
            // side of the barrel.
            Game.WalkTo(first.transform.position + new Vector3(0f, 0f, 2f));
            Game.WalkTo(first.transform.position, 1.5f);
            Game.Play("seconds 0.3", "mouse 0 -250 5");
            // Recorded so that the knockback can be checked as at least 0.3 m of extra distance
            // from the barrel.
            Vector3 before = level.Player.transform.position;

            Slash();

            Assert.Equal(ExplosiveState.Exploded, first.State);
            Assert.Equal(ExplosiveState.Primed, second.State);
            Assert.True(level.Health.CurrentHealth() < 100f);
            Assert.True(Vector3.Distance(level.Player.transform.position, first.transform.position) >
                Vector3.Distance(before, first.transform.position) + 0.3f);
            Assert.True(EnemyTests.RunUntil(() => second.State == ExplosiveState.Exploded, 2f));
            // The 1.5 s gap, to one decimal, matches the fuse length bracketed by the 1.4 s and
            // 1.6 s checks in the next test.
            Assert.Equal(1.5f, secondTime - firstTime, 1);
        }

        /// <summary>
        /// Impact 5 does nothing, Impact 12 primes the fuse, Impact 25 explodes at once, and any
        /// Explosion hit, even 1, primes. The state must hold through 1.4 s and have settled by 1.6
        /// s.
        /// </summary>
        [Theory]
        [InlineData(DamageType.Impact, 5f, ExplosiveState.Idle, ExplosiveState.Idle)]
        [InlineData(DamageType.Impact, 12f, ExplosiveState.Primed, ExplosiveState.Exploded)]
        [InlineData(DamageType.Impact, 25f, ExplosiveState.Exploded, ExplosiveState.Exploded)]
        [InlineData(DamageType.Explosion, 1f, ExplosiveState.Primed, ExplosiveState.Exploded)]
        public void HitThatLeavesNoMoreThanItselfLightsTheFuse(DamageType type, float amount,
            ExplosiveState now, ExplosiveState afterFuse)
        {
            Level level = Game.Start();
            Explosive barrel = level.Barrels[0].GetComponent<Explosive>();

            Hit(level.Barrels[0], type, amount, level.Barrels[0].transform.position + Vector3.back);
            Assert.Equal(now, barrel.State);
            Game.Play("seconds 1.4");
            Assert.Equal(now, barrel.State);
            Game.Play("seconds 0.2");

            Assert.Equal(afterFuse, barrel.State);
        }

        // The explosion's OverlapSphere finds what is in range and not what is out of it;
        // what is in range but behind a wall is spared.
        [Fact]
        public void ExplosionReachesWhatIsInRangeAndInSight()
        {
            Level level = Game.Start();
            Vector3 center = level.Barrels[0].transform.position;
            // The rock sits 2 m out on +z in the open; the box sits 2 m out on -z behind the
            // shield placed 1 m out, so only the rock should be pushed.
            level.Rock.transform.position = center + new Vector3(0f, -0.4f, 2f);
            level.Box.transform.position = center + new Vector3(0f, -0.3f, -2f);
            var shield = new GameObject("Shield");
            shield.transform.position = center + new Vector3(0f, 0.4f, -1f);
            shield.transform.localScale = new Vector3(2f, 2f, 0.2f);
            shield.AddComponent<BoxCollider>();
            // A copy of the second barrel 4.6 m away should stay idle, outside the blast's reach.
            Explosive far = UnityEngine.Object.Instantiate(level.Barrels[1], center + new Vector3(0f, 0f, 4.6f),
                Quaternion.identity).GetComponent<Explosive>();

            Hit(level.Barrels[0], DamageType.Impact, 25f, center + Vector3.back);

            // The nearby second barrel is expected to be primed rather than exploded.
            Assert.Equal(ExplosiveState.Primed, level.Barrels[1].GetComponent<Explosive>().State);
            Assert.Equal(ExplosiveState.Idle, far.State);
            Assert.True(level.Rock.GetComponent<Rigidbody>().linearVelocity.z > 1f);
            Assert.Equal(Vector3.zero, level.Box.GetComponent<Rigidbody>().linearVelocity);
        }

        // The box's OnCollisionEnter reaches its RigidbodyImpactReporter with its closing speed.
        [Fact]
        public void ThrownBoxHurtsTheBrawlerAndItself()
        {
            Level level = Game.Start();
            var box = level.Box.GetComponent<VelocityImpactDamageSource>();
            // A Breakable is added so the box's own damage from the impact can be measured.
            var boxHealth = level.Box.AddComponent<Breakable>();
            Throw(level.Box, new Vector3(0f, 1.4f, 7f), new Vector3(0f, 0f, 20f), level.Player);

            Assert.True(EnemyTests.RunUntil(() => box.LastImpactClosingSpeed > 0f, 1f));

            Assert.InRange(box.LastImpactClosingSpeed, 19.5f, 20.5f);
            // Damage scales linearly from 0 at 6 m/s to full at 25 m/s. At 20 m/s the scale is
            // 14/19 ≈ 0.737, so the brawler loses about 22.1 of 100 and the box loses about 3.7 of
            // its 15.
            float scale = Mathf.InverseLerp(6f, 25f, box.LastImpactClosingSpeed);
            Assert.Equal(100f - 30f * scale, level.Brawler.Health.CurrentHealth, 3);
            Assert.Equal(15f - 5f * scale, boxHealth.CurrentHealth, 3);
            // The box must be disarmed after its first impact.
            Assert.False(box.IsArmed);
        }

        [Theory]
        [InlineData(5f, "Player", false)]  // too slow to hurt
        [InlineData(20f, "", false)]       // never armed
        [InlineData(20f, "Brawler", false)] // cannot hurt whoever threw it
        [InlineData(20f, "Player", true)]
        public void ThrownBodyHurtsOnlyWhenArmedFastAndNotItsThrower(float speed, string thrower, bool hurts)
        {
            Level level = Game.Start();
            // An empty thrower name maps to null, so Throw leaves the rock unarmed.
            GameObject instigator = thrower == "Player" ? level.Player : thrower == "Brawler" ? level.Brawler.gameObject : null;
            Throw(level.Rock, new Vector3(0f, 1.4f, 7.6f), new Vector3(0f, 0f, speed), instigator);

            Game.Play("seconds 0.3");

            Assert.Equal(hurts, level.Brawler.Health.CurrentHealth < 100f);
        }

        [Theory]
        [InlineData(false, 0.25f, 0.25f)] // guard: a quarter of the damage, slow rebound
        [InlineData(true, 0f, 1f)]        // perfect parry: no damage, full rebound
        public void SpearStrikingTheGuardRebounds(bool parry, float damageShare, float reboundShare)
        {
            Level level = Game.Start();
            var spear = level.Spear.GetComponent<VelocityImpactDamageSource>();
            // Guard must start successfully, or the rows below would test an unguarded hit.
            Assert.True(level.Brawler.Defense.BeginDefense(Scenes.Assets.Guard));
            if (parry)
                level.Brawler.Defense.OpenParryWindow();
            Throw(level.Spear, new Vector3(0f, 1.4f, 7f), new Vector3(0f, 0f, 20f), level.Player);

            Assert.True(EnemyTests.RunUntil(() => spear.LastImpactClosingSpeed > 0f, 1f));

            float speed = spear.LastImpactClosingSpeed;
            // With the same 6 to 25 m/s scale as the box test, the guard lets through a quarter of
            // that damage and the parry lets none through.
            float damage = 30f * Mathf.InverseLerp(6f, 25f, speed) * damageShare;
            Assert.Equal(100f - damage, level.Brawler.Health.CurrentHealth, 3);
            // The spear bounces back along -z at the share of its closing speed given by the row.
            Assert.Equal(-speed * reboundShare, level.Spear.GetComponent<Rigidbody>().linearVelocity.z, 1);
            Assert.False(level.Spear.GetComponent<SharpObjectEmbedding>().IsEmbedded);
        }

        [Fact]
        public void SpearSticksInTheWallUntilTheGlovePullsItFree()
        {
            Level level = Game.Start();
            var embedding = level.Spear.GetComponent<SharpObjectEmbedding>();
            Throw(level.Spear, new Vector3(-9f, 1.6f, 0f), new Vector3(-15f, 0f, 0f), level.Player);
            Game.Play("seconds 1");

            Assert.True(embedding.IsEmbedded);
            // Staying at y 1.6, the height it was thrown at, shows that it stuck where it hit
            // instead of falling.
            Assert.Equal(1.6f, level.Spear.transform.position.y, 1);

            Game.WalkTo(new Vector3(-8f, 1f, 0f));
            // Two F presses three frames apart, the same pattern
            // HitsShowTheirSurfaceEffectAndSound uses to grab and release a body with the glove.
            Game.Play("press F", "frames 3", "press F", "seconds 1.5");

            Assert.False(embedding.IsEmbedded);
            Assert.Same(level.Spear, level.Glove.heldObject);
        }

        [Theory]
        [InlineData(5f, true, -1f, false)]  // too slow
        [InlineData(15f, false, -1f, false)] // not armed
        [InlineData(15f, true, 1f, false)]   // the floor is not embeddable
        [InlineData(15f, true, -1f, true)]
        public void SpearEmbedsOnlyArmedFastAndInAnEmbeddableSurface(float speed, bool armed, float downward, bool embedded)
        {
            Level level = Game.Start();
            // Only the signs of the row's value matter: positive drops the spear straight down
            // onto the floor from 1.5 m; negative flies it west from x -10.5.
            Vector3 velocity = downward > 0f ? new Vector3(0f, -speed, 0f) : new Vector3(-speed, 0f, 0f);
            Vector3 start = downward > 0f ? new Vector3(-9f, 1.5f, 0f) : new Vector3(-10.5f, 1.6f, 0f);
            Throw(level.Spear, start, velocity, armed ? level.Player : null);

            Game.Play("seconds 0.5");

            Assert.Equal(embedded, level.Spear.GetComponent<SharpObjectEmbedding>().IsEmbedded);
        }

        [Fact]
        public void SpearInACrateComesLooseWhenTheCrateBreaks()
        {
            Level level = Game.Start();
            var embedding = level.Spear.GetComponent<SharpObjectEmbedding>();
            // Mask value 1 selects layer 0 alone; the spear must embed in the crate, so the crate
            // has to be on that layer.
            Wire.Set(embedding, "embeddableLayers", (LayerMask)1);
            Throw(level.Spear, new Vector3(4f, 0.8f, 4.3f), new Vector3(0f, 0f, -15f), level.Player);
            Game.Play("seconds 0.3");
            Assert.True(embedding.IsEmbedded);
            // The spear's near end rests at z 3.5 instead of passing through the crate.
            Assert.Equal(3.5f, level.Spear.GetComponent<Collider>().bounds.min.z, 1);

            // A 30-point slash breaks the crate; the spear then has to turn non-kinematic again
            // and fall below 0.3 m.
            Hit(level.Crate, DamageType.Slash, 30f, new Vector3(4f, 0.5f, 1f));
            Game.Play("seconds 0.5");

            Assert.False(embedding.IsEmbedded);
            Assert.False(level.Spear.GetComponent<Rigidbody>().isKinematic);
            Assert.True(level.Spear.transform.position.y < 0.3f);
        }

        // Each hit shows its surface effect and sound, the minor one for a slow impact.
        [Fact]
        public void HitsShowTheirSurfaceEffectAndSound()
        {
            Level level = Game.Start();
            string output = EnemyTests.Capture(() =>
            {
                // Attract the box, drop it (slow), attract it again and throw it hard at the floor.
                Game.Play("mouse -900 0 10", "frames 2", "press F", "frames 3", "press F", "seconds 1.2");
                Game.Play("press F", "frames 3", "press F", "seconds 1");
                Game.Play("mouse 0 -300 5", "press F", "frames 3", "press F", "seconds 1.2");
                Game.Play("mouse 0 -450 5", "press F", "seconds 1");
                // Charge and fire the plasma blast at the wall, over the box's pedestal.
                Game.Play("mouse 100 750 10", "hold F", "seconds 1", "release F", "seconds 1");
                // Pick up the blades and slash the crate.
                Game.WalkTo(level.BladesPickup.transform.position);
                Game.WalkTo(level.Crate.transform.position, 1.4f);
                Game.Play("mouse 0 -250 5");
                Slash();
            });

            // Both impact sounds must come from near floor height, below 0.2 m.
            Assert.Contains(EnemyTests.Lines(output, "[audio] impact_minor at"), line => Height(line) < 0.2f);
            Assert.Contains(EnemyTests.Lines(output, "[audio] impact_heavy at"), line => Height(line) < 0.2f);
            // The plasma sound is expected at x -12, where the blast meets the wall.
            Assert.NotEmpty(EnemyTests.Lines(output, "[audio] impact_plasma at (-12.00"));
            Assert.NotEmpty(EnemyTests.Lines(output, "[audio] impact_slash at"));
            Assert.NotNull(Find("fx_impact_slash(Clone)"));
        }

        [Theory]
        [InlineData(DamageType.Slash, true, "fx_impact_slash(Clone)", "impact_slash")]
        [InlineData(DamageType.MinorImpact, false, "fx_impact_minor(Clone)", null)]
        [InlineData(DamageType.Bullet, true, null, null)]
        public void SurfaceImpactPlaysTheEntryOfTheHitsType(DamageType type, bool playAudio, string effect, string clip)
        {
            Game.Start();
            // The hit sits at (1, 0, 2) with an up normal, which the spawned effect's position and
            // forward must copy.
            var hit = new DamageInfo(1f, type, new Vector3(1f, 0f, 2f), Vector3.up, Vector3.down, null, null);
            // The first BoxCollider found is taken to be the floor surface.
            Collider floor = UnityEngine.Object.FindAnyObjectByType<BoxCollider>();

            string output = EnemyTests.Capture(() => SurfaceImpactSystem.Instance.PlayImpact(floor, hit, playAudio));

            // With no effect expected, any name starting with "fx_" is searched for, and none may
            // exist.
            Transform spawned = Find(effect ?? "fx_");
            Assert.Equal(effect, spawned?.name);
            if (spawned != null)
            {
                Assert.Equal(new Vector3(1f, 0f, 2f), spawned.position);
                Assert.True(Vector3.Angle(Vector3.up, spawned.forward) < 0.1f);
                // The spawned effect is expected to remove itself within 1.1 s.
                Game.Play("seconds 1.1");
                Assert.True(spawned == null);
            }
            // Carriage returns are stripped so the exact expected line matches whatever newline
            // the console writes.
            Assert.Equal(clip == null ? "" : $"[audio] {clip} at (1.00, 0.00, 2.00)\n", output.Replace("\r", ""));
        }

        // The y of a sound line "[audio] clip at (x, y, z)".
        static float Height(string line) =>
            float.Parse(line.Split('(')[1].Split(',')[1], System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// The button is held for four frames, then released, and 0.6 s more lets the swing land.
        /// </summary>
        static void Slash() => Game.Play("hold mouse0", "frames 4", "release mouse0", "seconds 0.6");

        static void Hit(GameObject target, DamageType type, float amount, Vector3 from)
        {
            Collider collider = target.GetComponent<Collider>();
            // The hit lands on the target's surface point nearest to from, and the two vectors
            // passed are the unit direction from that point back toward from and its opposite.
            Vector3 point = collider.ClosestPoint(from);
            HitResolver.ResolveHit(collider, new DamageInfo(amount, type, point, (from - point).normalized,
                (point - from).normalized, null, null));
        }

        // Sends a loose body off from a point with a velocity, armed for the thrower as the glove and emitter do.
        static void Throw(GameObject body, Vector3 from, Vector3 velocity, GameObject thrower)
        {
            body.transform.position = from;
            // The body faces along its flight so a spear leads with its point.
            body.transform.rotation = Quaternion.LookRotation(velocity);
            body.GetComponent<Rigidbody>().linearVelocity = velocity;
            // Only an armed body can hurt; a null thrower leaves it unarmed, as the unarmed rows
            // in the theories rely on.
            if (thrower != null)
                body.GetComponent<VelocityImpactDamageSource>().Arm(thrower);
        }

        static Transform Find(string name)
        {
            // The first transform whose name starts with the prefix is returned, in the order
            // FindObjectsByType gives, or null if there is none.
            foreach (Transform candidate in UnityEngine.Object.FindObjectsByType<Transform>())
            {
                if (candidate.name.StartsWith(name))
                    return candidate;
            }
            return null;
        }
    }
}
