/*
 * Code-behind for a content view whose layout comes from XAML compiled at build time.
 */
using UXDivers.Artina.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomHeader : ContentView
    {
        public CustomHeader()
        {
            // Builds the elements declared in the XAML before anything uses them.
            InitializeComponent();
        }
    }
}
