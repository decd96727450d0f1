/*
 * The states the glove state machine moves between, from unequipped through attracting, holding
 * and blasting.
 */
namespace Sytatia
{
    internal enum GloveState
    {
        Unequipped,
        Unequipping,
        Equipped,
        Equipping,
        ReadyAttract,
        Attract,
        Idle,
        Hold,
        ReleaseObject,
        ChargeBlast,
        Blast,
        BlastProjectile
    }
}
