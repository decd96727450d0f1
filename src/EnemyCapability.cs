namespace Sytatia
{
    [System.Flags]
    public enum EnemyCapability
    {
        None = 0,
        GroundMovement = 1 << 0,
        MeleeAttack = 1 << 1,
        ThrowAttack = 1 << 2,
        Blocking = 1 << 3,
        Aim = 1 << 4,

        // Older names, still granted by the fallbacks in EnemyRuntimeProfile and EnemyStateMachine.
        Locomotion = GroundMovement,
        Melee = MeleeAttack
    }
}
