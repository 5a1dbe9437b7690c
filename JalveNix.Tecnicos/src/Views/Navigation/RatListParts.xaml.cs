/*
 * Lists a service order's parts on a page without a navigation bar, bound to a RatPartViewModel
 * built from the order, a type string and an optional equipment model id. Ticking or clearing a
 * row's check box records that part's selection.
 */
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatListParts : ContentPage
    {
        public RatPartViewModel ViewModel { get; set; }
        public RatListParts(ServiceOrder serviceOrder, string ratTypeInfo, int? equipmentModelId)
        {
            InitializeComponent();
            // Rows are built in code by CreatePartCell.
            PartsListView.ItemTemplate = new DataTemplate(CreatePartCell);
            ViewModel = new RatPartViewModel(serviceOrder, ratTypeInfo, equipmentModelId);
            BindingContext = ViewModel;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            CheckBox partItem = sender as CheckBox;
            // The check box's AutomationId holds the part id as text, so int.Parse throws on a
            // non-numeric value. Waiting on Result blocks this handler until the returned
            // selected-items text arrives.
            ViewModel.TextSelectedItens = Task.Run(async () => await RatRequest.UpdatePartSelectedIdAsync(int.Parse(partItem.AutomationId), partItem.IsChecked)).Result;
            BindingContext = ViewModel;
        }
    }
}
