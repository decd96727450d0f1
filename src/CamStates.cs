namespace Sytatia
{
    internal enum CamStates
    {
        idle,
        aim
    }
}
