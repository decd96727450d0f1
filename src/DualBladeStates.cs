namespace Sytatia
{
    internal enum DualBladeStates
    {
        idle,
        ready,
        lightSlash,
        heavySlash,
        heavyCharge,
        parry,
        parriedRecoil,
        stow
    }
}
