namespace JalveNix.Tecnicos.Views.Popups {
    /// <summary>
    /// MoreInfoRat
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MoreInfoRat : global::Rg.Plugins.Popup.Pages.PopupPage {
        
        public MoreInfoRat(int serviceOrderId) {
            this.InitializeComponent();
            this.BindingContext = new JalveNix.Tecnicos.ViewModels.PopupRatViewModel(serviceOrderId, string.Empty);
        }
    }
}
