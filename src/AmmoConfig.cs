namespace Sytatia
{
    /// <summary>
    /// A gun's ammunition, held on its GunScriptableObject so pickups and the HUD share one instance.
    /// </summary>
    [System.Serializable]
    public class AmmoConfig
    {
        public int currentClip;
        public int clipSize;
        /// <summary>Reserve ammunition outside the clip.</summary>
        public int currentAmmo;
        public int maxAmmo;
    }
}
