namespace Sytatia
{
    public enum DualBladeHand
    {
        Right = 0,
        Left
    }
}
