/*
 * Drives the technician's service-order screens: it fills a bindable list of orders from the local
 * repository and shapes one selected order's detail page from that order and related local
 * records. Construction queues LoadServiceOrder on the main thread, which colours the tab
 * indicators and fills ServiceOrders, pulling from the server first only when reloading online
 * with an empty local store. Assigning SelectedOrder runs AdjustLayout, which reads local history,
 * guides, equipment parts and occurrences and then sets row heights, visibility flags and the four
 * timeline segments from StatusCode and IsAccepted. Accept, refuse, skip, rollback and the action
 * button change fields on SelectedOrder, save it through ServiceOrdersRequest, and then navigate.
 */
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Views.Navigation;
using JalveNix.Tecnicos.Views.Popups;
using Plugin.Connectivity;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace JalveNix.Tecnicos.ViewModels
{
    public class ServiceOrdersViewModel : BindableObject
    {
        /// <summary>
        /// The segments start as done, pending, empty and empty. AdjustLayout replaces them for
        /// accepted orders whose StatusCode is 6 or less.
        /// </summary>
        private TimelineSegment _firstSegment = TimelineSegmentBuilder.DoneStartSegment();
        private TimelineSegment _secondSegment = TimelineSegmentBuilder.PendingMiddleSegment();
        private TimelineSegment _thirdSegment = TimelineSegmentBuilder.EmptyMiddleSegment();
        private TimelineSegment _fourthSegment = TimelineSegmentBuilder.EmptyEndSegment();
        private ObservableCollection<ServiceOrder> _serviceOrders;
        private ObservableCollection<OccurrenceOS> _occurrenceOS;
        private ServiceOrder _selectedOrder;
        private ObservableCollection<AttachmentFiles> _attachedFiles = new ObservableCollection<AttachmentFiles>();
        private ObservableCollection<MediaFile> _mediaFiles = new ObservableCollection<MediaFile>();
        private MediaFile _attachedPicture;
        /// <summary>
        /// A zero-width column keeps the side menu collapsed until ShowSideMenu widens it.
        /// </summary>
        private GridLength _sideMenuColumnWidth = new GridLength(0);
        private ImageSource _imageSource;
        private bool _showRegisterVisitRowHeight;
        private bool _showRegisterVisitSavedInfoRowHeight;
        private bool _showRegisterDateTimeRowHeight;
        private bool _showAttachmentsRowHeight;
        private bool _showHasBadUseRowHeight;
        private bool _showRatingRowHeight;
        private bool _enableRating;
        private bool _isSideMenuVisible;
        private bool _isVisibleHistoric;
        /// <summary>
        /// The history download button starts visible. AdjustLayout and DownloadLastAttendant flip
        /// it depending on whether local history exists.
        /// </summary>
        private bool _isVisibleHistoricDownload = true;
        private bool _isLoadingHistoricDownload;
        private Color _indicationBarTap1;
        private Color _indicationBarTap2;
        private Color _indicationBarTap3;
        private string _currentDateTimeString;
        private string _hourMeterValue;
        private string _textLoadingSync = "";
        private string _justification;
        private string _searchText;
        private string _pageTitle;
        /// <summary>
        /// The starting text matches what AdjustLayout sets for StatusCode 1, so the button reads
        /// the same before and after layout.
        /// </summary>
        private string _serviceOrderActionButtonText = "CLIQUE AQUI AO CHEGAR NO CLIENTE";
        /// <summary>
        /// AcceptServiceOrder and ServiceOrderActionButton set this to false when they start and
        /// back to true at their end, so a view bound to ButtonLock can disable the button while
        /// the work runs.
        /// </summary>
        public bool _buttonLock { get; set; } = true;

        /// <summary>
        /// Delegates to PermissionService and returns its answer. True means the requested
        /// permissions are granted.
        /// </summary>
        public async Task<bool> CheckPermissions()
        {
            var permissionService = new PermissionService();
            return await permissionService.CheckAndRequestPermissions();
        }
        /// <summary>
        /// These command properties are expression-bodied, so every read creates a new Command
        /// wrapping the named method.
        /// </summary>
        public ICommand NavigateToMapCommand => new Command(NavigateToMap);
        public ICommand NavigateWithMapsCommand => new Command(NavigateWithMaps);
        public ICommand NavigateWithWazeCommand => new Command(NavigateWithWaze);
        public ICommand ModalHistoricCommand => new Command(ShowModalHistoric);
        /// <summary>
        /// The async lambdas are awaited inside the command, so exceptions surface within the
        /// command's execution and not in the caller that invoked it.
        /// </summary>
        public ICommand HistoricDownloadCommand => new Command(async () => await DownloadLastAttendant());
        public ICommand ServiceOrderSkipAttendantCommand => new Command(async () => await ServiceOrderSkipAttendant());
        public ICommand ServiceOrderRollbackSchedulingCommand => new Command(async () => await ServiceOrderRollbackScheduling());
        public ICommand GuideFileCommand => new Command(ShowGuide);
        public ICommand GuideCommand => new Command(NavigateEquipmentParts);
        public ICommand IssueDetails => new Command(NavigateIssueDetails);

        public ICommand RefreshCommand => new Command(async () => await RefreshAction());
        public ICommand AcceptServiceOrderCommand => new Command(async () => await AcceptServiceOrder());
        public ICommand NoAcceptServiceOrderCommand => new Command(NoAcceptServiceOrder);
        public ICommand NoAcceptServiceOrderSendCommand => new Command(async () => await NoAcceptServiceOrderSend());
        public ICommand ShowPopupThumbCommand => new Command<ImageSource>((img) => ShowPopupThumb(img));
        public ICommand NavigateToHomeCommand => new Command(NavigateToHome);
        public ICommand NavigateToNotificationsCommand => new Command(NavigateToNotifications);
        public ICommand NavigateToSettingsCommand => new Command(NavigateToSettings);
        public ICommand NavigateBackCommand => new Command(NavigateBack);
        public ICommand ServiceOrderActionButtonCommand => new Command(async () => await ServiceOrderActionButton());
        /// <summary>
        /// The three list commands differ only in the status filter. Null lists every order, 1 and
        /// 2 filter the list, and each one also highlights its own tab in LoadServiceOrder.
        /// </summary>
        public ICommand GetAllServiceOrderCommand => new Command(async () => await LoadServiceOrder());
        public ICommand GetPendingServiceOrderCommand => new Command(async () => await LoadServiceOrder(1));
        public ICommand GetProgressServiceOrderCommand => new Command(async () => await LoadServiceOrder(2));
        public ICommand ShowSideMenuCommand => new Command(ShowSideMenu);
        public ICommand HideSideMenuCommand => new Command(HideSideMenu);
        public ICommand NavigateToGuidesCommand => new Command(NavigateToGuides);
        public ICommand NavigateToServiceOrdersCommand => new Command(NavigateToServiceOrders);
        public ICommand NavigateToDeviceSetup => new Command(async () => await OpenDeviceSetup());
        /// <summary>
        /// Public backing store for Loading. Assigning it directly does not raise change
        /// notification, so bindings only follow the Loading property.
        /// </summary>
        public bool _loading { get; set; }
        public GridLength SideMenuColumnWidth
        {
            get => _sideMenuColumnWidth;
            set
            {
                _sideMenuColumnWidth = value;
                OnPropertyChanged(nameof(SideMenuColumnWidth));
            }
        }
        public bool IsSideMenuVisible
        {
            get => _isSideMenuVisible;
            set
            {
                _isSideMenuVisible = value;
                OnPropertyChanged(nameof(IsSideMenuVisible));
            }
        }
        public bool IsVisibleHistoric
        {
            get => _isVisibleHistoric;
            set
            {
                _isVisibleHistoric = value;
                OnPropertyChanged(nameof(IsVisibleHistoric));
            }
        }
        public bool IsVisibleHistoricDownload
        {
            get => _isVisibleHistoricDownload;
            set
            {
                _isVisibleHistoricDownload = value;
                OnPropertyChanged(nameof(IsVisibleHistoricDownload));
            }
        }
        public bool IsLoadingHistoricDownload
        {
            get => _isLoadingHistoricDownload;
            set
            {
                _isLoadingHistoricDownload = value;
                OnPropertyChanged(nameof(IsLoadingHistoricDownload));
            }
        }
        public ObservableCollection<ServiceOrder> ServiceOrders
        {
            get => _serviceOrders;
            set
            {
                _serviceOrders = value;
                OnPropertyChanged(nameof(ServiceOrders));
            }
        }
        public ObservableCollection<OccurrenceOS> OccurrenceOS
        {
            get => _occurrenceOS;
            set
            {
                _occurrenceOS = value;
                OnPropertyChanged(nameof(OccurrenceOS));
            }
        }
        public ObservableCollection<AttachmentFiles> AttachedFiles
        {
            get => _attachedFiles;
            set
            {
                _attachedFiles = value;
                OnPropertyChanged(nameof(AttachedFiles));
            }
        }
        public ObservableCollection<MediaFile> MediaFiles
        {
            get => _mediaFiles;
            set
            {
                _mediaFiles = value;
                OnPropertyChanged(nameof(MediaFiles));
            }
        }
        /// <summary>
        /// The setter runs AdjustLayout synchronously after notifying. AdjustLayout reads
        /// SelectedOrder's fields right away, so only a non-null order should be assigned.
        /// </summary>
        public ServiceOrder SelectedOrder
        {
            get => _selectedOrder;
            set
            {
                _selectedOrder = value;
                OnPropertyChanged(nameof(SelectedOrder));
                AdjustLayout();
            }
        }

        public bool ShowRegisterVisitRowHeight
        {
            get => _showRegisterVisitRowHeight;
            set
            {
                _showRegisterVisitRowHeight = value;
                OnPropertyChanged(nameof(ShowRegisterVisitRowHeight));
            }
        }
        public bool ShowRegisterVisitSavedInfoRowHeight
        {
            get => _showRegisterVisitSavedInfoRowHeight;
            set
            {
                _showRegisterVisitSavedInfoRowHeight = value;
                OnPropertyChanged(nameof(ShowRegisterVisitSavedInfoRowHeight));
            }
        }

        public bool ShowRegisterDateTimeRowHeight
        {
            get => _showRegisterDateTimeRowHeight;
            set
            {
                _showRegisterDateTimeRowHeight = value;
                OnPropertyChanged(nameof(ShowRegisterDateTimeRowHeight));
            }
        }
        public bool ShowAttachmentsRowHeight
        {
            get => _showAttachmentsRowHeight;
            set
            {
                _showAttachmentsRowHeight = value;
                OnPropertyChanged(nameof(ShowAttachmentsRowHeight));
            }
        }

        public bool ShowRatingRowHeight
        {
            get => _showRatingRowHeight;
            set
            {
                _showRatingRowHeight = value;
                OnPropertyChanged(nameof(ShowRatingRowHeight));
            }
        }

        public bool EnableRating
        {
            get => _enableRating;
            set
            {
                _enableRating = value;
                OnPropertyChanged(nameof(EnableRating));
            }
        }

        public bool ShowHasBadUseRowHeight
        {
            get => _showHasBadUseRowHeight;
            set
            {
                _showHasBadUseRowHeight = value;
                OnPropertyChanged(nameof(ShowHasBadUseRowHeight));
            }
        }
        public Color IndicationBarTap1
        {
            get => _indicationBarTap1;
            set
            {
                _indicationBarTap1 = value;
                OnPropertyChanged(nameof(IndicationBarTap1));
            }
        }
        public Color IndicationBarTap2
        {
            get => _indicationBarTap2;
            set
            {
                _indicationBarTap2 = value;
                OnPropertyChanged(nameof(IndicationBarTap2));
            }
        }
        public Color IndicationBarTap3
        {
            get => _indicationBarTap3;
            set
            {
                _indicationBarTap3 = value;
                OnPropertyChanged(nameof(IndicationBarTap3));
            }
        }
        public ImageSource ImageSource
        {
            get => _imageSource;
            set
            {
                _imageSource = value;
                OnPropertyChanged(nameof(ImageSource));
            }
        }
        public TimelineSegment FirstSegment
        {
            get => _firstSegment;
            set
            {
                _firstSegment = value;
                OnPropertyChanged(nameof(FirstSegment));
            }
        }
        public TimelineSegment SecondSegment
        {
            get => _secondSegment;
            set
            {
                _secondSegment = value;
                OnPropertyChanged(nameof(SecondSegment));
            }
        }
        public TimelineSegment ThirdSegment
        {
            get => _thirdSegment;
            set
            {
                _thirdSegment = value;
                OnPropertyChanged(nameof(ThirdSegment));
            }
        }
        public TimelineSegment FourthSegment
        {
            get => _fourthSegment;
            set
            {
                _fourthSegment = value;
                OnPropertyChanged(nameof(FourthSegment));
            }
        }
        public string CurrentDateTimeString
        {
            get => _currentDateTimeString;
            set
            {
                _currentDateTimeString = value;
                OnPropertyChanged(nameof(CurrentDateTimeString));
            }
        }
        private int _timeLineRowHeight;
        public int TimeLineRowHeight
        {
            get => _timeLineRowHeight;
            set
            {
                _timeLineRowHeight = value;
                OnPropertyChanged(nameof(TimeLineRowHeight));
            }
        }
        private int _acceptServiceOrderBarRowHeight;
        public int AcceptServiceOrderBarRowHeight
        {
            get => _acceptServiceOrderBarRowHeight;
            set
            {
                _acceptServiceOrderBarRowHeight = value;
                OnPropertyChanged(nameof(AcceptServiceOrderBarRowHeight));
            }
        }
        private int _justificationServiceOrderBarRowHeight;
        public int JustificationServiceOrderBarRowHeight
        {
            get => _justificationServiceOrderBarRowHeight;
            set
            {
                _justificationServiceOrderBarRowHeight = value;
                OnPropertyChanged(nameof(JustificationServiceOrderBarRowHeight));
            }
        }
        private int _serviceOrderSkipRowHeight;
        public int ServiceOrderSkipRowHeight
        {
            get => _serviceOrderSkipRowHeight;
            set
            {
                _serviceOrderSkipRowHeight = value;
                OnPropertyChanged(nameof(ServiceOrderSkipRowHeight));
            }
        }
        private int _serviceOrderRollbackRowHeight;
        public int ServiceOrderRollbackRowHeight
        {
            get => _serviceOrderRollbackRowHeight;
            set
            {
                _serviceOrderRollbackRowHeight = value;
                OnPropertyChanged(nameof(ServiceOrderRollbackRowHeight));
            }
        }
        private int? _status;
        public int? Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }
        private int _navigateToMapButtonRowHeight;
        public int NavigateToMapButtonRowHeight
        {
            get => _navigateToMapButtonRowHeight;
            set
            {
                _navigateToMapButtonRowHeight = value;
                OnPropertyChanged(nameof(NavigateToMapButtonRowHeight));
            }
        }
        private int _hasGuideRowHeight;
        public int HasGuideRowHeight
        {
            get => _hasGuideRowHeight;
            set
            {
                _hasGuideRowHeight = value;
                OnPropertyChanged(nameof(HasGuideRowHeight));
            }
        }
        private string _hasOccurrenceRowHeight;
        public string HasOccurrenceRowHeight
        {
            get => _hasOccurrenceRowHeight;
            set
            {
                _hasOccurrenceRowHeight = value;
                OnPropertyChanged(nameof(HasOccurrenceRowHeight));
            }
        }

        private string _hasGuideFileRowHeight;
        public string HasGuideFileRowHeight
        {
            get => _hasGuideFileRowHeight;
            set
            {
                _hasGuideFileRowHeight = value;
                OnPropertyChanged(nameof(HasGuideFileRowHeight));
            }
        }
        private int _hasBadUseRowHeight;
        public int HasBadUseRowHeight
        {
            get => _hasBadUseRowHeight;
            set
            {
                _hasBadUseRowHeight = value;
                OnPropertyChanged(nameof(HasBadUseRowHeight));
            }
        }
        private int _heightOccurrenceOS;
        public int HeightOccurrenceOS
        {
            get => _heightOccurrenceOS;
            set
            {
                _heightOccurrenceOS = value;
                OnPropertyChanged(nameof(HeightOccurrenceOS));
            }
        }
        private int _serviceOrderActionButtonRowHeight;
        public int ServiceOrderActionButtonRowHeight
        {
            get => _serviceOrderActionButtonRowHeight;
            set
            {
                _serviceOrderActionButtonRowHeight = value;
                OnPropertyChanged(nameof(ServiceOrderActionButtonRowHeight));
            }
        }

        /// <summary>
        /// The getter always builds the title from SelectedOrder, so an order must be selected
        /// before the title is read. For example, number 1020 and owner "Loja Centro" give "1020 -
        /// Loja Centro". The setter only stores a value and raises notification.
        /// </summary>
        public string PageTitle
        {
            get => $"{SelectedOrder.ServiceOrderNumber} - {SelectedOrder.CompanyOwnerName}";
            set { _pageTitle = value; OnPropertyChanged(nameof(PageTitle)); }
        }

        private string _arrivalTime = "Chegada Cliente";
        /// <summary>
        /// The label prefers the TimeSpan field. It falls back to the DateTime only when that date
        /// is after 2 January 1900, so placeholder dates near that epoch show the bare label. An
        /// ArrivalTimeSpan of 14:05 yields "Chegada Cliente 14:05" via TimeHelperCore, and no
        /// usable time yields "Chegada Cliente " with a trailing space.
        /// </summary>
        public string ArrivalTime
        {
            get
            {
                var arrivalTime = "";
                if (SelectedOrder.ArrivalTimeSpan != null)
                {
                    arrivalTime = TimeHelperCore.ToStringTime(SelectedOrder.ArrivalTimeSpan.Value);
                }
                else if (SelectedOrder.ArrivalTime != null)
                {
                    if (SelectedOrder.ArrivalTime > new DateTime(1900, 01, 02))
                    {
                        arrivalTime = SelectedOrder.ArrivalTime.Value.ToString("HH:mm");
                    }
                }
                return $"Chegada Cliente {arrivalTime}";
            }
            // The assigned value is stored but never read. Setting any value, even "", only forces
            // bindings to re-read the computed getter.
            set
            {
                _arrivalTime = value;
                OnPropertyChanged(nameof(ArrivalTime));
            }
        }

        private string _startTime = "Início";
        public string StartTime
        {
            get
            {
                var startTime = "";
                // Unlike the other three time labels, StartTimeSpan must also exceed
                // TimeSpan.MinValue before it is used. Otherwise the DateTime fallback with its
                // 1900 cutoff applies.
                if (SelectedOrder.StartTimeSpan != null && SelectedOrder.StartTimeSpan > TimeSpan.MinValue)
                {
                    startTime = TimeHelperCore.ToStringTime(SelectedOrder.StartTimeSpan.Value);
                }
                else if (SelectedOrder.StartTime != null)
                {
                    if (SelectedOrder.StartTime > new DateTime(1900, 01, 02))
                    {
                        startTime = SelectedOrder.StartTime.Value.ToString("HH:mm");
                    }
                }
                return $"Início {startTime}";
            }
            set
            {
                _startTime = value;
                OnPropertyChanged(nameof(StartTime));
            }
        }

        private string _finishTime = "Término";
        /// <summary>
        /// Follows the same order as ArrivalTime: FinishTimeSpan first, then FinishTime only when
        /// it is later than 2 January 1900.
        /// </summary>
        public string FinishTime
        {
            get
            {
                var closingTime = "";
                if (SelectedOrder.FinishTimeSpan != null)
                {
                    closingTime = TimeHelperCore.ToStringTime(SelectedOrder.FinishTimeSpan.Value);
                }
                else if (SelectedOrder.FinishTime != null)
                {
                    if (SelectedOrder.FinishTime > new DateTime(1900, 01, 02))
                    {
                        closingTime = SelectedOrder.FinishTime.Value.ToString("HH:mm");
                    }
                }
                return $"Término {closingTime}";
            }
            set
            {
                _finishTime = value;
                OnPropertyChanged(nameof(FinishTime));
            }
        }
        private string _departureTime = "Saída Cliente";
        /// <summary>
        /// The departure label uses the same lookup order, TimeSpan first and then a DateTime later
        /// than 2 January 1900.
        /// </summary>
        public string DepartureTime
        {
            get
            {
                var customerDepartureTime = "";
                if (SelectedOrder.DepartureTimeSpan != null)
                {
                    customerDepartureTime = TimeHelperCore.ToStringTime(SelectedOrder.DepartureTimeSpan.Value);
                }
                else if (SelectedOrder.DepartureTime != null)
                {
                    if (SelectedOrder.DepartureTime > new DateTime(1900, 01, 02))
                    {
                        customerDepartureTime = SelectedOrder.DepartureTime.Value.ToString("HH:mm");
                    }
                }
                return $"Saída Cliente {customerDepartureTime}";
            }
            set
            {
                _departureTime = value;
                OnPropertyChanged(nameof(DepartureTime));
            }
        }

        public MediaFile AttachedPicture
        {
            get => _attachedPicture;
            set
            {
                _attachedPicture = value;
                OnPropertyChanged(nameof(AttachedPicture));
            }
        }
        /// <summary>
        /// The field is filled from the application resources when the view model is built. The
        /// getter ignores it and returns the selected order's own icon.
        /// </summary>
        private object _statusIcon = Application.Current.Resources["RoundPendingOrderIcon"];
        public object StatusIcon
        {
            get => SelectedOrder.StatusIcon;
            set
            {
                _statusIcon = value;
                OnPropertyChanged(nameof(StatusIcon));
            }
        }

        public string Justification
        {
            get => _justification;
            set
            {
                _justification = value;
                OnPropertyChanged(nameof(Justification));
            }
        }
        /// <summary>
        /// Every change to the search text immediately starts SearchOS. Typing therefore fires one
        /// repository query per keystroke, and SearchOS keeps only the result matching the latest
        /// text.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                SearchOS();
            }
        }
        public string TextLoadingSync
        {
            get => _textLoadingSync;
            set
            {
                _textLoadingSync = value;
                OnPropertyChanged(nameof(TextLoadingSync));
            }
        }
        public string ServiceOrderActionButtonText
        {
            get => _serviceOrderActionButtonText;
            set
            {
                _serviceOrderActionButtonText = value;
                OnPropertyChanged(nameof(ServiceOrderActionButtonText));
            }
        }
        public bool Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                OnPropertyChanged(nameof(Loading));
            }
        }
        public bool ButtonLock
        {
            get => _buttonLock;
            set
            {
                _buttonLock = value;
                OnPropertyChanged(nameof(ButtonLock));
            }
        }
        public bool _isGroup;
        public bool IsGroup
        {
            get => _isGroup;
            set
            {
                _isGroup = value;
                OnPropertyChanged(nameof(IsGroup));
            }
        }
        private string _reason;
        public string Reason
        {
            get => _reason; 
            set 
            { 
                _reason = value; 
                OnPropertyChanged(nameof(Reason)); 
            }
        }
        private string _msgObs;
        public string MsgObs
        {
            get => _msgObs; 
            set 
            { 
                _msgObs = value; 
                OnPropertyChanged(nameof(MsgObs)); 
            }
        }
        private bool _statusRowHeight;
        public bool StatusRowHeight
        {
            // The row is shown whenever the order carries a non-empty StatusApi text. The setter's
            // value does not affect what the getter returns.
            get => !string.IsNullOrEmpty(SelectedOrder.StatusApi);
            set
            {
                _statusRowHeight = value;
                OnPropertyChanged(nameof(StatusRowHeight));
            }
        }

        /// <summary>
        /// isReload is passed through to LoadServiceOrder, where false prevents the server pull
        /// even when the local store is empty.
        /// </summary>
        public ServiceOrdersViewModel(bool isReload = true)
        {
            ShowRegisterVisitRowHeight = false;
            ShowRegisterVisitSavedInfoRowHeight = false;
            // Loading is queued on the main thread, which sets the bound list and flags, and is not
            // awaited. The constructor returns before the list exists.
            Device.BeginInvokeOnMainThread(async () => await InitAsync(isReload));
        }

        /// <summary>
        /// A null status means the unfiltered "all orders" tab, so the first load highlights the
        /// first tab indicator.
        /// </summary>
        public async Task InitAsync(bool isReload = true)
        {
            await LoadServiceOrder(null, isReload);
        }
        /// <summary>
        /// The popup receives this same view model as its binding context, so anything bound in it
        /// reaches SelectedOrder and the navigation commands here.
        /// </summary>
        public async void NavigateToMap()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new NavigationAppSelectionPopup() { BindingContext = this });
        }
        public async void NavigateWithMaps()
        {
            HideSideMenu();
            // Builds a directions URL with an empty start address and the order's coordinates as
            // the destination. DoubleHelperCore.ToStringPoint formats each coordinate before it
            // goes into the query string.
            Device.OpenUri(new Uri($"http://maps.google.com/maps?saddr=&daddr={DoubleHelperCore.ToStringPoint(SelectedOrder.Lat)},{DoubleHelperCore.ToStringPoint(SelectedOrder.Lng)}"));
        }
        public async void NavigateWithWaze()
        {
            HideSideMenu();
            // Builds a Waze deep link with navigate=yes from the same two coordinates and opens it
            // through the platform.
            Device.OpenUri(new Uri($"https://waze.com/ul?ll={DoubleHelperCore.ToStringPoint(SelectedOrder.Lat)},{DoubleHelperCore.ToStringPoint(SelectedOrder.Lng)}&navigate=yes"));
        }
        public void ShowModalHistoric()
        {
            // The order's OSID is passed as the message sender under the key "ShowModalHistoric".
            // A subscriber must register with sender type object to receive it.
            MessagingCenter.Send<object>(SelectedOrder.OSID, "ShowModalHistoric");
        }
        /// <summary>
        /// Guides are matched to the order by equipment name, and the database calls block until
        /// they finish. More than one guide opens the group selection page, exactly one opens its
        /// PDF directly, and none does nothing.
        /// </summary>
        public void ShowGuide()
        {
            var lstGuides = Task.Run(async () => await App.MainDatabase.GetGuideListByNameAsync(SelectedOrder.EquipmentName)).Result.ToList();
            var selectedGuideGroup = Task.Run(async () => await App.MainDatabase.GetGuideGroupByNameAsync(SelectedOrder.EquipmentName)).Result.FirstOrDefault();

            if (lstGuides != null && lstGuides.Count > 1)
            {
                // Se encontrar mais de um item mostra a underview de seleção de guias
                var groupPage = new Views.Navigation.GuidesGroupDetailView();
                // The group page gets a fresh GuidesViewModel holding the first matching guide
                // group, which may be null, and the full list of matched guides.
                var guidesViewModel = new GuidesViewModel {
                    SelectedGuideGroup = selectedGuideGroup,
                    SelectedGuideList = new ObservableCollection<Guide>(lstGuides)
                };

                groupPage.BindingContext = guidesViewModel;

                NavigationHelper.NavigateAsync(groupPage);
            }
            else if (lstGuides != null && lstGuides.Count > 0)
            {
                // Se encontrar apenas um documento ele é carregado e exibido na aplicação.
                var defaultFolder = Task.Run(async () => await PCLStorage.FileSystem.Current.GetFolderFromPathAsync(DependencyService.Get<ILocalFilePathHelper>().GetDefaultPath())).Result;
                // The PDF path is resolved inside the platform's default storage folder under the
                // guides subfolder, using the first guide's file name, and then opened through the
                // platform helper.
                var folderName = DependencyService.Get<ILocalFilePathHelper>().GetFolderGuides();
                var fileName = Task.Run(async () => await PCLHelper.GetFullPathFile(lstGuides.First().FileName, folderName, defaultFolder)).Result;

                DependencyService.Get<ILocalFilePathHelper>().LoadLocalPDF(fileName, true);
            }
        }
        /// <summary>
        /// Runs the server sync steps in sequence, then queries the local store with the current
        /// SearchText and Status. A refresh therefore keeps whichever tab and search filter are
        /// active.
        /// </summary>
        public async System.Threading.Tasks.Task RefreshAction()
        {
            Loading = true;

            var serviceOrdersSvc = new ServiceOrdersService();

            await serviceOrdersSvc.ManagerServiceInfoApi("", null);
            await serviceOrdersSvc.UpdateInfoServiceOrders();

            // This query reads only after both service calls complete, so the list reflects what
            // they wrote locally.
            var lstReturn = await ServiceOrdersRequest.ListServiceOrderBySearchAsync(SearchText, Status);
            ServiceOrders = lstReturn;

            Loading = false;
        }
        /// <summary>
        /// Gives way to ValidateFormHasPart first, then asks for confirmation. Only a "Sim" answer
        /// marks the order accepted, saves it locally, pushes the scheduling update, reloads the
        /// full list and reopens the order list page.
        /// </summary>
        public async Task AcceptServiceOrder()
        {

            ButtonLock = false;
            var result = await ValidateFormHasPart();

            if (result)
            {

                var isAccepted = await App.NavigationService.NavigationStack[0].DisplayAlert("Agendamento", "Deseja aceitar o agendamento?", "Sim", "Não");
                if (isAccepted)
                {
                    try
                    {
                        var serviceOrdersSvc = new ServiceOrdersService();

                        AppCenterServices.AppCenterAnalytics("clicou para aceitar o agendamento");
                        // Acceptance sets Status 2 and StatusCode 1. StatusCode 1 makes
                        // AdjustLayout show the arrival button and the rollback row the next time
                        // the order is laid out.
                        SelectedOrder.IsAccepted = true;
                        SelectedOrder.Status = 2;
                        SelectedOrder.StatusCode = 1;
                        // The acceptance time is stored as text in day/month/year hour:minute
                        // form, for example "07/11/2023 09:40".
                        SelectedOrder.DateSchedulingApp = DateTime.Now.ToString("dd/MM/yyyy HH:mm");

                        // The local save comes before the background update, so the pushed order
                        // already carries the new status fields.
                        await ServiceOrdersRequest.UpdateServiceOrderAsync(SelectedOrder);

                        await serviceOrdersSvc.BackgroundUpdateSchedulingAsync(SelectedOrder);

                        var lstReturn = await ServiceOrdersRequest.GetServiceOrderListAsync();
                        ServiceOrders = lstReturn;

                        NavigationHelper.NavigateAsync(new ServiceOrdersView(true));
                    }
                    catch (Exception ex)
                    {
                        // Failures are reported to App Center with a Scheduling tag and shown to the
                        // user; the order fields set above stay changed in memory.
                        var crashProperties = new Dictionary<string, string>{
                            { "Background", "Scheduling" }
                        };

                        AppCenterServices.TrackError(ex, crashProperties);
                        await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Não foi possível aceitar o agendamento, tente novamente!", "OK");
                    }
                }


            }

            ButtonLock = true;
        }

        public async Task DownloadLastAttendant()
        {
            // The spinner turns on and the download button hides before the request. Both are
            // reset on success and on failure, so the download can be retried.
            IsLoadingHistoricDownload = false;
            try
            {
                var serviceOrdersSvc = new ServiceOrdersService();

                // The spinner is switched on only inside the try block, so the first reset above
                // just clears any spinner left from an earlier call.
                IsLoadingHistoricDownload = true;
                IsVisibleHistoricDownload = false;
                await serviceOrdersSvc.LoadHistoric(SelectedOrder.OSID);
                IsLoadingHistoricDownload = false;
                // Re-running AdjustLayout re-reads the local history. If the download stored
                // records, IsVisibleHistoric turns on and the download button stays hidden.
                AdjustLayout();
            }
            catch (Exception ex)
            {
                IsLoadingHistoricDownload = false;
                IsVisibleHistoricDownload = true;
                var crashProperties = new Dictionary<string, string>{
                    { "Background", "DownloadLastAttendant" }
                };

                AppCenterServices.TrackError(ex, crashProperties);
            }
        }


        /// <summary>
        /// After confirmation, the order jumps straight to StatusCode 3 with SkipAttendant set.
        /// Start, finish and departure all become now, it is saved locally, and the skip report
        /// page opens with this order.
        /// </summary>
        public async Task ServiceOrderSkipAttendant()
        {
            var isAccepted = await ConfirmInit("Tem certeza?");

            if (isAccepted)
            {
                HideSideMenu();
                AppCenterServices.AppCenterAnalytics("iniciou o pulo do atendimento");
                SelectedOrder.StatusCode = 3;
                SelectedOrder.SkipAttendant = true;
                SelectedOrder.StartTime = DateTime.Now;
                // StartTimeSpan is taken from the same StartTime value, so the label and the
                // stored DateTime agree to the second.
                SelectedOrder.StartTimeSpan = SelectedOrder.StartTime.Value.TimeOfDay;
                SelectedOrder.FinishTime = DateTime.Now;
                SelectedOrder.DepartureTime = DateTime.Now;
                // Assigning an empty string only raises StartTime's change notification. The
                // getter then shows the new StartTimeSpan, for example "Início 10:15".
                StartTime = "";

                await ServiceOrdersRequest.UpdateServiceOrderAsync(SelectedOrder);

                NavigationHelper.NavigateAsync(new RatSkipAttendant(SelectedOrder));
            }
        }
        /// <summary>
        /// Confirmed rollback returns the order to StatusCode 0 and Status 1, clears acceptance and
        /// its scheduling text, and saves locally. It then queues a "RollBack" task for the
        /// background service before reopening the list.
        /// </summary>
        public async Task ServiceOrderRollbackScheduling()
        {
            var isAccepted = await ConfirmInit("Tem certeza?");

            if (isAccepted)
            {
                HideSideMenu();

                var serviceOrdersSVC = new ServiceOrdersService();

                AppCenterServices.AppCenterAnalytics("clicou para desfazer o aceite da agenda");
                SelectedOrder.StatusCode = 0;
                SelectedOrder.Status = 1;
                SelectedOrder.IsAccepted = false;
                SelectedOrder.DateSchedulingApp = "";


                await ServiceOrdersRequest.UpdateServiceOrderAsync(SelectedOrder);

                // The task row links to the order through its local Id, and Close false marks it
                // as not yet processed. It is inserted before StartServiceBackground is called, so
                // it is already stored when the service starts.
                var backgroundTask = new BackgroundTask()
                {
                    ActionId = SelectedOrder.Id,
                    Title = "RollBack",
                    Close = false
                };

                await App.MainDatabase.ConnectionAsync.InsertAsync(backgroundTask);

                serviceOrdersSVC.StartServiceBackground();                

                NavigationHelper.NavigateAsync(new ServiceOrdersView(false));
            }
        }

        public async Task OpenDeviceSetup()
        {
            // new Uri throws when DeviceSetupLink is null or not a valid absolute URI, so the
            // order needs a complete link here.
            await Browser.OpenAsync(new Uri(SelectedOrder.DeviceSetupLink), BrowserLaunchMode.SystemPreferred);
        }

        public void ShowPopupThumb(ImageSource img)
        {
            // The tapped thumbnail image is sent as the message sender under "ShowDetailsThumb"
            // for whichever view subscribes to show it.
            MessagingCenter.Send(img, "ShowDetailsThumb");
        }

        /// <summary>
        /// Confirmation comes first, then validation. A refusal needs a trimmed justification of at
        /// least five characters: "ok" is rejected, while "sem peça" passes. Valid refusals update
        /// the order, the list, any linked part order, and the server scheduling.
        /// </summary>
        public async Task NoAcceptServiceOrderSend()
        {
            var result = await App.NavigationService.NavigationStack[0].DisplayAlert("Agendamento", "Deseja recusar o agendamento?", "Sim", "Não");

            if (result)
            {
                // A null or blank justification is caught by IsNullOrWhiteSpace before the length
                // check, so the null-conditional length comparison only matters for short
                // non-blank text.
                if (string.IsNullOrWhiteSpace(Justification?.Trim()) || Justification?.Trim().Length < 5)
                {
                    await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Preencha o campo justificativa!", "OK");
                }
                else
                {
                    var serviceOrdersSvc = new ServiceOrdersService();
                    
                    AppCenterServices.AppCenterAnalytics("clicou para não aceitar o agendamento");
                    SelectedOrder.IsAccepted = false;
                    // Refusal sets Status 0 and copies the untrimmed justification onto the order.
                    // The trimmed text is what UpdateScheduling sends later.
                    SelectedOrder.Status = 0;
                    SelectedOrder.Justification = Justification;
                    SelectedOrder.DateSchedulingApp = $"{DateTime.Now.ToString("dd/MM/yyyy HH:mm")}";

                    await ServiceOrdersRequest.UpdateServiceOrderAsync(SelectedOrder);

                    var lstReturn = await ServiceOrdersRequest.GetServiceOrderListAsync();

                    ServiceOrders = lstReturn;

                    // A part order is looked up by the order's ScheduleId. When none exists, the
                    // part update is skipped and the refusal still proceeds.
                    var sPart = await PartOrdersRequest.GetPartOrderBySchedulingIDAsync(SelectedOrder.ScheduleId);
                    if (sPart != null)
                    {

                        sPart.Status = 0;
                        sPart.Accepted = false;
                        sPart.Justification = Justification;
                        sPart.DateAttendantApp = $"{DateTime.Now.ToString("dd/MM/yyyy HH:mm")}";

                        await PartOrdersRequest.UpdatePartOrderAsync(sPart);
                    }

                    await serviceOrdersSvc.BackgroundUpdateSchedulingAsync(SelectedOrder);
                    // Passes 0 with the trimmed justification to UpdateScheduling after the
                    // background update of the same order.
                    await serviceOrdersSvc.UpdateScheduling(0, Justification?.Trim(), SelectedOrder);

                    NavigationHelper.NavigateAsync(new ServiceOrdersView(false));
                }
            }

        }
        public async void NavigateBack()
        {
            NavigationHelper.NavigateBackAsync(false);
        }
        public void NoAcceptServiceOrder()
        {
            // Only reveals the 50-unit justification bar. Nothing is sent until
            // NoAcceptServiceOrderSend runs, and AdjustLayout collapses the bar again to 0.
            JustificationServiceOrderBarRowHeight = 50;
        }
        public void UpdateCurrentDateTime()
        {
            // Produces day/month/year followed by ", às HH:mm horas", for example "07/11/2023, às
            // 09:40 horas".
            CurrentDateTimeString = $"{DateTime.Now.ToString("dd/MM/yyyy")}, às {DateTime.Now.ToString("HH:mm")} horas";
        }
        /// <summary>
        /// Lays out the detail page for SelectedOrder. It clears the justification, skip and
        /// rollback rows, reads four local lists by OS id or equipment name, sets history, guide,
        /// occurrence, bad-use and rating flags, and then picks accept bar, timeline and action
        /// button from IsAccepted and StatusCode.
        /// </summary>
        public void AdjustLayout()
        {
            JustificationServiceOrderBarRowHeight = 0;
            ServiceOrderSkipRowHeight = 0;
            ServiceOrderRollbackRowHeight = 0;
            Justification = "";

            // These reads block on the database, so the layout is complete before the setter that
            // called AdjustLayout returns.
            var attendantsHistoric = Task.Run(async () => await App.MainDatabase.GetLocalHistoricListByOSAsync(SelectedOrder.OSID)).Result;
            var listGuideFile = Task.Run(async () => await App.MainDatabase.GetGuideListByNameAsync(SelectedOrder.EquipmentName)).Result;
            var listEquipmentPart = Task.Run(async () => await App.MainDatabase.GetEquipmentPartByNameAsync(SelectedOrder.EquipmentName)).Result;
            var lstOccurrenceOS = Task.Run(async () => await App.MainDatabase.GetOccurrenceByOSIDAsync(SelectedOrder.OSID)).Result;

            // The two history flags are always opposite: any local history shows the history entry
            // and hides the download button, and no history does the reverse.
            IsVisibleHistoric = attendantsHistoric != null && attendantsHistoric.Count > 0;
            IsVisibleHistoricDownload = attendantsHistoric == null || !(attendantsHistoric.Count > 0);

            HasGuideRowHeight = listEquipmentPart != null && listEquipmentPart.Count > 0 ? 50 : 0;

            // Occurrence and guide-file rows use the marker "S" for present and an empty string
            // for absent, not a numeric height.
            HasOccurrenceRowHeight = lstOccurrenceOS != null && lstOccurrenceOS.Count > 0 ? "S" : "";

            HasGuideFileRowHeight = listGuideFile != null && listGuideFile.Count > 0 ? "S" : "";
            // The equipment budget flag is compared case-insensitively with "sim". A null value
            // gives height 0 and hides the bad-use row.
            HasBadUseRowHeight = SelectedOrder.EquipmentNeedBudget?.ToLower() == "sim" ? 50 : 0;

            ShowHasBadUseRowHeight = SelectedOrder.EquipmentNeedBudget?.ToLower() == "sim";
            // The rating row flag is the inverse of AllowRating, and rating is enabled only once
            // the order already holds a Rating value.
            ShowRatingRowHeight = !SelectedOrder.AllowRating;
            EnableRating = SelectedOrder.Rating != null;

            OccurrenceOS = lstOccurrenceOS;

            // The height allows 70 per occurrence plus half the message length, rounded away from
            // zero, plus 10 each. For two messages of 30 and 45 characters: 140 + (15 + 10) + (23
            // + 10) = 198.
            if (HasOccurrenceRowHeight == "S")
            {
                int qtdline = 70 * lstOccurrenceOS.Count;

                foreach (var item in lstOccurrenceOS)
                {
                    var linha = (int)Math.Round(item.Msg.Length / 2d, 0, MidpointRounding.AwayFromZero) + 10;
                    qtdline += linha;
                }

                HeightOccurrenceOS = qtdline;
            }

            ShowRegisterDateTimeRowHeight = false;
            // The backing field is written directly, so no change notification is raised for
            // ShowAttachmentsRowHeight here.
            _showAttachmentsRowHeight = true;

            // For StatusCode above 6, none of the row heights, button text or segments below
            // change, and they keep their previous values.
            if (SelectedOrder.StatusCode <= 6)
            {
                // A pending, unaccepted order shows only the accept bar and the map button, with
                // the timeline and action button collapsed, and stops here.
                if (!SelectedOrder.IsAccepted)
                {
                    AcceptServiceOrderBarRowHeight = 50;
                    TimeLineRowHeight = 0;
                    ServiceOrderActionButtonRowHeight = 0;
                    NavigateToMapButtonRowHeight = 50;
                    ShowRegisterVisitRowHeight = false;
                    ShowRegisterVisitSavedInfoRowHeight = false;
                    return;
                }

                AcceptServiceOrderBarRowHeight = 0;
                TimeLineRowHeight = 50;
                ServiceOrderActionButtonRowHeight = 0;
                NavigateToMapButtonRowHeight = 50;

                // Accepted orders start from a pending first segment. StatusCodes 0 and 4 to 6
                // keep this timeline with the action button hidden.
                FirstSegment = TimelineSegmentBuilder.PendingStartSegment();
                SecondSegment = TimelineSegmentBuilder.EmptyMiddleSegment();
                ThirdSegment = TimelineSegmentBuilder.EmptyMiddleSegment();
                FourthSegment = TimelineSegmentBuilder.EmptyEndSegment();

                ShowRegisterVisitRowHeight = false;
                ShowRegisterVisitSavedInfoRowHeight = false;

                switch (SelectedOrder.StatusCode)
                {
                    // StatusCode 1 shows the arrival button together with the rollback option. The
                    // map button stays at 50 and the timeline stays at its pending start.
                    case 1://iniciar
                        ServiceOrderActionButtonRowHeight = 50;
                        ServiceOrderRollbackRowHeight = 50;
                        ServiceOrderActionButtonText = "CLIQUE AQUI AO CHEGAR NO CLIENTE";
                        return;
                    // StatusCode 2 swaps rollback for the skip option, hides the map button and
                    // advances the timeline so the second step is pending.
                    case 2: //iniciar atendimento
                        ServiceOrderActionButtonRowHeight = 50;
                        ServiceOrderSkipRowHeight = 50;
                        ServiceOrderActionButtonText = "INICIAR ATENDIMENTO";
                        NavigateToMapButtonRowHeight = 0;

                        FirstSegment = TimelineSegmentBuilder.DoneStartSegment();
                        SecondSegment = TimelineSegmentBuilder.PendingMiddleSegment();
                        ThirdSegment = TimelineSegmentBuilder.EmptyMiddleSegment();
                        FourthSegment = TimelineSegmentBuilder.EmptyEndSegment();
                        return;
                    // StatusCode 3 changes the button text, while its row height stays at the 0
                    // set above, and advances the timeline so the third step is pending.
                    case 3: //Finalizar atendimento
                        ServiceOrderActionButtonText = "FINALIZAR ATENDIMENTO";
                        NavigateToMapButtonRowHeight = 0;

                        FirstSegment = TimelineSegmentBuilder.DoneStartSegment();
                        SecondSegment = TimelineSegmentBuilder.DoneMiddleSegment();
                        ThirdSegment = TimelineSegmentBuilder.PendingMiddleSegment();
                        FourthSegment = TimelineSegmentBuilder.EmptyEndSegment();
                        return;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// The status is stored first so later searches and refreshes reuse the same filter. Null,
        /// 1 and 2 each paint their own tab indicator white and reset the other two to the
        /// parameterless Color value. Any other status leaves the indicator colours unchanged.
        /// </summary>
        public async System.Threading.Tasks.Task LoadServiceOrder(int? status = null, bool isReload = true)
        {
            Status = status;

            if (status == null)
            {
                IndicationBarTap1 = new Color(255, 255, 255);
                IndicationBarTap2 = new Color();
                IndicationBarTap3 = new Color();
            }
            else if (status != null && status == 1)
            {
                IndicationBarTap2 = new Color(255, 255, 255);
                IndicationBarTap1 = new Color();
                IndicationBarTap3 = new Color();
            }
            else if (status != null && status == 2)
            {
                IndicationBarTap3 = new Color(255, 255, 255);
                IndicationBarTap1 = new Color();
                IndicationBarTap2 = new Color();
            }


            var serviceOrdersSvc = new ServiceOrdersService();

            var listSO = await ServiceOrdersRequest.GetServiceOrderAllListAsync();

            // The server is contacted only when reloading, online, and the local store returned an
            // empty list. For example, with zero local orders online it syncs and then queries,
            // and with three local orders it only queries locally.
            if (isReload &&
                CrossConnectivity.Current.IsConnected &&
                listSO != null && listSO.Count == 0)
            {
                // Loading wraps only the server path. The local-only branch never turns the
                // indicator on.
                Loading = true;
                await serviceOrdersSvc.ManagerServiceInfoApi("", null);
                var lstReturn = await ServiceOrdersRequest.ListServiceOrderBySearchAsync(SearchText, Status);
                ServiceOrders = lstReturn;

                Loading = false;
            }
            else
            {
                var lstReturn = await ServiceOrdersRequest.ListServiceOrderBySearchAsync(SearchText, Status);
                ServiceOrders = lstReturn;
            }
        }
        public async void SearchOS()
        {
            // Only the search for the text still typed sets the list; an earlier one finishing
            // later is dropped.
            var searchText = SearchText;
            // The search also applies the current Status, so typing filters within the active tab.
            var lstReturn = await ServiceOrdersRequest.ListServiceOrderBySearchAsync(searchText, Status);
            if (searchText == SearchText)
            {
                ServiceOrders = lstReturn;
            }
        }
        /// <summary>
        /// Acts on the order's current step. StatusCode 1 checks ValidateStart and then opens the
        /// KM form popup with the order Id. StatusCode 2 confirms, moves the order to 3 with all
        /// times set to now, saves it, adds points to its report and opens the parts page. Other
        /// codes only toggle ButtonLock.
        /// </summary>
        public async Task ServiceOrderActionButton()
        {
            ButtonLock = false;
            if (SelectedOrder.StatusCode == 1)//chegada no cliente
            {
                var result = await ValidateStart();
                if (result)
                {
                    NavigationHelper.PushPopupAsync(new FormKMs(SelectedOrder.Id));
                }
            }
            else if (SelectedOrder.StatusCode == 2)//iniciar atendimento
            {
                var confirmInit = await ConfirmInit();

                if (confirmInit)
                {
                    RatServices ratSvc = new RatServices();

                    AppCenterServices.AppCenterAnalytics("chegou iniciou o atendimento");
                    SelectedOrder.StatusCode = 3;
                    SelectedOrder.StartTime = DateTime.Now;
                    SelectedOrder.StartTimeSpan = SelectedOrder.StartTime.Value.TimeOfDay;
                    SelectedOrder.FinishTime = DateTime.Now;
                    SelectedOrder.DepartureTime = DateTime.Now;
                    StartTime = "";

                    await ServiceOrdersRequest.UpdateServiceOrderAsync(SelectedOrder);
                    // Points are added using the order's ScheduleId after the local save and
                    // before the parts page opens.
                    await ratSvc.SetPointsAddInRat(SelectedOrder.ScheduleId);

                    NavigationHelper.NavigateAsync(new PartsView(SelectedOrder));
                }
            }

            ButtonLock = true;
        }

        public void NavigateToHome()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new HomeView());
        }

        public void NavigateEquipmentParts()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new EquipmentPartsView(SelectedOrder));
        }

        public void NavigateIssueDetails()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new DetailIssue(SelectedOrder));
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

        /// <summary>
        /// Orders without parts always pass. Orders with parts pass only when at least one part
        /// order exists and every part has Status 2. For example, statuses [2, 2] pass, while [2,
        /// 1] or an empty list show the alert and fail.
        /// </summary>
        public async Task<bool> ValidateFormHasPart()
        {
            if (SelectedOrder.HasParts)
            {
                var lstPart = await PartOrdersRequest.ListPartOrderBySchedulingIDAsync(SelectedOrder.ScheduleId);
                if (lstPart != null && lstPart.Count > 0)
                {
                    var isDone = lstPart.TrueForAll(x => x.Status == 2);

                    if (isDone)
                    {
                        return true;
                    }
                }

                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "É necessário retirar as peças, antes de aceitar o agendamento", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// With an attendance already open, starting is allowed only when HasMoreAttendantAsync
        /// reports true and both orders share the same CNPJ. Otherwise an alert names the open
        /// order. With none open, starting is allowed from eight hours before ScheduleDate, so a
        /// 14:00 schedule can start from 06:00.
        /// </summary>
        public async Task<bool> ValidateStart()
        {
            var attendantRun = await App.MainDatabase.GetLocalServiceOrderOpenListAsync();

            //Valida pendencia pela OS atual.
            if (attendantRun != null)
            {
                if (await App.MainDatabase.HasMoreAttendantAsync(attendantRun) &&
                    SelectedOrder.CompanyLocalCNPJ == attendantRun.CompanyLocalCNPJ)
                {
                    return true;
                }
                else
                {

                    await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Já existe um atendimento em andamento. Envie os dados do atendimento " + attendantRun.ServiceOrderNumber + " para prosseguir!", "OK");

                    return false;
                }
            }
            else if (DateTime.Now >= this.SelectedOrder.ScheduleDate.AddHours(-8)) //Verifica se pode iniciar ocorrencia
            {
                return true;
            }
            else
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Você só pode iniciar um agendamento oito horas antes do inicio previsto!", "OK");
                return false;
            }
        }

        /// <summary>
        /// Uses the first page on the navigation stack to show the dialog, and returns true only
        /// for "Sim".
        /// </summary>
        private async Task<bool> ConfirmInit(string msg = "Deseja iniciar?")
        {
            return await App.NavigationService.NavigationStack[0].DisplayAlert("Confirmação", msg, "Sim", "Não");
        }

        public void ShowSideMenu()
        {
            IsSideMenuVisible = true;
            // Ninety units is the open width. HideSideMenu sets it back to 0, and most navigation
            // methods call HideSideMenu first.
            SideMenuColumnWidth = new GridLength(90);
        }
        public void HideSideMenu()
        {
            IsSideMenuVisible = false;
            SideMenuColumnWidth = new GridLength(0);
        }
        public void NavigateToServiceOrders()
        {
            HideSideMenu();
            // Opens a new order list page with true, the same argument AcceptServiceOrder uses.
            // Refusal and rollback pass false instead.
            NavigationHelper.NavigateAsync(new ServiceOrdersView(true));
        }

        public void NavigateToGuides()
        {
            HideSideMenu();

            NavigationHelper.NavigateAsync(new GuidesView());
        }
    }
}
