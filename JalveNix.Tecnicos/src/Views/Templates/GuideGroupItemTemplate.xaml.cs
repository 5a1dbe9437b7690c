/*
 * Reusable Xamarin.Forms content view whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuideGroupItemTemplate : ContentView
    {
        public GuideGroupItemTemplate()
        {
            // Builds the controls declared in the XAML, so it must run before any named element is
            // used.
            InitializeComponent();
        }
    }
}
