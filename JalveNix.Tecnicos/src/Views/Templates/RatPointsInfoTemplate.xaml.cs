/*
 * A card view whose button updates a point's quantity through RatServices, then uses
 * MessagingCenter to send either RemovePoint with the point id or ReloadRat; a tap only writes a
 * log entry.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalveNix.Tecnicos.Services;


namespace JalveNix.Tecnicos.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatPointsInfoTemplate : ContentView
    {
        public RatPointsInfoTemplate()
        {
            InitializeComponent();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Wait blocks the handler until the log insert finishes.
            Task.Run(async () =>
            {
                await LogService.InsertLogAsync("tapped");
            }).Wait();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var pointItem = sender as Button;
            RatServices ratSvc = new RatServices();
            // AutomationId must parse as an int or this throws.
            var result
                = Task.Run(async () => { return await ratSvc.UpdateQuantityForPoint(int.Parse(pointItem.AutomationId), pointItem.CommandParameter.ToString()); });

            // Reading Result blocks until the update finishes; a true result removes the point and
            // skips analytics and reload.
            if (result.Result)
            {
                MessagingCenter.Send(pointItem.AutomationId, "RemovePoint");
                return;
            }

            AppCenterServices.AppCenterAnalytics("alterou a quantidade de apontamentos");

            MessagingCenter.Send("", "ReloadRat");
        }
    }
}
