/*
 * Shows one pending service order and reacts to app-wide MessagingCenter messages while it is
 * visible. On each appearance it subscribes to open image or history detail pages, to leave for
 * the order list, and to reload the order by scheduling id. It then sends the status check to
 * itself, and it removes every subscription when it disappears.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Utils;
using JalveNix.Tecnicos.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PendingServiceOrderView : ContentPage
    {
        public ServiceOrder OpenedOrder { get; set; }
        public bool IsCheck { get; set; }
        public ServiceOrdersViewModel ViewModel { get; set; }
        /// <summary>
        /// Binds the page to a new view model whose selected order is the given order; isCheck
        /// defaults to false, which leaves the redirect check active.
        /// </summary>
        public PendingServiceOrderView(ServiceOrder serviceOrder, bool isCheck = false)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            OpenedOrder = serviceOrder;
            IsCheck     = isCheck;
            ViewModel = new ServiceOrdersViewModel(true)
            {
                SelectedOrder = serviceOrder
            };

            BindingContext = ViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<ImageSource>(this, "ShowDetailsThumb", async (img) =>
            {
                await ShowDetailsModal(new DetailsImageView(img));
            });

            MessagingCenter.Subscribe<object>(this, "ShowModalHistoric", async (codeProtocolo) =>
            {
                // The payload is turned to text and parsed, so a non-numeric payload throws
                // FormatException inside this handler.
                await ShowDetailsModal(new DetailsHistoricView(int.Parse(codeProtocolo.ToString())));
            });

            MessagingCenter.Subscribe<string>(this, "CheckPage", (data) => 
            {
                // Both status bounds are inclusive; when IsCheck is true the page never redirects.
                if (OpenedOrder.StatusCode >= (int)Constant.OSStatus.INITIATED && OpenedOrder.StatusCode <= (int)Constant.OSStatus.WAITING_BUDGET_APPROVAL && !IsCheck)
                {
                    NavigationHelper.NavigateAsync(new ServiceOrdersView(false));
                }
            });

            MessagingCenter.Subscribe<string>(this, "ReloadOS", async (schedulingId) =>
            {
                // The view model is replaced and rebound with the fetched order, but OpenedOrder
                // keeps the first order, so later status checks still test it.
                ViewModel = new ServiceOrdersViewModel(true)
                {
                    SelectedOrder = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(int.Parse(schedulingId))
                };
                this.BindingContext = this.ViewModel;
            });

            // Sent after subscribing, so the redirect check runs on every appearance; its payload
            // is ignored.
            MessagingCenter.Send("", "CheckPage");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Each type argument matches its Subscribe call, which is needed to remove that same
            // subscription.
            MessagingCenter.Unsubscribe<ImageSource>(this, "ShowDetailsThumb");
            MessagingCenter.Unsubscribe<object>(this, "ShowModalHistoric");
            MessagingCenter.Unsubscribe<string>(this, "CheckPage");
            MessagingCenter.Unsubscribe<string>(this, "ReloadOS");
        }

        private async Task ShowDetailsModal(Page page)
        {
            NavigationHelper.NavigateAsync(page);
        }
    }
}
