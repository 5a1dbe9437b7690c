/*
 * Code-behind for a reusable view whose layout is compiled from XAML at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceOrderItemTemplate : ContentView
    {
        public ServiceOrderItemTemplate()
        {
            // Builds the XAML-defined children; they are null until this call runs.
            InitializeComponent();
        }
    }
}
