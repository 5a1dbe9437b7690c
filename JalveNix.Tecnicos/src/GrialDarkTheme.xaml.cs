/*
 * Resource dictionary code-behind whose constructor loads the resources declared in its paired
 * XAML.
 */
using Xamarin.Forms;

namespace JalveNix.Tecnicos
{
    public partial class GrialDarkTheme : ResourceDictionary
    {
        public GrialDarkTheme()
        {
            InitializeComponent();
        }
    }
}
