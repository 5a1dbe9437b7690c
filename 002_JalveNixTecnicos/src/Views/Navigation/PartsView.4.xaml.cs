using JalveNix.Tecnicos.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartsView : ContentPage
    {
        
    }

}
