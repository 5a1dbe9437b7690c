using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartOrdersView : ContentPage
    {
        public PartOrdersViewModel ViewModel { get; set; }

        /// <summary>
        /// isReload defaults to true and goes unchanged to the view model.
        /// </summary>
        public PartOrdersView(bool isReload = true)
        {
            InitializeComponent();
            ViewModel = new PartOrdersViewModel(isReload);
            BindingContext = ViewModel;

            // remove the default navigation bar
            NavigationPage.SetHasNavigationBar(this, false);
        }

        async void PartOrderSelected(object sender, ItemTappedEventArgs e)
        {
            // retrieve from the list the selected part order
            var item = ((ListView)sender).SelectedItem;

            // The tapped row must hold a PartOrder; a null selection makes the Id lookup below
            // throw.
            var selectedPartOrder = (PartOrder)item;

            // instance the part order details view
            var view = new DetailsPartOrdersView();
            // get the current viewmodel to use as binding context of the target view
            var viewModel = (PartOrdersViewModel)BindingContext;

            // get the complete item detail
            selectedPartOrder = await PartOrdersRequest.GetPartOrderItemAsync(selectedPartOrder.Id);

            // The detail page binds to this same view model instance, so SelectedOrder must hold
            // the fully loaded order before navigating.
            viewModel.SelectedOrder = selectedPartOrder;
            view.BindingContext = viewModel;

            // navigate to the selected part order details
            NavigationHelper.NavigateAsync(view);
        }
    }
}
