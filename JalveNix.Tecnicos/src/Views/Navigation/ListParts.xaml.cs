/*
 * Builds the compiled XAML page, binds it to a new ListPartsViewModel and hides the navigation
 * bar.
 */
using JalveNix.Tecnicos.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListParts : ContentPage
    {
        public ListPartsViewModel ViewModel { get; set; }
        public ListParts()
        {
            InitializeComponent();

            ViewModel = new ListPartsViewModel();
            // XAML bindings resolve against this object, so the public ViewModel and
            // BindingContext refer to the same instance.
            BindingContext = ViewModel;
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
