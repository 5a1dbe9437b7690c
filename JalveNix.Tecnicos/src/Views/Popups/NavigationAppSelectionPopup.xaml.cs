/*
 * A popup page (Rg.Plugins.Popup) whose layout comes entirely from its XAML markup, compiled at
 * build time.
 */
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationAppSelectionPopup : PopupPage
    {
        public NavigationAppSelectionPopup()
        {
            // Builds the controls declared in the XAML; without this call the popup would appear
            // empty.
            InitializeComponent();
        }
    }
}
