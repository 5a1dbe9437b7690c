// Stands in for UXDivers.Effects.Effects of the UXDivers.Effects assembly shipped with Grial (Android build).
namespace UXDivers.Effects
{
    /// <summary>
    /// The type the activity names to have the effects assembly loaded. No effect is drawn
    /// without a screen.
    /// </summary>
    public static class Effects
    {
    }
}
