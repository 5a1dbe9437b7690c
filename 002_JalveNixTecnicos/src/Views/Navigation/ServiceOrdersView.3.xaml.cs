using JalveNix.Tecnicos.Interfaces.UseCases;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.ViewModels;
using JalveNix.Tecnicos.Views.Templates;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ServiceOrdersView : ContentPage {
    /// <summary>
    /// Uses the app-wide view model, so list data and filter flags are shared with every other
    /// holder of App.serviceOrdersViewModel.
    /// </summary>
    public ServiceOrdersView() {
      this.InitializeComponent();

      this.BindingContext = this.viewModel = App.serviceOrdersViewModel;

      App.LoadServiceOrdersData();

      // These notifications are raised before the handler below is subscribed, so they update the
      // bindings without triggering Refresh.
      this.viewModel.OnPropertyChanged(nameof(this.viewModel.StatusOrigin));
      this.viewModel.OnPropertyChanged(nameof(this.viewModel.StatusDisp));
      this.viewModel.OnPropertyChanged(nameof(this.viewModel.StatusWarrant));

      this.viewModel.PropertyChanged += this.OnPropertyChanged;

      ServicesList.ItemTemplate = new DataTemplate(() => {
        return new ViewCell { View = new ServiceOrderItemTemplate() };
      });

      this.ResetListFilter();
    }

    #region OnPropertyChanged
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
      // Search text changes rebuild the list through SearchBar_OnTextChanged instead of here.
      if(e.PropertyName != nameof(this.viewModel.SearchText) && e.PropertyName != nameof(this.viewModel.FilterWarrant)) {
        this.Refresh();
      }
    }

    private bool FilterPredicate(ServiceOrderModel so) {
      // SearchText must not be null; an empty string matches every order.
      var searchStr = this.viewModel.SearchText.ToLower();
      // The fields are joined without separators, so a match can span two fields. A name ending
      // "ab" followed by an address starting "cd" matches "bcd".
      var str = string.Concat(so.CustomerName, so.CustomerAddress, so.OrderDetails, so.OrderTypeTxt, so.OrderStatusTxt);

      return str.ToLower().Contains(searchStr);
    }
    #endregion

    #region Filters
    private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e) {
      this.Refresh();
    }

    private void ResetListFilter() {
      this.viewModel.FilterWarrant = true;
      this.viewModel.FilterOutOfWarrant = true;

      this.Refresh();
    }

    private void Refresh() {
      var filteredSOList = new ArrayList();

      for(var i = 0; i < this.viewModel.ServicesList.Count; i++) {
        var so = this.viewModel.ServicesList[i];

        // An order stays when the flag for its own warranty state is set. With both flags false,
        // the list is empty.
        if(!(this.viewModel.FilterWarrant && so.InsideWarranty || this.viewModel.FilterOutOfWarrant && !so.InsideWarranty) || !this.FilterPredicate(so))
          continue;

        filteredSOList.Add(so);
      }

      ServicesList.ItemsSource = filteredSOList;
    }
    #endregion

    #region Events
    private async void OnScannerButton_Clicked(object sender, EventArgs e) {
      var customerDetailView = new ScannerView();
      await PopupNavigation.PushAsync(customerDetailView);
    }
    #endregion
  }
}
