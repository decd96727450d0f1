namespace Sytatia
{
    public interface Destructable
    {
        float CurrentHealth { get; set; }
    }
}
