// Stands in for UXDivers.Artina.Shared.Button of the Grial UI kit.
namespace UXDivers.Artina.Shared
{
    /// <summary>
    /// Grial's button: a Forms button.
    /// </summary>
    public class Button : Xamarin.Forms.Button
    {
    }
}
