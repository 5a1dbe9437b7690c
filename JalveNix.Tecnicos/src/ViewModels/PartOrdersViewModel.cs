/*
 * Lists locally stored part orders and drives the accept, refuse, register and sync flow for the
 * order being viewed. Setting SelectedOrder calls AdjustLayout, which uses the order's Accepted
 * flag and StatusCode (1, 2 or 3) to set row heights, button text and the attachment list. Each
 * action method changes the order, saves it through PartOrdersRequest, and then runs AdjustLayout
 * again, either directly or by reassigning SelectedOrder. Camera and file-picker images go into
 * AttachedFiles, and AutoSaveForm writes the observation and pipe-joined paths back into the order
 * while the register section is visible. Every command property builds a new Command on each read.
 * PageTitle, StatusIcon, StatusRowHeight and AdjustLayout read SelectedOrder without a null check,
 * so they need an order to be selected.
 */
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.ServiceModels;
using JalveNix.Tecnicos.Views.Navigation;
using Newtonsoft.Json;
using PCLStorage;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Shiny;
using Shiny.Jobs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.ViewModels
{
    /// <summary>
    /// Derives from BindableObject, so each setter's OnPropertyChanged call notifies the view's
    /// bindings.
    /// </summary>
    public class PartOrdersViewModel : BindableObject
    {
        #region CONSTRUCT

        /// <summary>
        /// Attachments shown for the selected order. Their FilePath values are joined with "|" into
        /// SelectedOrder.MediaFilePath whenever the form is saved.
        /// </summary>
        private ObservableCollection<AttachmentFiles> _attachedFiles = new ObservableCollection<AttachmentFiles>();
        /// <summary>
        /// Holds only camera captures. TakeNewPicture scans it to add to AttachedFiles any captured
        /// path that is not already there.
        /// </summary>
        private ObservableCollection<MediaFile> _mediaFiles = new ObservableCollection<MediaFile>();

        /// <summary>
        /// A width of 0 hides the side-menu column; ShowSideMenu widens it to 90.
        /// </summary>
        private GridLength _sideMenuColumnWidth = 0;
        private ObservableCollection<PartOrder> _partOrders;
        private PartOrder _selectedOrder;
        private MediaFile _attachedPicture;
        private ImageSource _imageSource;

        /// <summary>
        /// The code sets each of these row heights to either 0, which hides the row, or 50, which
        /// shows it.
        /// </summary>
        private int _navigateToMapButtonRowHeight;
        private int _acceptPartOrderBarRowHeight;
        private int _justificationPartOrderBarRowHeight;
        private int _partOrderActionButtonRowHeight;

        private bool _isSideMenuVisible;
        private bool _showRegisterVisitRowHeight;
        private bool _showRegisterVisitSavedInfoRowHeight;
        /// <summary>
        /// Starts true. AcceptPartOrder sets it false, and AdjustLayout sets it true again for an
        /// order that is not accepted.
        /// </summary>
        private bool _showSavedAccepted = true;
        private bool _statusRowHeight = false;
        private string _searchText;

        private string _pageTitle;

        public bool _loading { get; set; }

        /// <summary>
        /// Starts true. AcceptPartOrder and PartOrderActionButton set it false while they work and
        /// back to true at the end.
        /// </summary>
        public bool _buttonLock { get; set; } = true;

        private string _textLoadingSync = "";

        private string _msgObs;

        private string _justification;

        private string _registerObservation;
        /// <summary>
        /// Same label that AdjustLayout sets for StatusCode 1.
        /// </summary>
        private string _partOrderActionButtonText = "CONFIRMAR A RETIRADA DE PEÇA";

        /// <summary>
        /// Stays null until LoadPartOrder assigns it. It is passed with SearchText to every
        /// filtered list query.
        /// </summary>
        private int? _status = null;

        private object _statusIcon = Application.Current.Resources["RoundPendingOrderIcon"];




        public ICommand AcceptPartOrderCommand
        {
            get
            {
                // Command takes the async lambda as a plain action and does not await it, so the
                // view is not blocked while the task runs.
                return new Command(async () => await AcceptPartOrder());
            }
        }

        public ICommand NoAcceptPartOrderCommand
        {
            get
            {
                // Only reveals the justification bar; the refusal itself is sent through
                // NoAcceptPartOrderSendCommand.
                return new Command(NoAcceptPartOrder);
            }
        }

        public ICommand NoAcceptPartOrderSendCommand
        {
            get
            {
                return new Command(async () => await NoAcceptPartOrderSend());
            }
        }

        public ICommand NavigateToHomeCommand
        {
            get
            {
                return new Command(NavigateToHome);
            }
        }

        public ICommand NavigateToServiceOrdersCommand
        {
            get
            {
                return new Command(NavigateToServiceOrders);
            }
        }

        public ICommand NavigateToNotificationsCommand
        {
            get
            {
                return new Command(NavigateToNotifications);
            }
        }

        public ICommand NavigateToGuidesCommand
        {
            get
            {
                return new Command(NavigateToGuides);
            }
        }

        public ICommand NavigateToSettingsCommand
        {
            get
            {
                return new Command(NavigateToSettings);
            }
        }

        public ICommand NavigateBackCommand
        {
            get
            {
                return new Command(NavigateBack);
            }
        }



        public ICommand TakeNewPictureCommand
        {
            get
            {
                return new Command(TakeNewPicture);
            }
        }

        public ICommand AttachPictureFromGalleryCommand
        {
            get
            {
                return new Command(async () => await AttachPictureFromGallery());
            }
        }

        public ICommand PartOrderActionButtonCommand
        {
            get
            {
                return new Command(async () => await PartOrderActionButton());
            }
        }

        public ICommand ShowPopupThumbCommand
        {
            get
            {
                // The tapped image arrives as the command parameter and is forwarded unchanged.
                return new Command<ImageSource>((img) => ShowPopupThumb(img));
            }
        }

        public ICommand RemoveImageCommand
        {
            get
            {
                // The parameter is the AttachmentFiles item bound to the tapped list entry.
                return new Command<AttachmentFiles>(async (img) => await RemoveImage(img));
            }
        }

        public ICommand NavigateWithMapsCommand
        {
            get
            {
                // Both map commands only close the side menu.
                return new Command(NavigateWithMaps);
            }
        }

        public ICommand NavigateWithWazeCommand
        {
            get
            {
                return new Command(NavigateWithWaze);
            }
        }

        public ICommand ShowSideMenuCommand
        {
            get
            {
                return new Command(ShowSideMenu);
            }
        }

        public ICommand HideSideMenuCommand
        {
            get
            {
                return new Command(HideSideMenu);
            }
        }

        public ICommand NavigateToPartOrdersCommand
        {
            get
            {
                return new Command(NavigateToPartOrders);
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // Pulls fresh data from the server before querying the local list again.
                return new Command(async () => await RefreshAction());
            }
        }

        #endregion

        #region VARS

        public GridLength SideMenuColumnWidth
        {
            get
            {
                return _sideMenuColumnWidth;
            }
            set
            {
                _sideMenuColumnWidth = value;
                OnPropertyChanged(nameof(SideMenuColumnWidth));
            }
        }
        public bool IsSideMenuVisible
        {
            get
            {
                return _isSideMenuVisible;
            }
            set
            {
                _isSideMenuVisible = value;
                OnPropertyChanged(nameof(IsSideMenuVisible));
            }
        }
        public ObservableCollection<PartOrder> PartOrders
        {
            get
            {
                return _partOrders;
            }
            set
            {
                _partOrders = value;
                OnPropertyChanged(nameof(PartOrders));

            }
        }
        public ObservableCollection<AttachmentFiles> AttachedFiles
        {
            get
            {
                return _attachedFiles;
            }
            set
            {
                _attachedFiles = value;
                OnPropertyChanged(nameof(AttachedFiles));
            }
        }
        public ObservableCollection<MediaFile> MediaFiles
        {
            get
            {
                return _mediaFiles;
            }
            set
            {
                _mediaFiles = value;
                OnPropertyChanged(nameof(MediaFiles));
            }
        }
        public PartOrder SelectedOrder
        {
            get
            {
                return _selectedOrder;
            }
            set
            {
                _selectedOrder = value;
                OnPropertyChanged(nameof(SelectedOrder));
                // Every assignment, including re-assigning the same order, drops the photos taken
                // before, resets the justification and row heights and rebuilds AttachedFiles from
                // the order's stored paths.
                MediaFiles = new ObservableCollection<MediaFile>();
                // AdjustLayout dereferences SelectedOrder, so the setter does not accept null.
                AdjustLayout();
            }
        }
        public ImageSource ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                _imageSource = value;
                OnPropertyChanged(nameof(ImageSource));
            }
        }
        public int? Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public int AcceptPartOrderBarRowHeight
        {
            get
            {
                return _acceptPartOrderBarRowHeight;
            }
            set
            {
                _acceptPartOrderBarRowHeight = value;
                OnPropertyChanged(nameof(AcceptPartOrderBarRowHeight));
            }
        }

        public int JustificationPartOrderBarRowHeight
        {
            get
            {
                return _justificationPartOrderBarRowHeight;
            }
            set
            {
                _justificationPartOrderBarRowHeight = value;
                OnPropertyChanged(nameof(JustificationPartOrderBarRowHeight));
            }
        }

        public string RegisterObservation
        {
            get
            {
                return _registerObservation;
            }
            set
            {
                _registerObservation = value;
                OnPropertyChanged(nameof(RegisterObservation));
                // Each edit tries to save the order. AutoSaveForm writes only while
                // ShowRegisterVisitRowHeight is true, which means an accepted order with
                // StatusCode 1.
                AutoSaveForm();
            }
        }

        public string PartOrderActionButtonText
        {
            get
            {
                return _partOrderActionButtonText;
            }
            set
            {
                _partOrderActionButtonText = value;
                OnPropertyChanged(nameof(PartOrderActionButtonText));
            }
        }

        public int PartOrderActionButtonRowHeight
        {
            get
            {
                return _partOrderActionButtonRowHeight;
            }
            set
            {
                _partOrderActionButtonRowHeight = value;
                OnPropertyChanged(nameof(PartOrderActionButtonRowHeight));
            }
        }
        public int NavigateToMapButtonRowHeight
        {
            get
            {
                return _navigateToMapButtonRowHeight;
            }
            set
            {
                _navigateToMapButtonRowHeight = value;
                OnPropertyChanged(nameof(NavigateToMapButtonRowHeight));

            }
        }
        public bool ShowRegisterVisitRowHeight
        {
            get
            {
                return _showRegisterVisitRowHeight;
            }
            set
            {
                _showRegisterVisitRowHeight = value;
                OnPropertyChanged(nameof(ShowRegisterVisitRowHeight));
            }
        }

        public bool ShowSavedAccepted
        {
            get
            {
                return _showSavedAccepted;
            }
            set
            {
                _showSavedAccepted = value;
                OnPropertyChanged(nameof(ShowSavedAccepted));
            }
        }

        public bool ShowRegisterVisitSavedInfoRowHeight
        {
            get
            {
                return _showRegisterVisitSavedInfoRowHeight;
            }
            set
            {
                _showRegisterVisitSavedInfoRowHeight = value;
                OnPropertyChanged(nameof(ShowRegisterVisitSavedInfoRowHeight));
            }
        }

        public bool StatusRowHeight
        {
            get
            {
                // Computed on every read: true whenever SelectedOrder.StatusApi is non-empty.
                // Assigning the property only raises the change notification so the view reads the
                // getter again.
                return !string.IsNullOrEmpty(SelectedOrder.StatusApi);
            }
            set
            {
                _statusRowHeight = value;
                OnPropertyChanged(nameof(StatusRowHeight));
            }
        }

        public string PageTitle
        {
            get
            {
                // Built from the order on every read, e.g. ServiceOrderNumber 123 and DanfeNumber
                // 456 give "OS 123 - DANFE 456". The setter only raises the notification.
                return $"OS {SelectedOrder.ServiceOrderNumber} - DANFE {SelectedOrder.DanfeNumber}";
            }
            set
            {
                _pageTitle = value;
                OnPropertyChanged(nameof(PageTitle));
            }
        }

        public MediaFile AttachedPicture
        {
            get
            {
                return _attachedPicture;
            }
            set
            {
                _attachedPicture = value;
                OnPropertyChanged(nameof(AttachedPicture));
            }
        }

        public object StatusIcon
        {
            get
            {
                // Read from the selected order rather than from the backing field; assigning only
                // raises the notification.
                return SelectedOrder.StatusIcon;
            }
            set
            {
                _statusIcon = value;
                OnPropertyChanged(nameof(StatusIcon));
            }
        }

        public string Justification
        {
            get
            {
                return _justification;
            }
            set
            {
                _justification = value;
                OnPropertyChanged(nameof(Justification));
            }
        }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // Every keystroke triggers a new search with the current Status filter; only the
                // result for the text still in the box replaces PartOrders.
                SearchOS();
            }
        }

        public string TextLoadingSync
        {
            get
            {
                return _textLoadingSync;
            }
            set
            {
                _textLoadingSync = value;
                OnPropertyChanged(nameof(TextLoadingSync));
            }
        }

        public bool Loading
        {
            get
            {
                return _loading;
            }
            set
            {
                _loading = value;
                OnPropertyChanged(nameof(Loading));
            }
        }

        public bool ButtonLock
        {
            get
            {
                return _buttonLock;
            }
            set
            {
                _buttonLock = value;
                OnPropertyChanged(nameof(ButtonLock));
            }
        }

        public string MsgObs
        {
            get
            {
                return _msgObs;
            }
            set
            {
                _msgObs = value;
                OnPropertyChanged(nameof(MsgObs));
            }
        }
        #endregion



        public PartOrdersViewModel(bool isReload = true)
        {
            // Both register rows start hidden, so AutoSaveForm does nothing until AdjustLayout
            // opens the StatusCode 1 section.
            ShowRegisterVisitRowHeight = false;
            ShowRegisterVisitSavedInfoRowHeight = false;
            // Loading runs on the main thread, where the bound properties are set, and is not
            // awaited, so PartOrders is null until the first query finishes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // isReload is false when the view is reopened after a refusal, which skips the
                // empty-store server fetch in LoadPartOrder.
                await InitAsync(isReload);
            });
        }

        public async Task InitAsync(bool isReload = true)
        {
            // Starts with a null Status, so the first list is not narrowed by status.
            await LoadPartOrder(null, isReload);
        }

        /// <summary>
        /// The order matters: first fetch service info, then update the stored part orders, and
        /// only then query the local list with the current SearchText and Status.
        /// </summary>
        public async Task RefreshAction()
        {
            Loading = true;
            try
            {
                PartOrdersService partOrderSvc = new PartOrdersService();
                await partOrderSvc.ManagerServiceInfoApi("", "");
                await partOrderSvc.UpdateInfoPartOrders();
                PartOrders = await PartOrdersRequest.ListPartOrderSearchListAsync(SearchText, Status);
            }
            finally
            {
                // Runs even when a service call throws. The exception still reaches the command's
                // lambda.
                Loading = false;
            }
        }

        public async void NavigateWithMaps()
        {
            HideSideMenu();
        }

        public async void NavigateWithWaze()
        {
            HideSideMenu();
        }

        public void NoAcceptPartOrder()
        {
            // Shows the justification bar at 50. AdjustLayout hides it again whenever
            // SelectedOrder is set.
            JustificationPartOrderBarRowHeight = 50;
        }

        /// <summary>
        /// Marks the order accepted with StatusCode 1 and clears any attachments. It then saves
        /// locally, runs the sync job and relayouts, which opens the register section.
        /// </summary>
        public async Task AcceptPartOrder()
        {
            ButtonLock = false;
            try
            {
                PartOrdersService partOrderSvc = new PartOrdersService();
                SelectedOrder.StatusCode = 1;
                SelectedOrder.Accepted = true;
                ShowSavedAccepted = false;
                AttachedFiles = new ObservableCollection<AttachmentFiles>();
                MediaFiles = new ObservableCollection<MediaFile>();
                await PartOrdersRequest.UpdatePartOrderAsync(SelectedOrder);

                // Awaited, so the layout changes only after the "SyncTecnicos" job run completes.
                await ShinyHost.Resolve<IJobManager>().Run("SyncTecnicos");

                AdjustLayout();
            }
            catch (Exception ex)
            {
                // On failure the error goes to AppCenterServices tagged Background=Scheduling.
                // AdjustLayout is skipped, but ButtonLock is still restored below.
                var properties = new Dictionary<string, string> { { "Background", "Scheduling" } };
                AppCenterServices.TrackError(ex, properties);
            }
            ButtonLock = true;
        }

        public void ShowPopupThumb(ImageSource img)
        {
            // The image itself is the message sender, under the message name "ShowDetailsThumb";
            // whatever subscribes to that name displays it.
            MessagingCenter.Send(img, "ShowDetailsThumb");
        }

        public async Task RemoveImage(AttachmentFiles item)
        {
            // The first page on the navigation stack hosts the alert. Nothing changes unless the
            // user answers "Sim".
            bool answer = await App.NavigationService.NavigationStack[0].DisplayAlert("Anexo", "Deseja remover o anexo?", "Sim", "Não");
            if (answer)
            {
                AttachedFiles.Remove(item);
                // The other captured files are kept; only the removed one leaves MediaFiles.
                var mediaFiles = MediaFiles.Where(x => x.Path != item.FilePath).ToList();
                // Replacing the collection raises one MediaFiles change notification before the
                // kept files are added back.
                MediaFiles = new ObservableCollection<MediaFile>();
                foreach (var mediaFile in mediaFiles)
                {
                    MediaFiles.Add(mediaFile);
                }
                // Saves the reduced path list only when the register section is visible.
                AutoSaveForm();
            }
        }

        /// <summary>
        /// Asks for confirmation and checks the justification. It then marks both the part order
        /// and its linked service order as refused, sends the refusal and reopens the list.
        /// </summary>
        public async Task NoAcceptPartOrderSend()
        {
            bool answer = await App.NavigationService.NavigationStack[0].DisplayAlert("Agendamento", "Deseja recusar a retirada de peça?", "Sim", "Não");
            if (answer)
            {
                // Trims the text and needs at least 5 characters. For example, "  ok  " trims to
                // "ok" (length 2), and null or blank text also fails; in those cases an alert
                // shows and nothing is saved.
                if (string.IsNullOrWhiteSpace(Justification?.Trim()) || Justification?.Trim().Length < 5)
                {
                    await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Preencha o campo justificativa!", "OK");
                    return;
                }

                PartOrdersService partOrdersSvc = new PartOrdersService();
                ServiceOrdersService soSvc = new ServiceOrdersService();
                // The refusal sets Status 0 and Accepted false. The time is stamped in "dd/MM/yyyy
                // HH:mm" format from local time.
                SelectedOrder.Status = 0;
                SelectedOrder.Accepted = false;
                SelectedOrder.Justification = Justification;
                SelectedOrder.DateAttendantApp = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                await PartOrdersRequest.UpdatePartOrderAsync(SelectedOrder);

                // Reloads the full list with GetPartOrderListAsync, without the current SearchText
                // or Status filter.
                PartOrders = await PartOrdersRequest.GetPartOrderListAsync();

                // The service order is looked up through the part order's ScheduleId. When none is
                // found, only the part order carries the refusal.
                ServiceOrder so = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(SelectedOrder.ScheduleId);
                if (so != null)
                {
                    so.IsAccepted = false;
                    so.Status = 0;
                    so.Justification = Justification;
                    so.DateSchedulingApp = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                    await ServiceOrdersRequest.UpdateServiceOrderAsync(so);
                }

                // The refusal is sent by the background update (as a refused scheduling) before
                // the list view is reopened without a reload.
                await partOrdersSvc.BackgroundUpdateAttendantAsync(SelectedOrder, true);

                // The navigation task is not awaited. PartOrdersView(false) skips the server fetch
                // on load.
                NavigationHelper.NavigateAsync(new PartOrdersView(false));
            }
        }

        public async void NavigateBack()
        {
            NavigationHelper.NavigateBackAsync(false);
        }


        /// <summary>
        /// Always clears the justification and hides the justification, action-button and both
        /// register rows. Each case below then turns on only what applies.
        /// </summary>
        public void AdjustLayout()
        {
            Justification = "";
            JustificationPartOrderBarRowHeight = 0;
            PartOrderActionButtonRowHeight = 0;
            ShowRegisterVisitRowHeight = false;
            ShowRegisterVisitSavedInfoRowHeight = false;
            if (SelectedOrder.Accepted)
            {
                AcceptPartOrderBarRowHeight = 0;
                #region PONTA VERDE
                // For StatusCode 1, 2 and 3, the attachments are rebuilt from MediaFilePath. For
                // example, "a.jpg|b.jpg" gives two entries, and "a.jpg||" gives one because empty
                // entries are dropped.
                AttachedFiles = new ObservableCollection<AttachmentFiles>();


                // Any other StatusCode on an accepted order leaves the action button hidden and
                // the attachment list empty.
                switch (SelectedOrder.StatusCode)
                {
                    case 1:
                        PartOrderActionButtonRowHeight = 50;
                        // This runs while ShowRegisterVisitRowHeight is still false (it was
                        // cleared above), so the setter's AutoSaveForm does not write the order
                        // back.
                        RegisterObservation = SelectedOrder.RegisterObservation;
                        if (!string.IsNullOrEmpty(SelectedOrder.MediaFilePath))
                        {
                            string[] images = SelectedOrder.MediaFilePath.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string attachedFile in images)
                                AttachedFiles.Add(new AttachmentFiles(attachedFile));
                        }

                        // Once this is true, later edits to the observation or attachments are
                        // saved by AutoSaveForm.
                        ShowRegisterVisitRowHeight = true;
                        PartOrderActionButtonText = "CONFIRMAR A RETIRADA DE PEÇA";
                        break;
                    case 2:
                        PartOrderActionButtonRowHeight = 50;
                        ShowRegisterVisitSavedInfoRowHeight = true;
                        if (!string.IsNullOrEmpty(SelectedOrder.MediaFilePath))
                        {
                            string[] images = SelectedOrder.MediaFilePath.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string attachedFile in images)
                                AttachedFiles.Add(new AttachmentFiles(attachedFile));
                        }
                        PartOrderActionButtonText = "SINCRONIZAR REGISTRO";
                        break;
                    case 3:
                        // Shows the sync button unless StatusApi starts with "Dados
                        // sincronizados". For example, "loading", an error text or an empty value
                        // all keep the button at 50.
                        if (string.IsNullOrEmpty(SelectedOrder.StatusApi) || !SelectedOrder.StatusApi.StartsWith("Dados sincronizados"))
                        {
                            PartOrderActionButtonRowHeight = 50;
                        }
                        else
                        {
                            PartOrderActionButtonRowHeight = 0;
                        }
                        ShowRegisterVisitSavedInfoRowHeight = true;
                        if (!string.IsNullOrEmpty(SelectedOrder.MediaFilePath))
                        {
                            string[] images = SelectedOrder.MediaFilePath.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string attachedFile in images)
                                AttachedFiles.Add(new AttachmentFiles(attachedFile));
                        }
                        PartOrderActionButtonText = "SINCRONIZAR AS INFORMAÇÕES";
                        break;
                }
                #endregion
            }
            else
            {
                // Clearing the observation here does not save it, because the register row was
                // hidden above.
                RegisterObservation = "";
                AttachedFiles = new ObservableCollection<AttachmentFiles>();
                AcceptPartOrderBarRowHeight = 50;
                ShowSavedAccepted = true;

            }
        }

        /// <summary>
        /// Stores the status filter and then checks the whole local store. Only when a reload is
        /// requested, the device is connected and the store is empty (not null) does it fetch from
        /// the server before querying with the filters.
        /// </summary>
        public async Task LoadPartOrder(int? status = null, bool isReload = true)
        {
            Status = status;
            PartOrdersService partOrdersService = new PartOrdersService();
            ObservableCollection<PartOrder> partOrders = await PartOrdersRequest.GetPartOrderAllListAsync();
            if (isReload && CrossConnectivity.Current.IsConnected && partOrders != null && partOrders.Count == 0)
            {

                Loading = true;
                try
                {
                    await partOrdersService.ManagerServiceInfoApi("", "");
                    PartOrders = await PartOrdersRequest.ListPartOrderSearchListAsync(SearchText, Status);
                }
                finally
                {
                    Loading = false;
                }
            }
            else
            {
                // Covers offline, a non-empty store, isReload false and a null store result. All
                // of these query only local data.
                PartOrders = await PartOrdersRequest.ListPartOrderSearchListAsync(SearchText, Status);
            }
        }
        /// <summary>
        /// Not awaited by the SearchText setter, so several searches can be in flight at once.
        /// </summary>
        public async void SearchOS()
        {
            var searchText = SearchText;
            var partOrders = await PartOrdersRequest.ListPartOrderSearchListAsync(searchText, Status);
            if (searchText == SearchText)
                PartOrders = partOrders;
        }

        /// <summary>
        /// Only StatusCode 1 (save the register) and StatusCode 3 (send it to the server) act here.
        /// For any other code, ButtonLock is only toggled off and on.
        /// </summary>
        public async Task PartOrderActionButton()
        {
            ButtonLock = false;
            PartOrdersService partOrdersSvc = new PartOrdersService();
            ResultReturn responseUpdateAttendant;


            switch (SelectedOrder.StatusCode)
            {
                case 1:
                    // ValidateForm shows its own alert when no photo is attached.
                    if (!ValidateForm())
                    {
                        break;
                    }
                    if (await ConfirmInit("Deseja gravar as informações?"))
                    {
                        // Moves the order to StatusCode 3 with Status Concluido. The attachment
                        // paths are stored pipe-joined, e.g. two files give "a.jpg|b.jpg".
                        SelectedOrder.StatusCode = 3;
                        SelectedOrder.Status = (int)StatusPart.Concluido;
                        SelectedOrder.DateAttendantApp = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                        SelectedOrder.MediaFilePath = string.Join("|", AttachedFiles.Select(x => x.FilePath));
                        SelectedOrder.RegisterObservation = RegisterObservation;

                        // Reassigning the same order runs the setter again. This clears MediaFiles
                        // and runs AdjustLayout for StatusCode 3, which rebuilds AttachedFiles
                        // from the MediaFilePath just set.
                        SelectedOrder = SelectedOrder;
                        await PartOrdersRequest.UpdatePartOrderAsync(SelectedOrder);

                        await partOrdersSvc.BackgroundUpdateAttendantAsync(SelectedOrder, true);

                        // Cancels any pending local notification under IDPart, then schedules a
                        // reminder under the same id 15 minutes from now.
                        NotificationService.CancelLocal(SelectedOrder.IDPart);
                        NotificationService.SetNotificationLocal("Peças", $"O atendimento {SelectedOrder.ServiceOrderNumber} não foi sincronizado. Acesse o atendimento para enviar as informações novamente.", SelectedOrder.IDPart, DateTime.Now.AddMinutes(15));


                        PartOrders = await PartOrdersRequest.GetPartOrderListAsync();

                        // The row is hidden before RegisterObservation is cleared, so that
                        // assignment's AutoSaveForm does not overwrite the saved observation with
                        // "".
                        ShowRegisterVisitRowHeight = false;
                        RegisterObservation = "";
                        AdjustLayout();
                    }
                    break;
                case 3:
                    // Hides the button while sending. Setting StatusApi to "loading" makes the
                    // StatusRowHeight getter return true, and the assignment below raises the
                    // notification for it.
                    PartOrderActionButtonRowHeight = 0;
                    SelectedOrder.StatusApi = "loading";
                    TextLoadingSync = "Dados sendo enviados para o servidor. Não feche o aplicativo";
                    StatusRowHeight = true;
                    responseUpdateAttendant = await partOrdersSvc.UpdateAttendant(SelectedOrder);
                    // The service's message replaces the progress text. If the result is an error,
                    // the button is shown again so the send can be retried.
                    TextLoadingSync = responseUpdateAttendant.Message;
                    if (responseUpdateAttendant.Error)
                    {
                        PartOrderActionButtonRowHeight = 50;
                    }
                    break;
            }
            ButtonLock = true;
        }

        /// <summary>
        /// Checks permissions and camera support, takes a photo, adds it to MediaFiles, and copies
        /// into AttachedFiles every captured path not already listed. Any exception is logged
        /// through LogService, and no success alert is shown.
        /// </summary>
        public async void TakeNewPicture()
        {
            try
            {
                if (!await CheckPermissions())
                {
                    return;
                }

                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await App.NavigationService.NavigationStack[0].DisplayAlert("Câmera Não Disponível", ":( Nenhuma câmera encontrada.", "OK");
                    return;
                }
                // The file is named from the service order number plus a "dd_MM_yyyy_HH_mm_ss"
                // timestamp, saved under "AppTecnicos" and also saved to the album.
                AttachedPicture = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "AppTecnicos",
                    Name = $"{SelectedOrder.ServiceOrderNumber}_{DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss")}",
                    AllowCropping = true,
                    SaveToAlbum = true,
                    CustomPhotoSize = 65
                });
                // Returns null when no photo is taken; nothing is added and no alert shows.
                if (AttachedPicture == null)
                {
                    return;
                }

                MediaFiles.Add(AttachedPicture);
                // Compares paths exactly. A capture that is already attached is skipped, so
                // repeated captures do not create duplicates.
                foreach (var file in MediaFiles)
                {
                    string img = file.Path;
                    var NotcontainsImage = true;
                    foreach (AttachmentFiles af in AttachedFiles)
                    {
                        if (af.FilePath == file.Path)
                        {
                            NotcontainsImage = false;
                        }
                    }
                    if (NotcontainsImage == true)
                    {
                        AttachedFiles.Add(new AttachmentFiles(img));
                    }
                }
                // Saves the new attachment list when the register section is visible.
                AutoSaveForm();

            }
            catch (Exception ex)
            {
               await LogService.InsertLogAsync($"{ex.Message} \r {ex.StackTrace}");
               return;
            }
            // The early returns and the catch leave before this alert, so it shows only once a
            // photo is attached.
            await App.NavigationService.NavigationStack[0].DisplayAlert("Pronto!", "Foto anexada com sucesso!", "OK");
        }

        /// <summary>
        /// Picked images go into AttachedFiles only, not MediaFiles. A later TakeNewPicture
        /// therefore never adds them again, and RemoveImage has nothing to filter out of MediaFiles
        /// for them.
        /// </summary>
        public async Task AttachPictureFromGallery()
        {
            if (!await CheckPermissions())
            {
                return;
            }

            IEnumerable<FileResult> paths = await FilePicker.PickMultipleAsync(new PickOptions
            {
                PickerTitle = "Escolha as imagens",
                FileTypes = FilePickerFileType.Images,
            });

            // When the picker returns null, nothing is added and no alert shows. AutoSaveForm
            // still runs in between.
            if (paths != null)
            {
                foreach (FileResult p in paths)
                {
                    AttachedFiles.Add(new AttachmentFiles(p));
                }
            }
            AutoSaveForm();
            if (paths != null)
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Pronto!", "Foto anexada com sucesso!", "OK");
            }
        }

        /// <summary>
        /// Copies the observation and pipe-joined attachment paths into SelectedOrder only while
        /// the register section is visible.
        /// </summary>
        public void AutoSaveForm()
        {
            if (ShowRegisterVisitRowHeight)
            {
                SelectedOrder.RegisterObservation = RegisterObservation;
                SelectedOrder.MediaFilePath = string.Join("|", AttachedFiles.Select(x => x.FilePath));
                // The update task is started but not awaited, so the caller continues before the
                // save finishes.
                PartOrdersRequest.UpdatePartOrderAsync(SelectedOrder);
            }
        }

        #region MENU LATERAL
        /// <summary>
        /// Each menu target closes the side menu first. The navigation task is not awaited.
        /// </summary>
        public void NavigateToHome()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new HomeView());
        }
        public void NavigateToServiceOrders()
        {
            HideSideMenu();
            // The true argument is passed into ServiceOrdersView.
            NavigationHelper.NavigateAsync(new ServiceOrdersView(true));
        }
        public void NavigateToNotifications()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new NotificationsView());
        }
        public void NavigateToSettings()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new MyAccountView());
        }
        #endregion


        #region VALIDATIONS
        /// <summary>
        /// A save needs at least one attachment. The alert is discarded rather than awaited, so
        /// false is returned while it is still showing.
        /// </summary>
        public bool ValidateForm()
        {

            if (AttachedFiles.Count == 0)
            {
                _ = App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "É necessário anexar uma foto!", "OK");
                return false;
            }
          
            return true;
        }
        #endregion
        #region MESSAGES
        /// <summary>
        /// Returns true only when the user taps "Sim". The default message applies only when no
        /// text is passed.
        /// </summary>
        private async Task<bool> ConfirmInit(string msg = "Deseja iniciar?")
        {
            return await App.NavigationService.NavigationStack[0].DisplayAlert("Confirmação", msg, "Sim", "Não");
        }
        #endregion


        #region MENU LATERAL
        public void ShowSideMenu()
        {
            IsSideMenuVisible = true;
            // Widens the side-menu column from 0 to 90 units.
            SideMenuColumnWidth = new GridLength(90.0);
        }

        public void HideSideMenu()
        {
            IsSideMenuVisible = false;
            SideMenuColumnWidth = new GridLength(0);
        }

        public void NavigateToPartOrders()
        {
            HideSideMenu();
            // PartOrdersView(true) lets LoadPartOrder fetch from the server when the local store
            // is empty.
            NavigationHelper.NavigateAsync(new PartOrdersView(true));
        }

        public void NavigateToGuides()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new GuidesView());
        }
        #endregion

        #region PERMISSIONS
        /// <summary>
        /// PermissionService both checks and requests. A false result stops TakeNewPicture and
        /// AttachPictureFromGallery before any media call.
        /// </summary>
        public async Task<bool> CheckPermissions()
        {
            PermissionService permissionSvc = new PermissionService();
            return await permissionSvc.CheckAndRequestPermissions();
        }
        #endregion
    }
}
