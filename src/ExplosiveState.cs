namespace Sytatia
{
    public enum ExplosiveState
    {
        Idle = 0,
        Primed,
        Exploded
    }
}
