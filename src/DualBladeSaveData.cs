namespace Sytatia
{
    [System.Serializable]
    public struct DualBladeSaveData
    {
        public bool ownsDualBlade;
        public int dualBladeID;
    }
}
