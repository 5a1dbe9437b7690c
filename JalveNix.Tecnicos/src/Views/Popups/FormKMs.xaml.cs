/*
 * Popup page built from compiled XAML and bound to a view model for one service order.
 */
using JalveNix.Tecnicos.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormKMs : PopupPage
    {
        public FormKMs(int serviceOrderId)
        {
            InitializeComponent();
            // Each popup instance gets its own view model for the order id it was opened with.
            BindingContext = new RatKmSettingsViewModel(serviceOrderId);
        }
    }
}
