/*
 * Code-behind for a resource dictionary whose entries are declared in XAML.
 */
using Xamarin.Forms;

namespace JalveNix.Tecnicos
{
    public partial class GrialLightTheme : ResourceDictionary
    {
        public GrialLightTheme()
        {
            InitializeComponent();
        }
    }
}
