/*
 * Popup page whose bindings come from a PopupRatViewModel built from the given service order id
 * and type text.
 */
using JalveNix.Tecnicos.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatAddSinglePart : PopupPage
    {
        public RatAddSinglePart(int serviceOrderId, string ratTypeInfo)
        {
            InitializeComponent();
            // Each popup builds its own view model, so no state carries over between openings.
            BindingContext = new PopupRatViewModel(serviceOrderId, ratTypeInfo);
        }
    }
}
