/*
 * Page that displays a caller-supplied image with the navigation bar hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailsImageView : ContentPage
    {
        public DetailsImageView(ImageSource imageSource)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // This must follow InitializeComponent, which creates imgDetails from the XAML markup.
            imgDetails.Source = imageSource;
        }
    }
}
