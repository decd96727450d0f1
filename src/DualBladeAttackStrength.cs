namespace Sytatia
{
    public enum DualBladeAttackStrength
    {
        None = 0,
        Light,
        Heavy
    }
}
