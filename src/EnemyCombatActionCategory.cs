namespace Sytatia
{
    [System.Flags]
    public enum EnemyCombatActionCategory
    {
        None = 0,
        Melee = 1 << 0,
        Throw = 1 << 1,
        Defense = 1 << 2
    }
}
