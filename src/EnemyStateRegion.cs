namespace Sytatia
{
    public enum EnemyStateRegion
    {
        Life,
        Movement,
        Action
    }
}
