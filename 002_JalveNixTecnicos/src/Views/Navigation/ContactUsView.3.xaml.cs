using Xamarin.Forms;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class ContactUsView : ContentPage
    {
        public ContactUsView()
        {
            // Loads the markup layout; skipping it leaves the page blank.
            InitializeComponent();
        }
    }
}
