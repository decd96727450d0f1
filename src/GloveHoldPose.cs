/*
 * Names the two poses the glove can hold an object in.
 */
namespace Sytatia
{
    public enum GloveHoldPose
    {
        Carry = 0,
        Large
    }
}
