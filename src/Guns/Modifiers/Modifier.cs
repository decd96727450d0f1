/*
 * Defines a contract for objects that change a gun asset when applied.
 */
namespace Sytatia.Guns.Modifiers
{
    public interface Modifier
    {
        public void Apply(GunScriptableObject Gun);
    }
}
