/*
 * Code-behind for a reusable XAML view whose whole layout comes from compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Templates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SideMenuTemplate : ContentView
	{
		public SideMenuTemplate()
		{
			// Builds the child elements from the markup; skipping it leaves the view empty.
			InitializeComponent ();
		}
	}
}
