namespace Sytatia
{
    /// <summary>
    /// Player combat actions the alien population can learn from. Values run 0..N-1 without gaps,
    /// because AlienCombatKnowledge indexes an array by them.
    /// </summary>
    public enum AlienCombatObservationType
    {
        DualBladeLightSlash = 0,
        DualBladeHeavySlash = 1,
        DualBladeBlock = 2,
        DualBladePerfectParry = 3,
        DualBladeDash = 4,
        GloveThrow = 5,
        GloveBlast = 6
    }
}
