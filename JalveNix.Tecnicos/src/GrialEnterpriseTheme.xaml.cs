/*
 * Resource dictionary whose constructor fills itself from its XAML through InitializeComponent.
 */
using Xamarin.Forms;

namespace JalveNix.Tecnicos

{
    public partial class GrialEnterpriseTheme : ResourceDictionary
    {
        public GrialEnterpriseTheme()
        {
            InitializeComponent();
        }
    }
}
