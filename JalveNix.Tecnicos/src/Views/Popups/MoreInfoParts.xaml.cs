/*
 * Shows a compiled-XAML popup page whose bindings read from a PopupRatViewModel built from the
 * given service order id and ratTypeInfo.
 */
namespace JalveNix.Tecnicos.Views.Popups  
{  
  
    using Rg.Plugins.Popup.Pages;  
    using Xamarin.Forms.Xaml;  
    using JalveNix.Tecnicos.ViewModels;  
  
    [XamlCompilation(XamlCompilationOptions.Compile)]  
    public partial class MoreInfoParts : PopupPage  
    {  
        public MoreInfoParts(int serviceOrderId , string ratTypeInfo)  
        {  
            InitializeComponent();  
            // Assigned after InitializeComponent, so the bindings declared in the XAML already
            // exist when they pick up this view model.
            BindingContext = new PopupRatViewModel(serviceOrderId, ratTypeInfo);  
        }  
  
    }  
}  
