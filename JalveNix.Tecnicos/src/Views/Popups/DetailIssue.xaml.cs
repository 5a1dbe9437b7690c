/*
 * Shows a service order in a popup page, whose XAML bindings read from a view model built from
 * that order.
 */
using JalveNix.Tecnicos.Models;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailIssue : PopupPage
    {
        public DetailIssue(ServiceOrder serviceOrder)
        {
            InitializeComponent();
            // Each popup instance gets its own view model, built from the order passed in.
            BindingContext = new ViewModels.DetailIssueViewModel(serviceOrder);
        }
    }
}
