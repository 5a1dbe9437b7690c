/*
 * Code-behind for a XAML resource dictionary; constructing it loads the declared entries.
 */
using Xamarin.Forms;

namespace JalveNix.Tecnicos
{
    public partial class MyAppTheme : ResourceDictionary
    {
        public MyAppTheme()
        {
            InitializeComponent();
        }
    }
}
