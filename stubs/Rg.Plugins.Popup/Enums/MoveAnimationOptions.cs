// Stands in for Rg.Plugins.Popup.Enums.MoveAnimationOptions of the Rg.Plugins.Popup package.
namespace Rg.Plugins.Popup.Enums
{
    /// <summary>
    /// Where a popup comes in from and goes out to.
    /// </summary>
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}
