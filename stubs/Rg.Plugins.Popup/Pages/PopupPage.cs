// Stands in for Rg.Plugins.Popup.Pages.PopupPage of the Rg.Plugins.Popup package.
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A content page shown above the current page. It is pushed on PopupNavigation's own stack,
    /// never on a NavigationPage. There is no screen, so the animation and the background tap are
    /// only kept.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get; set; }

        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}
