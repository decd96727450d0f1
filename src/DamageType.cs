namespace Sytatia
{
    [System.Flags]
    public enum DamageType
    {
        None = 0,
        Bullet = 1 << 0,
        Impact = 1 << 1,
        MinorImpact = 1 << 2,
        Slash = 1 << 3,
        Energy = 1 << 4,
        Explosion = 1 << 5
    }
}
