/*
 * Compiled-XAML control that loads its layout, then binds to a new BottomBarViewModel.
 */
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomBottomBar
    {
        public CustomBottomBar()
        {
            InitializeComponent();
            // Each bar instance creates its own separate view model object.
            this.BindingContext = new Tecnicos.ViewModels.BottomBarViewModel();
        }
    }
}
