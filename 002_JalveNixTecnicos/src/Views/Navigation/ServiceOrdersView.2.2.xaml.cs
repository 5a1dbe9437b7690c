using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections;
using System.ComponentModel;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.ViewModels;
using JalveNix.Tecnicos.Views.Templates;
using JalveNix.Tecnicos.Interfaces.UseCases;
using System;
using Rg.Plugins.Popup.Services;

namespace JalveNix.Tecnicos.Views.Navigation {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ServiceOrdersView : ContentPage {
    public ServiceOrdersView() {
      this.InitializeComponent();

      // Shares the app-wide view model, so data and filter flags persist across page instances.
      this.BindingContext = viewModel = App.serviceOrdersViewModel;

      availabilityLabel.BindingContext = viewModel;

      App.LoadServiceOrdersData();

      // These notifications fire before the handler is subscribed, so they refresh bindings
      // without rebuilding the list.
      this.viewModel.OnPropertyChanged(nameof(this.viewModel.StatusOrigin));
      this.viewModel.OnPropertyChanged(nameof(this.viewModel.StatusDisp));
      this.viewModel.OnPropertyChanged(nameof(this.viewModel.StatusWarrant));

      this.viewModel.PropertyChanged += this.OnPropertyChanged;

      this.ServicesList.ItemTemplate = new DataTemplate(() => new ViewCell { View = new ServiceOrderItemTemplate() });

      this.ResetListFilter();

      // Only these two tenant types change the scanner button and availability label; every other
      // tenant keeps the XAML state.
      if (App.Configuration.BehaviorTypeTenant == Enums.BehaviorTypeTenant.DesenvolveServExclusDesenvolveTecnicoSolucoes)
      {
        RefreshSOVisibility(true);
      }
      else if (App.Configuration.BehaviorTypeTenant == Enums.BehaviorTypeTenant.ExpansaoFisicaTecnicosPropria)
      {
        RefreshSOVisibility(false);
      }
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
      string searchStr = this.viewModel.SearchText.ToLower();
      // Null fields concatenate as empty. With no separators, a match can span two fields: a name
      // ending "ab" followed by an address starting "cd" matches "bcd".
      var str = so.CustomerName + so.CustomerAddress + so.OrderDetails + so.OrderTypeTxt + so.OrderStatusTxt;

      return str.ToLower().Contains(searchStr);
    }

    public void RefreshSOVisibility(Boolean flag)
    {
          this.scannerBtn.IsEnabled = true;
          this.scannerBtn.IsVisible = true;
          // Without this, the button would be visible but would not receive taps.
          this.scannerBtn.InputTransparent = false;

          this.availabilityLabel.IsVisible = false;
    }
    #endregion
    #region Filters
    private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e) {
      Refresh();
    }

    private void ResetListFilter() {
      this.viewModel.FilterWarrant = true;
      this.viewModel.FilterOutOfWarrant = true;

      this.Refresh();
    }

    private void Refresh() {
      ArrayList filteredSOList = new ArrayList();

      for(int i = 0; i < this.viewModel.ServicesList.Count; i++) {
        var so = this.viewModel.ServicesList[i];

        // An order stays when the flag for its own warranty state is set. With both flags false,
        // the list is empty.
        if(!(this.viewModel.FilterWarrant && so.InsideWarranty || this.viewModel.FilterOutOfWarrant && !so.InsideWarranty) || !this.FilterPredicate(so))
          continue;

        filteredSOList.Add(so);
      }

      this.ServicesList.ItemsSource = filteredSOList;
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
