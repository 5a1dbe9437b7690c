/*
 * Shows a popup that tells the user which service orders are still waiting to be synchronized.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceOrderPendent : PopupPage
    {
        public ServiceOrderPendent(string serviceOrders)
        {
            // Must run first, because it creates PendentLabel from the XAML.
            InitializeComponent();
            // The caller's text goes into the message unchanged, so the caller formats the list.
            PendentLabel.Text = $"As ordens de serviço {serviceOrders} ainda aguardam sincronização.";
        }
    }
}
