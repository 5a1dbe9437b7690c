using JalveNix.Tecnicos.ViewModels.Navigation;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class ContactUsView : ContentPage
    {
        /// <summary>
        /// Sets no BindingContext; LoggedUser and SendMessageCommand bindings need one assigned.
        /// </summary>
        public ContactUsView()
        {
            InitializeComponent();
        }
    }
}
