/*
 * Ammo counts of one gun in a save, keyed by its ID.
 */
namespace Sytatia
{
    [System.Serializable]
    public struct GunAmmoSaveData
    {
        public int gunID;
        public int currentClip;
        public int currentAmmo;
    }
}
