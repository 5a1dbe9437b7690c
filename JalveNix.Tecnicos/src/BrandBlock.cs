/*
 * Reusable Xamarin.Forms view with its layout declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos
{
	public partial class BrandBlock : ContentView
	{
		public BrandBlock()
		{
			// Loads the XAML markup; skipping it leaves the view empty.
			InitializeComponent();
		}
	}
}
