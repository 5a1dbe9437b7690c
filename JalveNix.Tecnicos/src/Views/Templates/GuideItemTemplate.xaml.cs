/*
 * Code-behind for a Xamarin.Forms view whose content comes from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Templates
{
    public partial class GuideItemTemplate : ContentView
    {
        public GuideItemTemplate()
        {
            // Builds the XAML-declared elements; they stay unset until this runs.
            InitializeComponent();
        }
    }
}
