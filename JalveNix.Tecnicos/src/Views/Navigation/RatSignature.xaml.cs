/*
 * Captures a drawn signature for a service order and then closes the order out. The constructor
 * loads the view model synchronously. While the page is visible, two MessagingCenter subscriptions
 * route "SaveSignature" and "ClearSignature" messages to the pad, and OnDisappearing removes both.
 * Saving stores the pad image as a PNG file and links it as an attachment, marks the order
 * attended and updates it, and inserts a background task row. It then saves the KM info, starts
 * the background service and opens the finished screen.
 */
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Utils;
using JalveNix.Tecnicos.ViewModels;
using JalveNix.FXCore.Helper;
using PCLStorage;
using SignaturePad.Forms;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatSignature : ContentPage
    {
        public RatViewModel ViewModel { get; set; }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // These subscriptions are paired with the unsubscribes in OnDisappearing, so the
            // handlers only run while this page is on screen.
            MessagingCenter.Subscribe<string>(this, "SaveSignature", async (data) =>
            {
                await SaveImgSignature();
            });

            MessagingCenter.Subscribe<string>(this, "ClearSignature", (data) =>
            {
                Pad.Clear();
            });

            // Orders whose status code is past waiting-budget-approval are not signed here; the
            // page goes back to the order list without enabling landscape. The two subscriptions
            // above are already active by this point.
            if (ViewModel.SelectedOrder.StatusCode > (int)Constant.OSStatus.WAITING_BUDGET_APPROVAL)
            {
                NavigationHelper.NavigateAsync(new ServiceOrdersView(false));
                return;
            }
            MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "AllowLandscape", "");

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<string>(this, "SaveSignature");
            MessagingCenter.Unsubscribe<string>(this, "ClearSignature");
            MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "PreventLandscape", "");
        }
        public RatSignature(ServiceOrder serviceOrder)
        {
            InitializeComponent();

            RatServices ratSvc = new RatServices();

            // Blocks the constructor until the view model is loaded; the value 4 is passed through
            // unchanged.
            ViewModel = Task.Run(async () => await ratSvc.GetRatVM(serviceOrder.Id, 4)).Result;

            BindingContext = ViewModel;

            NavigationPage.SetHasNavigationBar(this, false);
        }
        private async Task SaveImgSignature()
        {
            RatServices ratSvc = new RatServices();
            ServiceOrdersService serviceOrderSvc = new ServiceOrdersService();


            #region Save and Upload Img
            // A blank pad skips the file and the attachment, but the order is still marked
            // attended below.
            if (!Pad.IsBlank)
            {
                Stream signatureStream = await Pad.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White);
                var pasta = await FileSystem.Current.GetFolderFromPathAsync(DependencyService
                                    .Get<ILocalFilePathHelper>().GetDefaultPath());
                string filename = await DependencyService.Get<ILocalFilePathHelper>()
                                .SavePictureFile($"Signature_{StringHelperCore.GenerateShortGuid()}.png", signatureStream, pasta);

                // The preview uses the same stream object that was passed to SavePictureFile.
                ViewModel.SourceSign = ImageSource.FromStream(() => { return signatureStream; });

                await RatRequest.AddRegisterAttachment(ViewModel.SelectedOrder.ScheduleId, filename);
            }
            #endregion

            ViewModel.SelectedOrder.StatusCode = 6;
            ViewModel.SelectedOrder.Status = (int)EStatusOS.Atendida;
            // The format gives a two-digit day, month, hour (24-hour clock) and minute with a
            // four-digit year.
            ViewModel.SelectedOrder.DateAttendantApp = DateTime.Now.ToString("dd/MM/yyyy HH:mm");

            await ServiceOrdersRequest.UpdateServiceOrderAsync(ViewModel.SelectedOrder);

            // The row is keyed by the order's ScheduleId and left open, and it is written before
            // the background service is started below.
            BackgroundTask background_att = new BackgroundTask
            {
                ActionId = ViewModel.SelectedOrder.ScheduleId,
                Title = "Attendant",
                Close = false
            };
            await App.MainDatabase.ConnectionAsync.InsertAsync(background_att);

            await ratSvc.SaveKMInfo(ViewModel.SelectedOrder);

            // This call is not awaited, so navigation to the finished screen proceeds right away.
            serviceOrderSvc.StartServiceBackground();
            NavigationHelper.NavigateAsync(new RatFinished(ViewModel.SelectedOrder));
        }
    }
}
