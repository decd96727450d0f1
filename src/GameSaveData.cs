namespace Sytatia
{
    /// <summary>
    /// The one save record SaveSystem writes: every part GameManager gathers.
    /// </summary>
    [System.Serializable]
    public class GameSaveData
    {
        public SceneSaveData scene;
        public PlayerSaveData player;
        public PlayerHealthSaveData playerHealth;
        public ObjectConsumableData objects;
        public DualBladeSaveData dualBlade;
        public GunSaveData gun;
    }
}
