/*
 * Popup page whose bindings come from a HistoricViewModel, which is built from the codeProtocolo
 * given to the constructor after the XAML is loaded.
 */
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailsHistoricView : PopupPage
    {
        public DetailsHistoricView(int codeProtocolo)
        {
            InitializeComponent();
            BindingContext = new HistoricViewModel(codeProtocolo);
        }
    }
}
