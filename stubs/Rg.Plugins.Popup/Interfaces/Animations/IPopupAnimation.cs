// Stands in for Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation of the Rg.Plugins.Popup package.
namespace Rg.Plugins.Popup.Interfaces.Animations
{
    /// <summary>
    /// The type of PopupPage.Animation.
    /// </summary>
    public interface IPopupAnimation
    {
    }
}
