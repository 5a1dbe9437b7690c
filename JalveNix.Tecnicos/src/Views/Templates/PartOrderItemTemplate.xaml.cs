/*
 * Code-behind for a reusable view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartOrderItemTemplate : ContentView
    {
        public PartOrderItemTemplate()
        {
            // Builds the XAML children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
