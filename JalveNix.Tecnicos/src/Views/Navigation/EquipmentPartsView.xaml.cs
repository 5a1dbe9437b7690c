/*
 * Shows the consumable parts of a service order's equipment, with its own view model as the
 * binding context and no navigation bar.
 */
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentPartsView : ContentPage
    {
        public EquipmentPartsViewModel ViewModel { get; set; }

        /// <summary>
        /// Consumable parts of the order's equipment, grouped by type.
        /// </summary>
        public EquipmentPartsView(ServiceOrder serviceOrder)
        {
            InitializeComponent();
            // Created after InitializeComponent, so the XAML bindings resolve once BindingContext
            // is set on the next line.
            ViewModel = new EquipmentPartsViewModel(serviceOrder);
            BindingContext = ViewModel;
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
