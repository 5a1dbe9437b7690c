/*
 * Shows the budget and applied parts of one service order and keeps a draggable attachment button
 * parked in a page corner. The constructor loads the view model and waits for it before binding,
 * so the page opens with data already in place. While the page is visible, it listens for two
 * messages that reload the view model or delete a point and then rebind. Unsubscribing on
 * disappearing undoes those subscriptions. The pan handler moves the button with the finger and
 * then snaps it to one of four corners.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.ViewModels;
using JalveNix.Tecnicos.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartsView : ContentPage
    {
        public RatViewModel ViewModel { get; set; }
        /// <summary>
        /// The four corner helpers differ only in X and Y, each 0 or 1. Each keeps the button's
        /// requested width and height as the bounds size.
        /// </summary>
        private Rectangle GetRightBottomPosition()
        {
            return new Rectangle(1, 1, AttachmentAction.WidthRequest, AttachmentAction.HeightRequest);
        }
        private Rectangle GetRightTopPosition()
        {
            return new Rectangle(1, 0, AttachmentAction.WidthRequest, AttachmentAction.HeightRequest);
        }
        private Rectangle GetLeftBottomPosition()
        {
            return new Rectangle(0, 1, AttachmentAction.WidthRequest, AttachmentAction.HeightRequest);
        }
        private Rectangle GetLeftTopPosition()
        {
            return new Rectangle(0, 0, AttachmentAction.WidthRequest, AttachmentAction.HeightRequest);
        }

        public PartsView(ServiceOrder serviceOrder)
        {
            InitializeComponent();
            // Each section template gets this page as its root before its content is loaded.
            BudgetSection.Content = (View)new BudgetPartsTemplate { root = this }.LoadDataTemplate();
            AppliedSection.Content = (View)new AppliedPartsTemplate { root = this }.LoadDataTemplate();
            var ratSvc = new RatServices();

            // Blocking on Task.Run means the constructor returns only after the view model is
            // loaded. Any exception from the load therefore surfaces here.
            ViewModel = Task.Run(async () => await ratSvc.GetRatVM(serviceOrder.Id, 1)).Result;

            // The coverage check and the clearing of selected parts both finish before the binding
            // context is set.
            Task.Run(async () => { await ratSvc.CheckCoverage(); }).Wait();
            Task.Run(async () => { await RatRequest.ClearPartsSelectedAsync(); }).Wait();

            BindingContext = ViewModel;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A "ReloadRat" message rebuilds the view model for the current order and rebinds it.
            // The message payload is not used.
            MessagingCenter.Subscribe<string>(this, "ReloadRat", async (schedulingId) =>
            {
                ViewModel = await new RatServices().GetRatVM(ViewModel.SelectedOrder.Id, 1);
                BindingContext = ViewModel;
            });

            MessagingCenter.Subscribe<string>(this, "RemovePoint", async (pointId) =>
            {
                RatServices ratSvc = new RatServices();

                // The alert is shown on the first page of the navigation stack. The point is
                // removed only on "Sim", but the reload below runs either way. int.Parse throws if
                // the payload is not numeric.
                if (await App.NavigationService.NavigationStack.First().DisplayAlert("Deseja excluir?", "O registro será excluído e não será possível reverter!", "Sim", "Não"))
                {
                    await ratSvc.RemovePoint(int.Parse(pointId));
                }

                ViewModel = await ratSvc.GetRatVM(ViewModel.SelectedOrder.Id, 1);
                BindingContext = ViewModel;
            });

            AppCenterServices.AppCenterAnalytics("Executou o reload automaticamente");

            // Sending "ReloadRat" right after subscribing makes every appearance refresh the data
            // through the same handler.
            MessagingCenter.Send("", "ReloadRat");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removing both subscriptions keeps each appearance from stacking another handler on
            // the earlier ones.
            MessagingCenter.Unsubscribe<string>(this, "ReloadRat");
            MessagingCenter.Unsubscribe<string>(this, "RemovePoint");

        }

        private void PointSettingsTapped(object sender, ItemTappedEventArgs e)
        {
            // The id comes from the list's SelectedItem, which must be a RatPointViewModel or the
            // cast throws.
            var selectedItem = ((ListView)sender).SelectedItem;
            var id = ((RatPointViewModel)selectedItem).Id;
            
            NavigationHelper.PushPopupAsync(new PointSettingsInfo(id));
        }


        private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            double pageWidth = Width;
            double pageHeight = Height;

            switch (e.StatusType)
            {
                case GestureStatus.Completed:

                    // The button's on-screen position is its layout position plus the drag
                    // translation. Adding half the size gives its centre. Example: page width 400,
                    // X 300, TranslationX -150, width 60 gives a centre of 180, which is less than
                    // 200, so the button goes left.
                    double actualAttachX = AttachmentAction.X + AttachmentAction.TranslationX;
                    double actualAttachY = AttachmentAction.Y + AttachmentAction.TranslationY;
                    double widthAttachHalf = AttachmentAction.WidthRequest / 2;
                    double heightAttachHalf = AttachmentAction.HeightRequest / 2;
                    // Snap to the nearest corner
                    if (widthAttachHalf + actualAttachX > pageWidth / 2)
                    {
                        if (heightAttachHalf + actualAttachY > pageHeight / 2)
                        {
                            AbsoluteLayout.SetLayoutBounds(AttachmentAction, GetRightBottomPosition());
                        }
                        else
                        {
                            AbsoluteLayout.SetLayoutBounds(AttachmentAction, GetRightTopPosition());
                        }
                    }
                    else
                    {
                        if (heightAttachHalf + actualAttachY > pageHeight / 2)
                        {
                            AbsoluteLayout.SetLayoutBounds(AttachmentAction, GetLeftBottomPosition());
                        }
                        else
                        {
                            AbsoluteLayout.SetLayoutBounds(AttachmentAction, GetLeftTopPosition());
                        }
                    }

                    // The translation is reset because the new layout bounds now hold the
                    // position. Otherwise the old offset would shift the snapped button.
                    AttachmentAction.TranslationX = 0;
                    AttachmentAction.TranslationY = 0;

                    return;

                case GestureStatus.Started:
                case GestureStatus.Running:

                    // TotalX and TotalY are offsets from where the pan started, so they replace
                    // the translation rather than add to it.
                    AttachmentAction.TranslationX = e.TotalX;
                    AttachmentAction.TranslationY = e.TotalY;
                    break;
            }
        }
    }
}
