/*
 * Backs the multi-step service report pages for one selected service order: form fields bound to
 * the pages are copied into SelectedOrder and saved locally as they change. Step decides which
 * saves run and what NavigateNext does. Step 1 validates the parts and opens the attendant page.
 * Step 2 validates the attendant form, the occurrence, the times and the hour meter before opening
 * the conference page. Step 3 opens the signature page, and step 4 asks the signature view to
 * save. The class also rebuilds the parts lists and their height strings, handles photo
 * attachments through RatServices, drives the side menu, and can push the attendant data to the
 * server. SelectedOrder must be assigned before nearly any other member is used, because most
 * getters, setters and actions read it directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.ServiceModels;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Views.Navigation;
using JalveNix.Tecnicos.Views.Popups;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.ViewModels
{
    public class RatViewModel : BindableObject
    {
        #region Proriedades de Objeto
        /// <summary>
        /// Each read of a command property builds a new Command instance, so a binding holds
        /// whichever instance it read last.
        /// </summary>
        public ICommand ShowSideMenuCommand => new Command(ShowSideMenu);
        public ICommand HideSideMenuCommand => new Command(HideSideMenu);
        public ICommand NavigateBackCommand => new Command(NavigateBack);
        public ICommand NavigateToServiceOrdersCommand => new Command(NavigateToServiceOrders);
        public ICommand NavigateToHomeCommand => new Command(NavigateToHome);
        /// <summary>
        /// The async lambdas are passed to the plain Command constructor, so the command does not
        /// wait for the task. A later tap can start a second run while the first is still awaiting.
        /// </summary>
        public ICommand ForceToSyncCommand => new Command(async () => await ForceToSync());
        public ICommand NavigateNextCommand => new Command(async () => await NavigateNext());
        public ICommand NavigateNextWithConfirmCommand => new Command(async () => await NavigateWithConfirmNext());
        public ICommand ResetSignatureCommand => new Command(ResetSignature);
        public ICommand NavigateMoreInfoRatCommand => new Command(NavigateMoreInfoRat);
        public ICommand NavigateToRatCommand => new Command(NavigateToRat);
        /// <summary>
        /// The parameter comes from the binding's CommandParameter and is passed unchanged to
        /// NavigateListPart as the report type info.
        /// </summary>
        public ICommand NavigateListPartCommand => new Command<string>(async (string ratTypeInfo) => await NavigateListPart(ratTypeInfo));
        public ICommand SetSettingsPointCommand => new Command<string>(pointId => SetSettingsPoint(pointId));
        public ICommand TakeNewPictureCommand => new Command(async () => await TakeNewPicture());
        public ICommand NavigateAttachmentsCommand => new Command(NavigateAttachments);
        public ICommand ShowPopupThumbCommand => new Command<ImageSource>(img => ShowPopupThumb(img));
        public ICommand RemoveImageCommand => new Command<AttachmentFiles>(async img => await RemoveImage(img));
        /// <summary>
        /// The option lists are plain auto-properties with no change notification, so they must be
        /// filled before the page binds to them.
        /// </summary>
        public List<string> EquipmentOccurenceOptionsList { get; set; }
        public List<string> EquipmentWasFixedOptionsList { get; set; }
        public List<string> NeedsReVisitOptionsList { get; set; }
        /// <summary>
        /// The Has*Parts flags are set to "S" when the matching collection has items and to an
        /// empty string otherwise. They are plain auto-properties, so changing them raises no
        /// notification of their own.
        /// </summary>
        public string HasAppliedParts { get; set; }
        public string HasRequestParts { get; set; }
        public string HasBudgetParts { get; set; }
        public string HasRegressParts { get; set; }
        /// <summary>
        /// Recomputed from DeviceHelper on every read; nothing here caches it.
        /// </summary>
        public int WidthButtonFloat => DeviceHelper.WidthButtonAbsolute();

        private bool _isSideMenuVisible;
        public bool IsSideMenuVisible
        {
            get => _isSideMenuVisible;
            set
            {
                _isSideMenuVisible = value; 
                OnPropertyChanged(nameof(IsSideMenuVisible));
            }
        }

        /// <summary>
        /// A width of zero at start keeps the side menu column collapsed until ShowSideMenu runs.
        /// </summary>
        private GridLength _sideMenuColumnWidth = 0;
        public GridLength SideMenuColumnWidth
        {
            get => _sideMenuColumnWidth;
            set
            {
                _sideMenuColumnWidth = value;
                OnPropertyChanged(nameof(SideMenuColumnWidth));
            }
        }
        #endregion

        #region Ações de Ações

        /// <summary>
        /// Mostrar painel lateral
        /// </summary>
        public void ShowSideMenu()
        {
            IsSideMenuVisible = true;
            // The width goes to 90 units whenever the menu shows and back to zero in HideSideMenu,
            // so the visibility flag and the column width always change together.
            SideMenuColumnWidth = new GridLength(90);
        }

        /// <summary>
        /// Ocultar painel lateral
        /// </summary>
        public void HideSideMenu()
        {
            IsSideMenuVisible = false;
            SideMenuColumnWidth = new GridLength(0);
        }

        /// <summary>
        /// Navegar para a página anterior
        /// </summary>
        public void NavigateBack()
        {
            NavigationHelper.NavigateBackAsync();
        }

        /// <summary>
        /// Navegar para os atendimentos
        /// </summary>
        public void NavigateToServiceOrders()
        {
            NavigationHelper.NavigateAsync(new ServiceOrdersView(true));
        }

        /// <summary>
        /// Navegar para a tela principal
        /// </summary>
        public void NavigateToHome()
        {
            NavigationHelper.NavigateAsync(new HomeView());
        }

        /// <summary>
        /// Opens the more-info popup keyed by the selected order's Id, so SelectedOrder must
        /// already be set.
        /// </summary>
        public void NavigateMoreInfoRat()
        {
            NavigationHelper.PushPopupAsync(new MoreInfoRat(SelectedOrder.Id));
        }

        public void NavigateToRat()
        {
            // Opens the conference page with the value 6, where NavigateNext at step 2 opens the
            // same page with 3.
            NavigationHelper.NavigateAsync(new RatConference(SelectedOrder, 6));
        }

        /// <summary>
        /// Hides the side menu, clears the saved part-list filter, and then opens the parts list
        /// for the given type and the order's equipment model.
        /// </summary>
        public async Task NavigateListPart(string ratTypeInfo)
        {
            ///Esconde as ações do relatório
            HideSideMenu();
            // The clear is awaited before navigating, so the filter is already empty when the list
            // page is built.
            await RatRequest.ClearFilterSelectedAsync();
            NavigationHelper.NavigateAsync(new RatListParts(SelectedOrder, ratTypeInfo, SelectedOrder.EquipmentModelId));
        }

        public void ResetSignature()
        {
            // Sends "ClearSignature" with a string sender. Only subscribers registered for a
            // string sender under that message name receive it.
            MessagingCenter.Send("", "ClearSignature");
        }

        /// <summary>
        /// Nothing happens for a Step value outside 1 to 4. Each branch either opens the next page
        /// or stays on the current one after a validation alert.
        /// </summary>
        public async Task NavigateNext()
        {
            // The menu is hidden before any validation, so it stays closed even when validation
            // fails and no navigation follows.
            HideSideMenu();
            if (Step == 1)
            {
                // At step 1, the attendant page opens only when ValidateFormParts returns true.
                if (await ValidateFormParts())
                    NavigationHelper.NavigateAsync(new RatAttendant(SelectedOrder));
            }
            else if (Step == 2)
            {
                // The four checks run in order, and each runs only if all earlier ones passed.
                // ValidateFormAttendant comes first because it reloads the form fields from
                // SelectedOrder and fills "-" values from the last finished order before the later
                // checks read them.
                var bFormAttendant = await ValidateFormAttendant();

                if (bFormAttendant)
                    bFormAttendant = await ValidateOccurrenceInnerFactory();

                if (bFormAttendant)
                    bFormAttendant = await ValidateFormTime();

                if (bFormAttendant)
                    bFormAttendant = await ValidateHourMeter();

                if (bFormAttendant)
                    NavigationHelper.NavigateAsync(new RatConference(SelectedOrder, 3));
            }
            else if (Step == 3)
            {
                NavigationHelper.NavigateAsync(new RatSignature(SelectedOrder));
            }
            else if (Step == 4)
            {
                // Step 4 does not navigate here; the save is left to whichever subscriber handles
                // the "SaveSignature" message.
                MessagingCenter.Send("", "SaveSignature");
            }
        }

        /// <summary>
        /// Asks for confirmation first. Answering "Não" leaves the page untouched and runs no
        /// validation.
        /// </summary>
        public async Task NavigateWithConfirmNext()
        {
            if (await ConfirmInit("Confirma a conclusão do atendimento"))
                await NavigateNext();
        }

        /// <summary>
        /// Opens the same popup for the selected order as NavigateMoreInfoRat.
        /// </summary>
        public void SetSettingsPoint(string pointId)
        {
            NavigationHelper.PushPopupAsync(new MoreInfoRat(SelectedOrder.Id));
        }
        #endregion

        #region Propriedades

        /// <summary>
        /// Título da Pagina
        /// </summary>
        private string _pageTitle;
        public string PageTitle
        {
            // Built on every read from the order number and owner name, joined by " - ", so it
            // requires a non-null SelectedOrder.
            get => $"{SelectedOrder.ServiceOrderNumber} - {SelectedOrder.CompanyOwnerName}";
            set
            {
                _pageTitle = value;
                OnPropertyChanged(nameof(PageTitle));
            }
        }

        /// <summary>
        /// Ordem de serviço selecionada
        /// </summary>
        private ServiceOrder _selectedOrder;
        /// <summary>
        /// Nearly every getter, setter and action in this class dereferences this order. Assigning
        /// it replaces the object the auto-saves write into.
        /// </summary>
        public ServiceOrder SelectedOrder
        {
            get => _selectedOrder;
            set
            {
                _selectedOrder = value;
                OnPropertyChanged(nameof(SelectedOrder));
            }
        }

        /// <summary>
        /// The timeline starts with the first two segments done and the rest empty, ending in an
        /// empty end segment.
        /// </summary>
        private TimelineSegment _firstSegment = TimelineSegmentBuilder.DoneStartSegment();
        public TimelineSegment FirstSegment
        {
            get => _firstSegment;
            set
            {
                _firstSegment = value;
                OnPropertyChanged(nameof(FirstSegment));
            }
        }

        private TimelineSegment _secondSegment = TimelineSegmentBuilder.DoneMiddleSegment();
        public TimelineSegment SecondSegment
        {
            get => _secondSegment;
            set
            {
                _secondSegment = value;
                OnPropertyChanged(nameof(SecondSegment));
            }
        }

        private TimelineSegment _thirdSegment = TimelineSegmentBuilder.EmptyMiddleSegment();
        public TimelineSegment ThirdSegment
        {
            get => _thirdSegment;
            set
            {
                _thirdSegment = value;
                OnPropertyChanged(nameof(ThirdSegment));
            }
        }

        private TimelineSegment _fourthSegment = TimelineSegmentBuilder.EmptyMiddleSegment();
        public TimelineSegment FourthSegment
        {
            get => _fourthSegment;
            set
            {
                _fourthSegment = value;
                OnPropertyChanged(nameof(FourthSegment));
            }
        }

        private TimelineSegment _fifthSegment = TimelineSegmentBuilder.EmptyEndSegment();
        public TimelineSegment FifthSegment
        {
            get => _fifthSegment;
            set
            {
                _fifthSegment = value;
                OnPropertyChanged(nameof(FifthSegment));
            }
        }

        /// <summary>
        /// Peças aplicadas
        /// </summary>
        private ObservableCollection<RatPointViewModel> _appliedParts;
        public ObservableCollection<RatPointViewModel> AppliedParts
        {
            get => _appliedParts;
            set
            {
                _appliedParts = value;
                OnPropertyChanged(nameof(AppliedParts));
                // The base height depends on HeightPartsRB, so HeightPartsRB must be set before
                // AppliedParts. For example, 3 parts with HeightPartsRB = 80 give "3|56"; any
                // other value of HeightPartsRB gives "3|96".
                var heightBase = HeightPartsRB == 80 ? 56 : 96;
                // The height strings all use the form "count|base". Assigning null here throws at
                // .Count, so callers pass an empty collection instead.
                HeightAppliedParts = _appliedParts.Count + "|" + heightBase;
                HasAppliedParts = _appliedParts.Count > 0 ? "S" : string.Empty;
            }
        }

        /// <summary>
        /// Peças aplicadas adicional
        /// </summary>
        private ObservableCollection<RatPointViewModel> _appliedAdditionalParts;
        public ObservableCollection<RatPointViewModel> AppliedAdditionalParts
        {
            get => _appliedAdditionalParts;
            set
            {
                _appliedAdditionalParts = value;
                OnPropertyChanged(nameof(AppliedAdditionalParts));
                // Uses HeightPartsAdd as the base, so that value must be set before this
                // collection. For example, 2 items with HeightPartsAdd = 70 give "2|70".
                HeightAppliedAdditionalParts = _appliedAdditionalParts.Count + "|" + HeightPartsAdd;
            }
        }

        /// <summary>
        /// Peças requisitadas
        /// </summary>
        private ObservableCollection<RatPointViewModel> _requestedParts;
        public ObservableCollection<RatPointViewModel> RequestedParts
        {
            get => _requestedParts;
            set
            {
                _requestedParts = value;
                OnPropertyChanged(nameof(RequestedParts));
                // Requested and budget parts share HeightPartsRB as their base, taken at the
                // moment of assignment.
                HeightRequestParts = _requestedParts.Count + "|" + HeightPartsRB;
                HasRequestParts = _requestedParts.Count > 0 ? "S" : string.Empty;
            }
        }

        /// <summary>
        /// Peças orçadas
        /// </summary>
        private ObservableCollection<RatPointViewModel> _budgetParts;
        public ObservableCollection<RatPointViewModel> BudgetParts
        {
            get => _budgetParts;
            set
            {
                _budgetParts = value;
                OnPropertyChanged(nameof(BudgetParts));
                HeightBudgetParts = _budgetParts.Count + "|" + HeightPartsRB;
                HasBudgetParts = _budgetParts.Count > 0 ? "S" : string.Empty;
            }
        }

        /// <summary>
        /// Peças de retorno
        /// </summary>
        private ObservableCollection<RatPointViewModel> _regressParts;
        public ObservableCollection<RatPointViewModel> RegressParts
        {
            get => _regressParts;
            set
            {
                _regressParts = value;
                OnPropertyChanged(nameof(RegressParts));
                // Regress parts always use a fixed base of 60, so 4 items give "4|60".
                HeightRegressParts = _regressParts.Count + "|60";
                HasRegressParts = _regressParts.Count > 0 ? "S" : string.Empty;
            }
        }

        /// <summary>
        /// The totals are summed from Quantity on each read and raise no change notification. Their
        /// collection must be non-null when they are read.
        /// </summary>
        public int AppliedPartsTotal => AppliedParts.Sum(x => x.Quantity);
        public int RequestPartsTotal => RequestedParts.Sum(x => x.Quantity);
        public int BudgetPartsTotal => BudgetParts.Sum(x => x.Quantity);
        public int RegressPartsTotal => RegressParts.Sum(x => x.Quantity);

        /// <summary>
        /// Tela página
        /// </summary>
        private int _step;
        /// <summary>
        /// Step selects the branch in NavigateNext and gates AutoSaveForm (steps 1 and 2),
        /// AutoSaveAnalysis (step 1) and AutoSaveFormDateTime (step 2). While Step is any other
        /// value, the bound setters only store locally.
        /// </summary>
        public int Step
        {
            get => _step;
            set
            {
                _step = value;
                OnPropertyChanged(nameof(Step));
            }
        }

        /// <summary>
        /// Ignora o preenchimento do formulário atendente
        /// </summary>
        private bool _skipAttendant;
        public bool SkipAttendant
        {
            get => _skipAttendant;
            set
            {
                _skipAttendant = value;
                OnPropertyChanged(nameof(SkipAttendant));
            }
        }

        /// <summary>
        /// These bases are read only when a parts collection is assigned, so changing them later
        /// does not update existing height strings.
        /// </summary>
        public int HeightPartsAdd { get; set; }
        public int HeightPartsRB { get; set; }
        public ImageSource SourceSign { get; set; }
        private string _heightAppliedParts;
        /// <summary>
        /// Each height string setter only stores and notifies; the strings are recomputed only by
        /// the parts collection setters.
        /// </summary>
        public string HeightAppliedParts
        {
            get => _heightAppliedParts;
            set { _heightAppliedParts = value; OnPropertyChanged(nameof(HeightAppliedParts)); }
        }

        private string _heightAppliedAdditionalParts;
        public string HeightAppliedAdditionalParts
        {
            get => _heightAppliedAdditionalParts;
            set { _heightAppliedAdditionalParts = value; OnPropertyChanged(nameof(HeightAppliedAdditionalParts)); }
        }

        private string _heightRequestParts;
        public string HeightRequestParts
        {
            get => _heightRequestParts;
            set { _heightRequestParts = value; OnPropertyChanged(nameof(HeightRequestParts)); }
        }

        private string _heightBudgetParts;
        public string HeightBudgetParts
        {
            get => _heightBudgetParts;
            set { _heightBudgetParts = value; OnPropertyChanged(nameof(HeightBudgetParts)); }
        }
        
        private string _heightRegressParts;
        public string HeightRegressParts
        {
            get => _heightRegressParts;
            set { _heightRegressParts = value; OnPropertyChanged(nameof(HeightRegressParts)); }
        }

        private string _hourMeterValue;
        public string HourMeterValue
        {
            get => _hourMeterValue;
            // Each bound form setter calls AutoSaveForm, so every keystroke in steps 1 and 2
            // copies non-empty fields into SelectedOrder and waits for a local save.
            set { _hourMeterValue = value; OnPropertyChanged(nameof(HourMeterValue)); AutoSaveForm(); }
        }

        private string _equipmentOccurence;
        public string EquipmentOccurence
        {
            get => _equipmentOccurence;
            set { _equipmentOccurence = value; OnPropertyChanged(nameof(EquipmentOccurence)); AutoSaveForm(); }
        }

        /// <summary>
        /// The *Text companions start as "Selecione" and never trigger a save; only the value
        /// properties do.
        /// </summary>
        private string _equipmentOccurenceText = "Selecione";
        public string EquipmentOccurenceText
        {
            get => _equipmentOccurenceText;
            set { _equipmentOccurenceText = value; OnPropertyChanged(nameof(EquipmentOccurenceText)); }
        }

        private string _equipmentWasFixed;
        public string EquipmentWasFixed
        {
            get => _equipmentWasFixed;
            set { _equipmentWasFixed = value; OnPropertyChanged(nameof(EquipmentWasFixed)); AutoSaveForm(); }
        }

        private string _equipmentWasFixedText = "Selecione";
        public string EquipmentWasFixedText
        {
            get => _equipmentWasFixedText;
            set { _equipmentWasFixedText = value; OnPropertyChanged(nameof(EquipmentWasFixedText)); }
        }

        private string _needsReVisit;
        public string NeedsReVisit
        {
            get => _needsReVisit;
            set { _needsReVisit = value; OnPropertyChanged(nameof(NeedsReVisit)); AutoSaveForm(); }
        }

        private string _needsReVisitText = "Selecione";
        public string NeedsReVisitText
        {
            get => _needsReVisitText;
            set { _needsReVisitText = value; OnPropertyChanged(nameof(NeedsReVisitText)); }
        }

        private string _registerRating;
        public string RegisterRating
        {
            get => _registerRating;
            set { _registerRating = value; OnPropertyChanged(nameof(RegisterRating)); AutoSaveForm(); }
        }

        private string _registerKMInicial;
        public string RegisterKMInicial
        {
            get => _registerKMInicial;
            set { _registerKMInicial = value; OnPropertyChanged(nameof(RegisterKMInicial)); AutoSaveForm(); }
        }

        private string _registerKMFinal;
        public string RegisterKMFinal
        {
            get => _registerKMFinal;
            set { _registerKMFinal = value; OnPropertyChanged(nameof(RegisterKMFinal)); AutoSaveForm(); }
        }

        private string _registerObservation;
        public string RegisterObservation
        {
            get => _registerObservation;
            set { _registerObservation = value; OnPropertyChanged(nameof(RegisterObservation)); AutoSaveForm(); }
        }

        private string _registerServicesPerformed;
        public string RegisterServicesPerformed
        {
            get => _registerServicesPerformed;
            set { _registerServicesPerformed = value; OnPropertyChanged(nameof(RegisterServicesPerformed)); AutoSaveForm(); }
        }

        private string _registerObsPartsAdd;
        public string RegisterObsPartsAdd
        {
            get => _registerObsPartsAdd;
            // The observation and labor fields feed AutoSaveAnalysis instead of AutoSaveForm, and
            // they are persisted only at step 1.
            set { _registerObsPartsAdd = value; OnPropertyChanged(nameof(RegisterObsPartsAdd)); AutoSaveAnalysis(); }
        }

        private string _registerObsPartsRequest;
        public string RegisterObsPartsRequest
        {
            get => _registerObsPartsRequest;
            set { _registerObsPartsRequest = value; OnPropertyChanged(nameof(RegisterObsPartsRequest)); AutoSaveAnalysis(); }
        }

        private string _registerObsPartsBudget;
        public string RegisterObsPartsBudget
        {
            get => _registerObsPartsBudget;
            set { _registerObsPartsBudget = value; OnPropertyChanged(nameof(RegisterObsPartsBudget)); AutoSaveAnalysis(); }
        }

        private string _registerLaborPartsRequest;
        public string RegisterLaborPartsRequest
        {
            get => _registerLaborPartsRequest;
            set { _registerLaborPartsRequest = value; OnPropertyChanged(nameof(RegisterLaborPartsRequest)); AutoSaveAnalysis(); }
        }

        private string _registerLaborPartsBudget;
        public string RegisterLaborPartsBudget
        {
            get => _registerLaborPartsBudget;
            set { _registerLaborPartsBudget = value; OnPropertyChanged(nameof(RegisterLaborPartsBudget)); AutoSaveAnalysis(); }
        }
        
        /// <summary>
        /// When false, AutoSaveFormDateTime returns immediately, so date and time edits reach
        /// SelectedOrder only through the property setters.
        /// </summary>
        private bool _showRegisterDateTimeRowHeight;
        public bool ShowRegisterDateTimeRowHeight
        {
            get => _showRegisterDateTimeRowHeight;
            set { _showRegisterDateTimeRowHeight = value; OnPropertyChanged(nameof(ShowRegisterDateTimeRowHeight)); }
        }

        public DateTime DateArrival
        {
            // A null or minimum arrival reads as default(DateTime), and any other value is cut to
            // its date. The time of day is kept separately in HourArrival.
            get => SelectedOrder.ArrivalTime == null || SelectedOrder.ArrivalTime <= DateTime.MinValue
                ? default(DateTime)
                : SelectedOrder.ArrivalTime.Value.Date;
            // The setter writes the picked value straight into the order, including any time part.
            // It then runs AutoSaveFormDateTime, which writes back the date-only getter value.
            set { SelectedOrder.ArrivalTime = value; OnPropertyChanged(nameof(DateArrival)); AutoSaveFormDateTime(); }
        }

        /// <summary>
        /// A null span reads as 00:00. The time pickers write through to the order's *TimeSpan
        /// fields and then run AutoSaveFormDateTime.
        /// </summary>
        public TimeSpan HourArrival { get => SelectedOrder.ArrivalTimeSpan ?? default(TimeSpan); set { SelectedOrder.ArrivalTimeSpan = value; OnPropertyChanged(nameof(HourArrival)); AutoSaveFormDateTime(); } }
        public DateTime DateStart
        {
            get => SelectedOrder.StartTime == null || SelectedOrder.StartTime <= DateTime.MinValue
                ? default(DateTime)
                : SelectedOrder.StartTime.Value.Date;
            set { SelectedOrder.StartTime = value; OnPropertyChanged(nameof(DateStart)); AutoSaveFormDateTime(); }
        }

        public TimeSpan HourStart { get => SelectedOrder.StartTimeSpan ?? default(TimeSpan); set { SelectedOrder.StartTimeSpan = value; OnPropertyChanged(nameof(HourStart)); AutoSaveFormDateTime(); } }
        public DateTime DateFinish
        {
            get => SelectedOrder.FinishTime == null || SelectedOrder.FinishTime <= DateTime.MinValue
                ? default(DateTime)
                : SelectedOrder.FinishTime.Value.Date;
            set { SelectedOrder.FinishTime = value; OnPropertyChanged(nameof(DateFinish)); AutoSaveFormDateTime(); }
        }

        public TimeSpan HourFinish { get => SelectedOrder.FinishTimeSpan ?? default(TimeSpan); set { SelectedOrder.FinishTimeSpan = value; OnPropertyChanged(nameof(HourFinish)); AutoSaveFormDateTime(); } }
        public DateTime DateDeparture
        {
            // Departure follows the same null-or-minimum rule as the other dates; the trailing
            // .Date on default(DateTime) changes nothing.
            get => SelectedOrder.DepartureTime == null || SelectedOrder.DepartureTime <= DateTime.MinValue 
                ? default(DateTime).Date 
                : SelectedOrder.DepartureTime.Value.Date; 
            set { SelectedOrder.DepartureTime = value; OnPropertyChanged(nameof(DateDeparture)); AutoSaveFormDateTime(); }
        }

        public TimeSpan HourDeparture { get => SelectedOrder.DepartureTimeSpan ?? default(TimeSpan); set { SelectedOrder.DepartureTimeSpan = value; OnPropertyChanged(nameof(HourDeparture)); AutoSaveFormDateTime(); } }

        /// <summary>
        /// The contact fields accept "-" as input. ValidateFormAttendant swaps that for the last
        /// finished order's contact when one exists.
        /// </summary>
        private string _contactName;
        public string ContactName
        {
            get => _contactName;
            set { _contactName = value; OnPropertyChanged(nameof(ContactName)); AutoSaveForm(); }
        }

        private string _contactPhone;
        public string ContactPhone
        {
            get => _contactPhone;
            set { _contactPhone = value; OnPropertyChanged(nameof(ContactPhone)); AutoSaveForm(); }
        }

        private string _contactEmail;
        public string ContactEmail
        {
            get => _contactEmail;
            set { _contactEmail = value; OnPropertyChanged(nameof(ContactEmail)); AutoSaveForm(); }
        }

        private string _contactOffice;
        public string ContactOffice
        {
            get => _contactOffice;
            set { _contactOffice = value; OnPropertyChanged(nameof(ContactOffice)); AutoSaveForm(); }
        }

        /// <summary>
        /// Holds the status text from ForceToSync: a progress message during the call and the
        /// server result message after it.
        /// </summary>
        private string _infoSync;
        public string InfoSync
        {
            get => _infoSync;
            set { _infoSync = value; OnPropertyChanged(nameof(InfoSync)); }
        }

        /// <summary>
        /// "S" shows the retry button, and an empty string hides it. Only ForceToSync changes it
        /// here.
        /// </summary>
        private string _showButtonSync;
        public string ShowButtonSync
        {
            get => _showButtonSync;
            set { _showButtonSync = value; OnPropertyChanged(nameof(ShowButtonSync)); }
        }

        private string _showConference;
        public string ShowConference
        {
            get => _showConference;
            set { _showConference = value; OnPropertyChanged(nameof(ShowConference)); }
        }

        /// <summary>
        /// Attachments are keyed by ScheduleId, not by the order Id used for the more-info popup.
        /// </summary>
        public void NavigateAttachments()
        {
            NavigationHelper.PushPopupAsync(new RatAttachments(SelectedOrder.ScheduleId));
        }

        /// <summary>
        /// The steps run in this order: permissions, camera initialization, an availability check,
        /// the capture, and then registering the file against the schedule. Each early exit leaves
        /// AttachedFiles unchanged.
        /// </summary>
        public async Task TakeNewPicture()
        {
            var ratSvc = new RatServices();
            // When permission is refused, the method returns silently without an alert.
            var permissions = await CheckPermissions();
            if (!permissions)
                return;

            // Initialize is awaited before IsCameraAvailable and IsTakePhotoSupported are read,
            // because Plugin.Media reports them only after initialization.
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                // Alerts are shown on the root page of the navigation stack, index 0, not on the
                // page currently on top.
                await App.NavigationService.NavigationStack[0].DisplayAlert("Câmera Não Disponível", ":( Nenhuma câmera encontrada.", "OK");
                return;
            }

            // The file name is the order number plus a timestamp down to seconds, so two shots
            // within the same second get the same name. With PhotoSize.Custom, Plugin.Media scales
            // the photo to 65 percent of full size.
            AttachedPicture = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "AppTecnicos",
                Name = $"{SelectedOrder.ServiceOrderNumber}_{DateTime.Now:dd_MM_yyyy_HH_mm_ss}",
                AllowCropping = true,
                SaveToAlbum = true,
                PhotoSize = PhotoSize.Custom,
                CustomPhotoSize = 65
            });

            // A null result means the capture was cancelled, so nothing is attached and no alert
            // appears.
            if (AttachedPicture == null)
                return;

            // AddRegisterAttachment returns the collection to show, and it replaces AttachedFiles
            // as a whole. ValidateFormAttendant later needs at least one item here.
            AttachedFiles = await ratSvc.AddRegisterAttachment(SelectedOrder.ScheduleId, AttachedPicture.Path);
            await App.NavigationService.NavigationStack[0].DisplayAlert("Pronto!", "Foto anexada com sucesso!", "OK");
        }

        private MediaFile _attachedPicture;
        public MediaFile AttachedPicture
        {
            get => _attachedPicture;
            set { _attachedPicture = value; OnPropertyChanged(nameof(AttachedPicture)); }
        }

        private ObservableCollection<MediaFile> _mediaFiles = new ObservableCollection<MediaFile>();

        private ObservableCollection<AttachmentFiles> _attachedFiles = new ObservableCollection<AttachmentFiles>();
        public ObservableCollection<AttachmentFiles> AttachedFiles
        {
            get => _attachedFiles;
            set { _attachedFiles = value; OnPropertyChanged(nameof(AttachedFiles)); }
        }
        
        /// <summary>
        /// Sends the image itself as the message sender under "ShowDetailsThumb", so subscribers
        /// must register for an ImageSource sender.
        /// </summary>
        public void ShowPopupThumb(ImageSource img)
        {
            MessagingCenter.Send(img, "ShowDetailsThumb");
        }

        /// <summary>
        /// Only a "Sim" answer removes the file. The service returns the updated collection, which
        /// replaces AttachedFiles.
        /// </summary>
        public async Task RemoveImage(AttachmentFiles item)
        {
            var ratSvc = new RatServices();
            if (await App.NavigationService.NavigationStack[0].DisplayAlert("Anexo", "Deseja remover o anexo?", "Sim", "Não"))
                AttachedFiles = await ratSvc.RemoveAttachment(SelectedOrder.ScheduleId, item.FilePath);
        }

        /// <summary>
        /// Hides the retry button and shows a do-not-close message. It then sends the order through
        /// UpdateAttendant and shows the returned message either way.
        /// </summary>
        public async Task ForceToSync()
        {
            var svc = new ServiceOrdersService();
            // Clearing the flag first keeps the button hidden while the request is in flight.
            ShowButtonSync = string.Empty;
            InfoSync = "Dados sendo enviados para o servidor. Não feche o aplicativo";
            var result = await svc.UpdateAttendant(SelectedOrder);
            InfoSync = result.Message;
            // The button comes back only on error; after a successful sync it stays hidden.
            if (result.Error)
                ShowButtonSync = "S";
        }

        private bool _showRatingRowHeight;
        public bool ShowRatingRowHeight
        {
            get => _showRatingRowHeight;
            set { _showRatingRowHeight = value; OnPropertyChanged(nameof(ShowRatingRowHeight)); }
        }

        private bool _enableRating;
        public bool EnableRating
        {
            get => _enableRating;
            set { _enableRating = value; OnPropertyChanged(nameof(EnableRating)); }
        }

        #endregion

        #region Ações

        /// <summary>
        /// Salvar formulario atendente
        /// </summary>
        public void AutoSaveForm()
        {
            // Saves only at steps 1 and 2. Only non-empty fields are copied, so clearing a field
            // on screen keeps the previous value in SelectedOrder.
            if (Step == 1 || Step == 2)
            {
                if (!string.IsNullOrEmpty(HourMeterValue))
                    SelectedOrder.HourMeter = HourMeterValue;

                if (!string.IsNullOrEmpty(RegisterObservation))
                    SelectedOrder.RegisterObservation = RegisterObservation;

                if (!string.IsNullOrEmpty(RegisterServicesPerformed))
                    SelectedOrder.RegisterServicesPerformed = RegisterServicesPerformed;

                if (!string.IsNullOrEmpty(EquipmentOccurence))
                    SelectedOrder.EquipmentOccurence = EquipmentOccurence;

                if (!string.IsNullOrEmpty(EquipmentWasFixed))
                    SelectedOrder.EquipmentWasFixed = EquipmentWasFixed;

                if (!string.IsNullOrEmpty(NeedsReVisit))
                    SelectedOrder.NeedsReVisit = NeedsReVisit;

                if (!string.IsNullOrEmpty(RegisterRating))
                    SelectedOrder.RatingInfo = RegisterRating;

                if (!string.IsNullOrEmpty(RegisterKMInicial))
                    SelectedOrder.KMInicial = RegisterKMInicial;

                if (!string.IsNullOrEmpty(RegisterKMFinal))
                    SelectedOrder.KMFinal = RegisterKMFinal;

                if (!string.IsNullOrEmpty(ContactName))
                    SelectedOrder.ContactClientName = ContactName;

                if (!string.IsNullOrEmpty(ContactPhone))
                    SelectedOrder.ContactClientPhone = ContactPhone;

                if (!string.IsNullOrEmpty(ContactEmail))
                    SelectedOrder.ContactClientEmail = ContactEmail;

                if (!string.IsNullOrEmpty(ContactOffice))
                    SelectedOrder.ContactClientOffice = ContactOffice;

                // Task.Run(...).Wait() blocks the calling thread, usually the UI thread that ran
                // the setter, until the local save finishes.
                Task.Run(async () => { await ServiceOrdersRequest.UpdateServiceOrderAsync(SelectedOrder); }).Wait();
            }
        }

        public void AutoSaveAnalysis()
        {
            // This guard matters because the analysis setters can fire before SelectedOrder is
            // assigned.
            if (SelectedOrder == null)
                return;

            // All three analyses are built on every call from the current fields, including empty
            // ones, even when Step is not 1 and nothing is saved.
            var addAnalysis = new RatAnalysis(SelectedOrder.ScheduleId, ERatTypeInfo.Aplicação, RegisterObsPartsAdd);
            var requestAnalysis = new RatAnalysis(SelectedOrder.ScheduleId, ERatTypeInfo.Requisição, RegisterObsPartsRequest, RegisterLaborPartsRequest);
            var budgetAnalysis = new RatAnalysis(SelectedOrder.ScheduleId, ERatTypeInfo.Orçamento, RegisterObsPartsBudget, RegisterLaborPartsBudget);

            // The save blocks until all three analyses for the schedule have been added or
            // updated.
            if (Step == 1)
                Task.Run(async () => { await RatServices.AddOrUpdateAnalysis(SelectedOrder.ScheduleId, addAnalysis, requestAnalysis, budgetAnalysis); }).Wait();
        }

        /// <summary>
        /// Salvar formulario atendente
        /// </summary>
        public void AutoSaveFormDateTime()
        {
            // Runs only when the date-time rows are shown and the view is at step 2; otherwise the
            // setters' writes stay unsaved until something else saves the order.
            if (!ShowRegisterDateTimeRowHeight || Step != 2)
                return;

            // Writing back the getters turns a null date into DateTime.MinValue and cuts a stored
            // date-time to its date. For example, an arrival of 14:30 is stored as that day at
            // 00:00, with 14:30 kept in ArrivalTimeSpan.
            SelectedOrder.ArrivalTime = DateArrival;
            SelectedOrder.ArrivalTimeSpan = HourArrival;

            SelectedOrder.StartTime = DateStart;
            SelectedOrder.StartTimeSpan = HourStart;

            SelectedOrder.FinishTime = DateFinish;
            SelectedOrder.FinishTimeSpan = HourFinish;

            // A departure with neither date nor time stays unset, so ValidateFormTime can stamp it
            // with the current moment.
            if (SelectedOrder.DepartureTime != null || SelectedOrder.DepartureTimeSpan != null)
            {
                SelectedOrder.DepartureTime = DateDeparture;
                SelectedOrder.DepartureTimeSpan = HourDeparture;
            }

            // This save also blocks the caller until the local update completes.
            Task.Run(async () => { await ServiceOrdersRequest.UpdateServiceOrderAsync(SelectedOrder); }).Wait();
        }

        /// <summary>
        /// Validar o formulário do atendente
        /// </summary>
        public async Task<bool> ValidateFormAttendant()
        {
            // Reloads the form from the order. At step 2 each of these assignments fires
            // AutoSaveForm, which waits for its own local save.
            EquipmentOccurence = SelectedOrder.EquipmentOccurence;
            EquipmentWasFixed = SelectedOrder.EquipmentWasFixed;
            NeedsReVisit = SelectedOrder.NeedsReVisit;
            // A numeric Rating is shown through ToStringPoint; otherwise the stored text in
            // RatingInfo is used.
            RegisterRating = SelectedOrder.Rating.HasValue ? SelectedOrder.Rating.ToStringPoint() : SelectedOrder.RatingInfo;
            RegisterKMInicial = SelectedOrder.KMInicial;
            RegisterKMFinal = SelectedOrder.KMFinal;
            RegisterServicesPerformed = SelectedOrder.RegisterServicesPerformed;
            //Busca a ordem de serviço finalizada mais recente do atendente
            var lastServiceOrder = await App.MainDatabase.HasMoreAttendantFinishAsync(SelectedOrder);

            #region Validação de informações

            // The checks below run in a fixed order, and the first failure shows its alert and
            // returns false. HourMeterValue is not reloaded from the order, so it keeps whatever
            // the page last set.
            if (string.IsNullOrEmpty(HourMeterValue))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo Horímetro deve ser preenchido!", "OK");
                return false;
            }

            // Besides being non-empty, the hour meter must pass IsDoubleRealNumber; there is no
            // "-" shortcut for it.
            if (!HourMeterValue.IsDoubleRealNumber())
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo Horímetro tem que ser númerico!", "OK");
                return false;
            }

            if (string.IsNullOrEmpty(RegisterServicesPerformed))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe o serviço realizado!", "OK");
                return false;
            }

            if (string.IsNullOrEmpty(EquipmentOccurence))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe a ocorrência!", "OK");
                return false;
            }

            if (string.IsNullOrEmpty(EquipmentWasFixed))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe se o equipamento ficou funcionando!", "OK");
                return false;
            }

            if (string.IsNullOrEmpty(NeedsReVisit))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe se necessita de retorno!", "OK");
                return false;
            }

            // Validação para O campo RegisterRating caso o atendimento for do tipo de avaliar
            if (SelectedOrder.AllowRating && string.IsNullOrEmpty(RegisterRating))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo nota da operação deve ser preenchido!", "OK");
                return false;
            }

            // When rating is allowed, "-" passes both the numeric check and the range check below
            // and is kept as "-".
            if (SelectedOrder.AllowRating && RegisterRating != "-" && !RegisterRating.IsDoubleRealNumber())
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo nota da operação tem que ser númerico!", "OK");
                return false;
            }

            if (SelectedOrder.AllowRating && RegisterRating != "-" && RegisterRating.IsDoubleRealNumber())
            {
                // The accepted rating range is 1 to 10 inclusive. For example, "10" passes, while
                // "11" and "0" fail.
                if (RegisterRating.TryParseZero() > 10 || RegisterRating.TryParseZero() < 1)
                {
                    await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe uma nota entre 1 a 10!", "OK");
                    return false;
                }
            }

            // A KM value of "-" is replaced by the last finished order's value when one exists.
            // With no previous order, "-" goes on to CheckIsKM like any other text.
            if (string.IsNullOrEmpty(RegisterKMInicial))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe o KM inicial!", "OK");
                return false;
            }

            // The replacement is not checked with CheckIsKM, so it goes straight on to the
            // CompareKM test below.
            if (RegisterKMInicial == "-" && lastServiceOrder != null)
                RegisterKMInicial = lastServiceOrder.KMInicial;
            else if (!IntHelper.CheckIsKM(RegisterKMInicial))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo KM inicial está incorreto!", "OK");
                return false;
            }

            if (string.IsNullOrEmpty(RegisterKMFinal))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe o KM final!", "OK");
                return false;
            }

            if (RegisterKMFinal == "-" && lastServiceOrder != null)
                RegisterKMFinal = lastServiceOrder.KMFinal;
            else if (!IntHelper.CheckIsKM(RegisterKMFinal))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo KM final está incorreto", "OK");
                return false;
            }

            // When CompareKM returns true, the alert reports the initial KM as greater than the
            // final KM and validation stops.
            if (IntHelper.CompareKM(RegisterKMInicial, RegisterKMFinal))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "KM inicial maior que o KM final!", "OK");
                return false;
            }

            // At least one attachment is required, whether it came from TakeNewPicture or was
            // already in AttachedFiles.
            if (AttachedFiles.Count == 0)
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "É necessário anexar uma foto da RAT!", "OK");
                return false;
            }

            // Validação dos campos de contato
            if (!string.IsNullOrEmpty(ContactName) && ContactName == "-" && lastServiceOrder != null && !string.IsNullOrEmpty(lastServiceOrder.ContactClientName))
                ContactName = lastServiceOrder.ContactClientName;
            else if (ContactName == "-" || string.IsNullOrEmpty(ContactName))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe o nome do cliente!", "OK");
                return false;
            }

            // The office follows the same rule as the name: "-" is swapped for the last order's
            // value when there is one, and otherwise "-" or empty fails.
            if (!string.IsNullOrEmpty(ContactOffice) && ContactOffice == "-" && lastServiceOrder != null && !string.IsNullOrEmpty(lastServiceOrder.ContactClientOffice))
                ContactOffice = lastServiceOrder.ContactClientOffice;
            else if (ContactOffice == "-" || string.IsNullOrEmpty(ContactOffice))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe a função do cliente!", "OK");
                return false;
            }

            // The phone may be left empty. Only a "-" that cannot be replaced from the last order
            // is rejected.
            if (!string.IsNullOrEmpty(ContactPhone) && ContactPhone == "-" && lastServiceOrder != null && !string.IsNullOrEmpty(lastServiceOrder.ContactClientPhone))
                ContactPhone = lastServiceOrder.ContactClientPhone;
            else if (ContactPhone == "-")
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Formato inválido do telefone do cliente!", "OK");
                return false;
            }

            // The email may also be empty. A non-empty value other than a replaceable "-" must
            // pass IsValidEmail.
            if (!string.IsNullOrEmpty(ContactEmail) && ContactEmail == "-" && lastServiceOrder != null && !string.IsNullOrEmpty(lastServiceOrder.ContactClientEmail))
                ContactEmail = lastServiceOrder.ContactClientEmail;
            else if (ContactEmail == "-" || (!string.IsNullOrEmpty(ContactEmail) && !EmailHelperCore.IsValidEmail(ContactEmail)))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Formato inválido do e-mail do cliente!", "OK");
                return false;
            }
            #endregion

            // Reaching here means every field passed. Any "-" replacements have already been
            // pushed into SelectedOrder by their setters when Step is 1 or 2.
            return true;
        }

        /// <summary>
        /// Validar os horários do atendimento
        /// </summary>
        public async Task<bool> ValidateFormTime()
        {
            // The departure is stamped with the current moment only when both its date and its
            // time are missing. The setters then run AutoSaveFormDateTime, which writes them into
            // the order.
            if (!SelectedOrder.DepartureTime.HasValue)
                if (!SelectedOrder.DepartureTimeSpan.HasValue)
                {
                    SelectedOrder.DepartureTime = DateTime.Now;
                    SelectedOrder.DepartureTimeSpan = SelectedOrder.DepartureTime.Value.TimeOfDay;
                    DateDeparture = SelectedOrder.DepartureTime.Value;
                    HourDeparture = SelectedOrder.DepartureTimeSpan.Value;
                }

            // Each moment is its date getter plus its time span. For example, a start date of the
            // 10th with 08:15 gives the 10th at 08:15.
            var dtArrival = DateArrival.Date.Add(HourArrival);
            var dtStart = DateStart.Date.Add(HourStart);
            var dtFinish = DateFinish.Date.Add(HourFinish);
            var dtDeparture = DateDeparture.Date.Add(HourDeparture);
            var scheduleDate = SelectedOrder.ScheduleDate;
            // The local orders are read with a blocking wait on Result. A conflict is another
            // schedule whose arrival-to-departure range strictly overlaps this one. For example,
            // against this 09:00–11:00, a range of 10:30–12:00 conflicts, while 11:00–12:00 does
            // not.
            var listAttendance = Task.Run(async () => await App.MainDatabase.GetLocalServiceOrderListAsync()).Result.Where(x =>
                x.ArrivalTime != null && x.DepartureTime != null && 
                x.ScheduleId != SelectedOrder.ScheduleId && 
                x.ArrivalTime < dtDeparture && dtArrival < x.DepartureTime)
            .ToList();

            // TimePeriodOverlap is given the four moments in visit order. A false result shows the
            // wrong-chronological-order alert.
            if (!dtArrival.TimePeriodOverlap(dtStart, dtFinish, dtDeparture))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Os horários estão com a ordem cronológica errada!", "OK");
                return false;
            }

            // Arrival, start and finish must all fall on the scheduled day; the departure is
            // checked separately below.
            if (scheduleDate.Date != dtArrival.Date || scheduleDate.Date != dtStart.Date || scheduleDate.Date != dtFinish.Date)
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", $"O atendimento {SelectedOrder.ServiceOrderNumber} está com a data diferente do agendamento!", "OK");
                return false;
            }

            // The alert lists every conflicting order number, joined by commas.
            if (listAttendance != null && listAttendance.Count > 0)
            {
                var displayOrders = String.Join(", ", listAttendance.Select(x => x.ServiceOrderNumber));
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", $"Os atendimentos {displayOrders} e {SelectedOrder.ServiceOrderNumber} estão com conflito de horário, verifique as informações e altere os horários de atendimentos para não deixar com o mesmo horário!", "OK");
                return false;
            }

            // The departure may be at most one day after the scheduled day. For example, with a
            // schedule on the 10th, a departure on the 12th is rejected here.
            if (dtDeparture.Date > scheduleDate.Date.AddDays(1).Date)
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", $"O atendimento {SelectedOrder.ServiceOrderNumber} está com a data de saída errada!", "OK");
                return false;
            }

            // A departure exactly one day after the scheduled day, such as the 11th for the 10th,
            // is allowed only if the user confirms it.
            if (dtDeparture.Date == scheduleDate.Date.AddDays(1).Date)
                if (!await ConfirmInit($"A data de saída está superior da data do agendamento. A data está correta?"))
                    return false;

            #region Salvar Atendente
            // The order now stores full date-times, although the Date* getters keep returning only
            // the date part.
            SelectedOrder.ArrivalTime = dtArrival;
            SelectedOrder.StartTime = dtStart;
            SelectedOrder.FinishTime = dtFinish;
            SelectedOrder.DepartureTime = dtDeparture;
            // This save is awaited without blocking, unlike the auto-saves.
            await ServiceOrdersRequest.UpdateServiceOrderAsync(SelectedOrder);
            #endregion

            return true;
        }

        public async Task<bool> ValidateHourMeter()
        {
            // With no hour meter source on the order, the reading is accepted without any range
            // check.
            if (string.IsNullOrEmpty(SelectedOrder.HourMeterSource))
                return true;

            // The typed text is converted with TryParseNull before it is compared with the bounds.
            var hourMeterValue = HourMeterValue.TryParseNull();

            var dtNow = DateHelperCore.GetDateTimePTBR();
            // Days are counted inclusively from the last reading's date to today. For example, a
            // reading dated 3 days ago gives 4.
            var days = (dtNow.Date - SelectedOrder.HourMeterDateAttendant.Value).TotalDays + 1;
            // The upper bound adds 8 per counted day to the last reading. For example, with a last
            // reading of 1000 and 4 days, anything above 1032 asks for confirmation.
            var maxDaysHour = SelectedOrder.HourMeterInfo.Value + 8 * days;
            var minDaysHour = SelectedOrder.HourMeterInfo.Value;

            // Out-of-range readings are not rejected outright: the user's "Sim" returns true and
            // "Não" returns false.
            if (hourMeterValue < minDaysHour)
                return await App.NavigationService.NavigationStack[0].DisplayAlert("Horimetro", "Atenção o horimetro informado está abaixo da última leitura, a informação está correta?", "Sim", "Não");

            if (hourMeterValue > maxDaysHour)
                return await App.NavigationService.NavigationStack[0].DisplayAlert("Horimetro", "Atenção o horimetro informado está muito acima, a informação está correta?", "Sim", "Não");

            return true;
        }

        public async Task<bool> ValidateOccurrenceInnerFactory()
        {
            // Any exception in this block, such as a null occurrence text failing at Split, makes
            // the method return true, so the check never blocks navigation by throwing.
            try
            {
                var bEquipmentWasFixed = SelectedOrder.EquipmentWasFixed.ToBool();
                var bNeedsReVisit = SelectedOrder.NeedsReVisit.ToBool();
                var bEquipmentNeedBudget = SelectedOrder.EquipmentNeedBudget.ToBool();
                var bEquipmentHasBadUse = SelectedOrder.EquipmentHasBadUse.ToBool();
                var bEquipmentNeedParts = SelectedOrder.EquipmentNeedParts.ToBool();
                // The code is the text before the first space. For example, "701 xyz" gives "701".
                var occurenceCode = SelectedOrder.EquipmentOccurence.Split(" ")[0];
                var listCodes = new List<string>() { "700", "701", "702" };

                // When none of the five flags is set and the code is not one of the three listed,
                // the user is asked to confirm. The answer becomes the result.
                if (!bEquipmentWasFixed
                    && !bNeedsReVisit
                    && !bEquipmentNeedBudget
                    && !bEquipmentHasBadUse
                    && !bEquipmentNeedParts
                    && !listCodes.Contains(occurenceCode))
                    return await App.NavigationService.NavigationStack[0].DisplayAlert("Oficina interna", "Por favor, certifique-se de que a ocorrência está correta e que ela não faz parte do processo interno da oficina", "Sim", "Não");

                // When any flag is set together with one of the three listed codes, the occurrence
                // is rejected outright with no option to confirm.
                if ((bEquipmentWasFixed
                    || bNeedsReVisit
                    || bEquipmentNeedBudget
                    || bEquipmentHasBadUse
                    || bEquipmentNeedParts)
                    && listCodes.Contains(occurenceCode))
                {
                    await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "A ocorrência selecionada está incorreta, de acordo com as informações do atendimento!", "OK");
                    return false;                    
                }

                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Validar peças
        /// </summary>
        public async Task<bool> ValidateFormParts()
        {
            #region Validar Analisado

            // Both lists are loaded from local storage by ScheduleId before any check runs.
            var pointParts = await RatRequest.ListPointPartsBySchedulingIdAsync(SelectedOrder.ScheduleId);

            var listAnalysis = await RatRequest.ListAnalysisBySchedulingIdAsync(SelectedOrder.ScheduleId);

            // When pointParts is null, all checks are skipped and the method returns true.
            if (pointParts != null)
                if (pointParts.Exists(x => !x.ValidateIsOk))
                {
                    await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", $"Preencha as informações de classificação e motivo", "OK");
                    return false;
                }

            // Parts of type 1 require an analysis of type 1 with a labor estimate; the alert text
            // names the request estimate.
            if (pointParts != null)
                if (pointParts.Exists(x => x.TypeInfoId == 1))
                {
                    // This guard also covers a missing type 1 analysis, so the dereference in the
                    // next check always finds a row.
                    if (listAnalysis == null || string.IsNullOrEmpty(listAnalysis.FirstOrDefault(x => x.TypeInfoId == 1)?.LaborEstimate))
                    {
                        await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", $"Preencha a estimativa em requisição", "OK");
                        return false;
                    }

                    // The estimate must pass IsDoubleRealNumber. For example, "2.5" is accepted
                    // only if that helper accepts it.
                    if (!listAnalysis.FirstOrDefault(x => x.TypeInfoId == 1).LaborEstimate.IsDoubleRealNumber())
                    {
                        await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo da estimativa tem que ser númerico!", "OK");
                        return false;
                    }
                }

            // Parts of type 2 follow the same two checks against the type 2 analysis, whose alert
            // names the budget estimate.
            if (pointParts != null)
                if (pointParts.Exists(x => x.TypeInfoId == 2))
                {
                    if (listAnalysis == null || string.IsNullOrEmpty(listAnalysis.FirstOrDefault(x => x.TypeInfoId == 2)?.LaborEstimate))
                    {
                        await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", $"Preencha a estimativa em orçamento", "OK");
                        return false;
                    }

                    if (!listAnalysis.FirstOrDefault(x => x.TypeInfoId == 2).LaborEstimate.IsDoubleRealNumber())
                    {
                        await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo da estimativa tem que ser númerico!", "OK");
                        return false;
                    }
                }

            #endregion

            // Passing means every part is classified and each type in use has a numeric labor
            // estimate.
            return true;
        }

        /// <summary>
        /// Request permissions
        /// </summary>
        public async Task<bool> CheckPermissions()
        {
            // A new PermissionService is created on each call, and its result is returned
            // unchanged.
            var permissionService = new PermissionService();
            return await permissionService.CheckAndRequestPermissions();
        }

        #endregion

        #region Métodos internos
        /// <summary>
        /// Shows a yes/no dialog on the root page and returns true only for "Sim". Without a
        /// message, it asks "Deseja iniciar?".
        /// </summary>
        private async Task<bool> ConfirmInit(string msg = "Deseja iniciar?")
        {
            return await App.NavigationService.NavigationStack[0].DisplayAlert("Confirmação", msg, "Sim", "Não");
        }
        #endregion
    }
}
