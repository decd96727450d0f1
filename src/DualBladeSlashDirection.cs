namespace Sytatia
{
    public enum DualBladeSlashDirection
    {
        None = 0,
        Right,
        UpRight,
        UpLeft,
        Left,
        DownLeft,
        Down,
        DownRight
    }
}
