namespace Sytatia
{
    internal enum EnemyStates
    {
        Alive,
        Dead,
        Grounded,
        Stationary,
        Unaware,
        Idle,
        Combat,
        FaceTarget,
        Melee,
        Throw,
        Defense,
        Staggered
    }
}
