namespace Sytatia
{
    public enum DualBladeAnimationType
    {
        Idle,
        Equip,
        Stow,
        Ready,
        Slash,
        HeavyCharge,
        Parry,
        ParriedRecoil
    }
}
