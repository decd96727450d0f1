using System.Linq;
using Sytatia.Example;
using UnityEngine;
using Xunit;

namespace Sytatia.Tests
{
    public class WeaponAndHudTests
    {
        // The health pickup (3 m south-east) heals a hurt player and is used up; at full health it stays.
        [Theory]
        [InlineData(0f, 100f, true)]
        [InlineData(40f, 85f, false)]
        public void HealthPickupHealsAHurtPlayer(float damage, float expected, bool stays)
        {
            Level level = Game.Start();
            level.Health.TakeDamage(damage);

            Game.WalkTo(level.HealthPickup.transform.position);

            Assert.Equal(expected, level.Health.CurrentHealth());
            Assert.Equal(stays, level.HealthPickup != null);
        }

        // Pistol ammo tops up an owned pistol's reserve to its cap (48) and stays when it cannot.
        [Theory]
        [InlineData(false, 24, 24, true)]
        [InlineData(true, 24, 36, false)]
        [InlineData(true, 40, 48, false)]
        [InlineData(true, 48, 48, true)]
        public void AmmoPickupTopsUpAnOwnedGun(bool owned, int reserve, int expected, bool stays)
        {
            Level level = Game.Start();
            GunScriptableObject pistol = Scenes.Assets.Pistol;
            if (owned)
                Game.WalkTo(level.GunPickup.transform.position);
            pistol.AmmoConfig.currentAmmo = reserve;

            Game.WalkTo(level.AmmoPickup.transform.position);

            Assert.Equal(expected, pistol.AmmoConfig.currentAmmo);
            Assert.Equal(stays, level.AmmoPickup != null);
        }

        // The pistol pickup makes the pistol owned and active, shown on the HUD;
        // a second pistol pickup only tops up its reserve (+6), and is used up even when full.
        [Fact]
        public void GunPickupArmsThePlayerAndASecondOneTopsUp()
        {
            Level level = Game.Start();
            GunScriptableObject pistol = Scenes.Assets.Pistol;
            GameObject second = Object.Instantiate(level.GunPickup, new Vector3(9f, 1f, -4.5f), Quaternion.identity);

            Game.WalkTo(level.GunPickup.transform.position);
            Assert.Same(pistol, level.Guns.ActiveGunScriptable);
            Assert.Equal(new[] { pistol }, level.Guns.CurrentGuns);
            Assert.Equal(Arsenal.WeaponMode.Gun, level.Arsenal.currentMode);
            Assert.Equal(1, level.Arsenal.currentID);
            Assert.Equal("12 / 24", level.AmmoText.text);

            Game.WalkTo(second.transform.position);
            Game.Play("frames 1");
            Assert.Equal(30, pistol.AmmoConfig.currentAmmo);
            Assert.Equal("12 / 30", level.AmmoText.text);
            Assert.True(second == null);
            Assert.Single(level.Guns.CurrentGuns);
        }

        // Taking the blades puts the gun away, and taking a gun puts the blades away with their crosshair.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BladesAndGunPutEachOtherAway(bool gunFirst)
        {
            Level level = Game.Start();

            Game.WalkTo((gunFirst ? level.GunPickup : level.BladesPickup).transform.position);
            Game.WalkTo((gunFirst ? level.BladesPickup : level.GunPickup).transform.position);
            Game.Play("seconds 0.6");

            Assert.Equal(gunFirst ? Arsenal.WeaponMode.DualBlade : Arsenal.WeaponMode.Gun, level.Arsenal.currentMode);
            Assert.Equal(gunFirst, level.Blades.IsDualBladeEquipped);
            Assert.Equal(gunFirst ? null : Scenes.Assets.Pistol, level.Guns.ActiveGunScriptable);
            Assert.Equal(gunFirst ? "" : "12 / 24", level.AmmoText.text);
            Assert.Equal(gunFirst ? "crosshair_blades" : "crosshair_dot", level.Crosshair.sprite.name);
            Assert.Single(level.Guns.CurrentGuns);
        }

        // The ObjectManager saves the level's saveable objects and, on load, replaces the
        // world's with the saved ones (health of breakables included).
        [Fact]
        public void ObjectManagerSavesAndRespawnsTheWorldObjects()
        {
            Level level = Game.Start();
            Breakable vase = level.Vase.GetComponent<Breakable>();
            vase.ApplyDamage(Hit(4f));
            var data = new ObjectConsumableData();
            ObjectManager.Instance.SaveData(ref data);
            Assert.Equal(7, data.consumableList.Count);
            Assert.Equal(4, data.destructableList.Count);
            string file = JsonUtility.ToJson(data);

            Game.WalkTo(level.BladesPickup.transform.position);
            Game.WalkTo(Vector3.zero);
            vase.ApplyDamage(Hit(10f));
            Game.Play("frames 1");
            Assert.Empty(Object.FindObjectsByType<DualBladePickup>());

            ObjectManager.Instance.LoadData(JsonUtility.FromJson<ObjectConsumableData>(file));
            Game.Play("frames 1");

            Assert.Equal(11, Object.FindObjectsByType<PrefabGuid>().Length);
            Assert.Equal(new Vector3(0f, 1f, 3f), Object.FindAnyObjectByType<DualBladePickup>().transform.position);
            Breakable restored = Object.FindObjectsByType<PrefabGuid>().Single(p => p.guid == "vase").GetComponent<Breakable>();
            Assert.Equal(6f, restored.CurrentHealth);
        }

        // The HUD shows health with a trailing chip, the ammo text, and the dash and block
        // cells (hidden without blades), each cell drawn with its glow.
        [Fact]
        public void HudShowsTheResources()
        {
            Level level = Game.Start();
            Assert.False(level.DashCells[0].gameObject.activeInHierarchy);
            Assert.False(level.BlockCells[0].gameObject.activeInHierarchy);
            Assert.Equal("", level.AmmoText.text);

            Game.WalkTo(level.BladesPickup.transform.position);
            Game.Play("seconds 0.6", "mouse 1800 0", "press Space", "frames 1");
            Assert.True(level.BlockCells[0].gameObject.activeInHierarchy);
            Assert.Equal(new[] { true, true, false }, level.DashCells.Select(Lit));
            Assert.Equal(new[] { true, true, true }, level.BlockCells.Select(Lit));
            // The glow repeats the cell's quad (6 vertices) 12 times on each of 2 rings, beneath it.
            Assert.Equal(6 * 25, level.DashCells[2].LastMesh.Count);

            level.Health.ApplyDamage(Hit(40f));
            Game.Play("frames 1");
            Assert.Equal(0.6f, level.HealthFront.fillAmount, 2);
            Assert.True(level.HealthBack.fillAmount > 0.95f);
            Game.Play("seconds 2");
            Assert.Equal(0.6f, level.HealthBack.fillAmount, 2);
        }

        static bool Lit(UnityEngine.UI.Image cell) => cell.color.g > 0.5f;

        static DamageInfo Hit(float amount) =>
            new DamageInfo(amount, DamageType.Slash, Vector3.zero, Vector3.back, Vector3.back, null, null);
    }
}
