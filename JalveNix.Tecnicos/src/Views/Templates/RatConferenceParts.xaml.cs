/*
 * Code-behind for a reusable Xamarin.Forms view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatConferenceParts : ContentView
    {
        public RatConferenceParts()
        {
            // Builds the children declared in XAML; without this call the view renders empty.
            this.InitializeComponent();
        }
    }
}
