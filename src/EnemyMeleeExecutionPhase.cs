namespace Sytatia
{
    public enum EnemyMeleeExecutionPhase
    {
        Disabled,
        Ready,
        Startup,
        DamageWindow,
        Recovery,
        Parried
    }
}
