/*
 * Shows a filter page whose bindings come from a RatPartViewModel built from the service order and
 * type text. Each category, equipment or coverage checkbox change is sent to RatRequest with the
 * box's AutomationId and new checked state, and the handler waits for that update to finish.
 */
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatFilterParts : ContentPage
    {
        public RatPartViewModel ViewModel { get; set; }

        public RatFilterParts(ServiceOrder serviceOrder, string ratTypeInfo)
        {
            InitializeComponent();

            ViewModel = new RatPartViewModel(serviceOrder, ratTypeInfo, null);
            BindingContext = this.ViewModel;

            // Hides the navigation bar for this page only.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }

        private void Category_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // AutomationId is used as the id of the item whose selection changes.
            var item = sender as CheckBox;

            // Wait blocks the event handler until the update completes.
            Task.Run(async () =>
            {
                await RatRequest.UpdateCategorySelectedIdAsync(item.AutomationId, item.IsChecked);
            }).Wait();
        }

        private void Equipment_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var item = sender as CheckBox;

            // Same pattern as the category handler, for equipment.
            Task.Run(async () =>
            {
                await RatRequest.UpdateEquipmentSelectedIdAsync(item.AutomationId, item.IsChecked);
            }).Wait();
        }

        private void Coverage_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var item = sender as CheckBox;

            // Same pattern again, for coverage.
            Task.Run(async () =>
            {
                await RatRequest.UpdateCoverageSelectedIdAsync(item.AutomationId, item.IsChecked);
            }).Wait();
        }
    }
}
