/*
 * Chooses which forests ActiveDirectory.GetForestNames yields: current, current plus trusted, or
 * one custom.
 */
namespace WelteNo
{
    public enum ForestOptionKind
    {
        Current = 0,
        CurrentAndTrused = 1,
        Custom = 2,
    }
}
