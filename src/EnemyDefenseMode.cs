namespace Sytatia
{
    public enum EnemyDefenseMode
    {
        Inactive = 0,
        Guarding,
        PerfectParryWindow
    }
}
