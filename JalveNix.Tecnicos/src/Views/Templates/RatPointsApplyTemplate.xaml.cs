/*
 * Handles a button tap by sending the point id and quantity stored on the button to RatServices,
 * logging an analytics event, then broadcasting "ReloadRat" so subscribers refresh.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalveNix.Tecnicos.Services;

namespace JalveNix.Tecnicos.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatPointsApplyTemplate : ContentView
    {
        public RatPointsApplyTemplate()
        {
            InitializeComponent();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var pointItem = sender as Button;
            var ratSvc = new RatServices();
            // Result blocks until the update finishes, so the reload below follows it.
            var success = Task.Run(async() =>
            {
                // AutomationId must hold an integer, or int.Parse throws.
                return await ratSvc.UpdateQuantityForPoint(int.Parse(pointItem.AutomationId), pointItem.CommandParameter.ToString());
            }).Result;
            AppCenterServices.AppCenterAnalytics("Alterou a quantidade do aplicado");

            MessagingCenter.Send<string>("", "ReloadRat");
        }
    }
}
