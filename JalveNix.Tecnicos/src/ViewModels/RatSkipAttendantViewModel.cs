/*
 * Drives the service-order report screens: it exposes the selected order, its contact, mileage and
 * time fields, and its photo attachments for binding, and moves the user to the next screen. Most
 * field setters call AutoSaveForm and the date and time setters call AutoSaveFormDateTime; both
 * copy values into SelectedOrder and persist it, but only while Step is 1. NavigateNext runs
 * ValidateFormAttendant and then ValidateFormTime before leaving steps 1 and 2. ValidateFormTime
 * merges the separate date and time-of-day parts into full timestamps, checks them against the
 * schedule and other local orders, and saves the result. SelectedOrder must be set before any
 * order-based property is read or written.
 */
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Views.Navigation;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using static JalveNix.FXCore.Helper.DateHelperCore;
using static JalveNix.FXCore.Helper.EmailHelperCore;
using Xamarin.Essentials;

namespace JalveNix.Tecnicos.ViewModels
{
    public class RatSkipAttendantViewModel : BindableObject
    {
        /// <summary>
        /// Options for the occurrence picker; nothing in this class fills it, so it must be
        /// assigned from outside.
        /// </summary>
        public List<string> EquipmentOccurenceOptionsList { get; set; }

        #region OSSelected
        private ServiceOrder _selectedOrder;
        public ServiceOrder SelectedOrder
        {
            get { return this._selectedOrder; }
            set
            {
                this._selectedOrder = value;
                OnPropertyChanged(nameof(SelectedOrder));
            }
        }

        private string _pageTitle;
        public string PageTitle
        {
            // The getter builds the title from SelectedOrder and never reads _pageTitle, so it
            // throws if SelectedOrder is null. Order number 100 and owner name X give "100 - X".
            get { return $"{SelectedOrder.ServiceOrderNumber} - {SelectedOrder.CompanyOwnerName}"; }
            set
            {
                this._pageTitle = value;
                OnPropertyChanged(nameof(PageTitle));
            }
        }

        private int _step;
        public int Step
        {
            get { return this._step; }
            set
            {
                this._step = value;
                OnPropertyChanged(nameof(Step));
            }
        }

        /// <summary>
        /// The four timeline segments start with the first two marked done and the last two empty.
        /// Nothing in this class changes them.
        /// </summary>
        private TimelineSegment _firstSegment = TimelineSegmentBuilder.DoneStartSegment();
        public TimelineSegment FirstSegment
        {
            get { return this._firstSegment; }
            set
            {
                this._firstSegment = value;
                OnPropertyChanged(nameof(FirstSegment));
            }
        }

        private TimelineSegment _secondSegment = TimelineSegmentBuilder.DoneMiddleSegment();
        public TimelineSegment SecondSegment
        {
            get { return this._secondSegment; }
            set
            {
                this._secondSegment = value;
                OnPropertyChanged(nameof(SecondSegment));
            }
        }

        private TimelineSegment _thirdSegment = TimelineSegmentBuilder.EmptyMiddleSegment();
        public TimelineSegment ThirdSegment
        {
            get { return this._thirdSegment; }
            set
            {
                this._thirdSegment = value;
                OnPropertyChanged(nameof(ThirdSegment));
            }
        }

        private TimelineSegment _fourthSegment = TimelineSegmentBuilder.EmptyEndSegment();
        public TimelineSegment FourthSegment
        {
            get { return this._fourthSegment; }
            set
            {
                this._fourthSegment = value;
                OnPropertyChanged(nameof(FourthSegment));
            }
        }
        #endregion

        #region PageFields
        private string _equipmentOccurence;
        public string EquipmentOccurence
        {
            get { return this._equipmentOccurence; }
            set
            {
                this._equipmentOccurence = value;
                OnPropertyChanged(nameof(EquipmentOccurence));
                // Assigning this property also triggers AutoSaveForm. That includes the internal
                // reloads in ValidateFormAttendant, so on step 1 each reload writes the order back
                // again.
                AutoSaveForm();
            }
        }

        /// <summary>
        /// Display text for the occurrence picker. It starts as the placeholder "Selecione" and,
        /// unlike EquipmentOccurence, does not trigger an auto-save.
        /// </summary>
        private string _equipmentOccurenceText = "Selecione";
        public string EquipmentOccurenceText
        {
            get { return this._equipmentOccurenceText; }
            set
            {
                this._equipmentOccurenceText = value;
                OnPropertyChanged(nameof(EquipmentOccurenceText));
            }
        }

        private string _registerKMInicial;
        public string RegisterKMInicial
        {
            get { return this._registerKMInicial; }
            set
            {
                this._registerKMInicial = value;
                OnPropertyChanged(nameof(RegisterKMInicial));
                AutoSaveForm();
            }
        }

        private string _registerKMFinal;
        public string RegisterKMFinal
        {
            get { return this._registerKMFinal; }
            set
            {
                this._registerKMFinal = value;
                OnPropertyChanged(nameof(RegisterKMFinal));
                AutoSaveForm();
            }
        }

        private string _registerObservation;
        public string RegisterObservation
        {
            get { return this._registerObservation; }
            set
            {
                this._registerObservation = value;
                OnPropertyChanged(nameof(RegisterObservation));
                AutoSaveForm();
            }
        }

        private string _registerServicesPerformed;
        public string RegisterServicesPerformed
        {
            get { return this._registerServicesPerformed; }
            set
            {
                this._registerServicesPerformed = value;
                OnPropertyChanged(nameof(RegisterServicesPerformed));
                AutoSaveForm();
            }
        }

        private string _contactName;
        public string ContactName
        {
            get { return this._contactName; }
            set
            {
                this._contactName = value;
                OnPropertyChanged(nameof(ContactName));
                AutoSaveForm();
            }
        }

        private string _contactPhone;
        public string ContactPhone
        {
            get { return this._contactPhone; }
            set
            {
                this._contactPhone = value;
                OnPropertyChanged(nameof(ContactPhone));
                AutoSaveForm();
            }
        }

        private string _contactEmail;
        public string ContactEmail
        {
            get { return this._contactEmail; }
            set
            {
                this._contactEmail = value;
                OnPropertyChanged(nameof(ContactEmail));
                AutoSaveForm();
            }
        }

        private string _contactOffice;
        public string ContactOffice
        {
            get { return this._contactOffice; }
            set
            {
                this._contactOffice = value;
                OnPropertyChanged(nameof(ContactOffice));
                AutoSaveForm();
            }
        }
        #endregion

        #region FileAttachment
        /// <summary>
        /// Each attach or remove call replaces this collection with the one the service returns, so
        /// the setter raises the change for the whole list.
        /// </summary>
        private ObservableCollection<AttachmentFiles> _attachedFiles = new ObservableCollection<AttachmentFiles>();
        public ObservableCollection<AttachmentFiles> AttachedFiles
        {
            get { return this._attachedFiles; }
            set
            {
                this._attachedFiles = value;
                OnPropertyChanged(nameof(AttachedFiles));
            }
        }

        /// <summary>
        /// Holds the last photo taken by TakeNewPicture; it stays null when the camera is
        /// cancelled.
        /// </summary>
        private MediaFile _attachedPicture;
        public MediaFile AttachedPicture
        {
            get { return this._attachedPicture; }
            set
            {
                this._attachedPicture = value;
                OnPropertyChanged(nameof(AttachedPicture));
            }
        }
        #endregion

        public async Task ActionAdd()
        {
        }

        #region Commands
        public ICommand NavigateToHomeCommand
        {
            // Each command getter returns a new Command instance on every read; the bindings keep
            // whichever instance they read.
            get { return new Command(NavigateToHome); }
        }
        public ICommand TakeNewPictureCommand
        {
            get { return new Command(async () => await TakeNewPicture()); }
        }

        public ICommand AttachPictureFromGalleryCommand
        {
            get { return new Command(async () => await AttachPictureFromGallery()); }
        }

        public ICommand ShowPopupThumbCommand
        {
            get { return new Command<ImageSource>((img) => ShowPopupThumb(img)); }
        }

        public ICommand RemoveImageCommand
        {
            get { return new Command<AttachmentFiles>(async (img) => await RemoveImage(img)); }
        }
        public ICommand NavigateNextCommand
        {
            get { return new Command(async () => await NavigateNext()); }
        }
        #endregion
        public void NavigateToHome()
        {
            NavigationHelper.NavigateAsync(new HomeView());
        }

        #region RegisterTime

        public DateTime DateArrival
        {
            get
            {
                // Returns only the date part, or default(DateTime) when the order has no arrival
                // or holds DateTime.MinValue. An arrival of day D at 08:30 reads as D at 00:00.
                // The time is kept separately in HourArrival.
                return SelectedOrder.ArrivalTime == null || SelectedOrder.ArrivalTime <= DateTime.MinValue ? default(DateTime) : SelectedOrder.ArrivalTime.Value.Date;
            }
            set
            {
                // Stores the full value as given. AutoSaveFormDateTime then rewrites it on step 1
                // using the date-only getter.
                SelectedOrder.ArrivalTime = value;
                OnPropertyChanged(nameof(DateArrival));
                AutoSaveFormDateTime();
            }
        }

        public TimeSpan HourArrival
        {
            get
            {
                // A missing time reads as TimeSpan.Zero, which is midnight once merged with the
                // date.
                return SelectedOrder.ArrivalTimeSpan.GetValueOrDefault();
            }
            set
            {
                SelectedOrder.ArrivalTimeSpan = value;
                OnPropertyChanged(nameof(HourArrival));
                AutoSaveFormDateTime();
            }
        }

        public DateTime DateStart
        {
            get
            {
                // Same rule as DateArrival: null or MinValue gives default(DateTime), otherwise
                // the date part only.
                return SelectedOrder.StartTime == null || SelectedOrder.StartTime <= DateTime.MinValue ? default(DateTime) : SelectedOrder.StartTime.Value.Date;
            }
            set
            {
                SelectedOrder.StartTime = value;
                OnPropertyChanged(nameof(DateStart));
                AutoSaveFormDateTime();
            }
        }

        public TimeSpan HourStart
        {
            get
            {
                return SelectedOrder.StartTimeSpan.GetValueOrDefault();
            }
            set
            {
                SelectedOrder.StartTimeSpan = value;
                OnPropertyChanged(nameof(HourStart));
                AutoSaveFormDateTime();
            }
        }

        public DateTime DateFinish
        {
            get
            {
                // Same rule as DateArrival for the finish date.
                return SelectedOrder.FinishTime == null || SelectedOrder.FinishTime <= DateTime.MinValue ? default(DateTime) : SelectedOrder.FinishTime.Value.Date;
            }
            set
            {
                SelectedOrder.FinishTime = value;
                OnPropertyChanged(nameof(DateFinish));
                AutoSaveFormDateTime();
            }
        }

        public TimeSpan HourFinish
        {
            get
            {
                return SelectedOrder.FinishTimeSpan.GetValueOrDefault();
            }
            set
            {
                SelectedOrder.FinishTimeSpan = value;
                OnPropertyChanged(nameof(HourFinish));
                AutoSaveFormDateTime();
            }
        }

        public DateTime DateDeparture
        {
            get
            {
                // Same rule as DateArrival for the departure date.
                return SelectedOrder.DepartureTime == null || SelectedOrder.DepartureTime <= DateTime.MinValue ? default(DateTime) : SelectedOrder.DepartureTime.Value.Date;
            }
            set
            {
                SelectedOrder.DepartureTime = value;
                OnPropertyChanged(nameof(DateDeparture));
                AutoSaveFormDateTime();
            }
        }

        public TimeSpan HourDeparture
        {
            get
            {
                return SelectedOrder.DepartureTimeSpan.GetValueOrDefault();
            }
            set
            {
                SelectedOrder.DepartureTimeSpan = value;
                OnPropertyChanged(nameof(HourDeparture));
                AutoSaveFormDateTime();
            }
        }
        #endregion

        #region Validations
        /// <summary>
        /// Checks the attendant fields in a fixed order and stops at the first failure with an
        /// alert, returning false. A "-" in a mileage or contact field means "reuse the value from
        /// lastServiceOrder" when that order exists.
        /// </summary>
        public async Task<bool> ValidateFormAttendant()
        {
            // Reloads the four required fields from SelectedOrder first, so the checks see the
            // values last auto-saved rather than any unsaved edits.
            EquipmentOccurence = SelectedOrder.EquipmentOccurence;
            RegisterKMInicial = SelectedOrder.KMInicial;
            RegisterKMFinal = SelectedOrder.KMFinal;
            RegisterServicesPerformed = SelectedOrder.RegisterServicesPerformed;

            // May return null. Every "-" substitution below is guarded against that.
            ServiceOrder lastServiceOrder = await App.MainDatabase.HasMoreAttendantFinishAsync(SelectedOrder);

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

            if (string.IsNullOrEmpty(RegisterKMInicial))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe o KM inicial!", "OK");
                return false;
            }

            // "-" is replaced by the previous order's initial mileage. Without a previous order,
            // "-" goes through CheckIsKM like any other input.
            if (RegisterKMInicial == "-" && lastServiceOrder != null)
            {
                RegisterKMInicial = lastServiceOrder.KMInicial;
            }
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
            {
                RegisterKMFinal = lastServiceOrder.KMFinal;
            }
            else if (!IntHelper.CheckIsKM(RegisterKMFinal))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo KM final está incorreto", "OK");
                return false;
            }

            // When CompareKM returns true, the pair is rejected with the message that the initial
            // mileage exceeds the final one. The check runs after any "-" substitution, so
            // substituted values are compared too.
            if (IntHelper.CompareKM(RegisterKMInicial, RegisterKMFinal))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "KM inicial maior que o KM final!", "OK");
                return false;
            }

            // Only the literal "-" is rejected. An empty name passes, and "-" is replaced only
            // when the previous order has a non-empty name. The office and phone fields below
            // follow the same pattern.
            if (!string.IsNullOrEmpty(ContactName) && ContactName == "-" && lastServiceOrder != null && !string.IsNullOrEmpty(lastServiceOrder.ContactClientName))
            {
                ContactName = lastServiceOrder.ContactClientName;
            }
            else if (ContactName == "-")
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe o nome do cliente!", "OK");
                return false;
            }

            if (!string.IsNullOrEmpty(ContactOffice) && ContactOffice == "-" && lastServiceOrder != null && !string.IsNullOrEmpty(lastServiceOrder.ContactClientOffice))
            {
                ContactOffice = lastServiceOrder.ContactClientOffice;
            }
            else if (ContactOffice == "-")
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe a função do cliente!", "OK");
                return false;
            }

            if (!string.IsNullOrEmpty(ContactPhone) && ContactPhone == "-" && lastServiceOrder != null && !string.IsNullOrEmpty(lastServiceOrder.ContactClientPhone))
            {
                ContactPhone = lastServiceOrder.ContactClientPhone;
            }
            else if (ContactPhone == "-")
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Formato inválido do telefone do cliente!", "OK");
                return false;
            }

            if (!string.IsNullOrEmpty(ContactEmail) && ContactEmail == "-" && lastServiceOrder != null && !string.IsNullOrEmpty(lastServiceOrder.ContactClientEmail))
            {
                ContactEmail = lastServiceOrder.ContactClientEmail;
            }
            else if (ContactEmail == "-" || (!string.IsNullOrEmpty(ContactEmail) && !IsValidEmail(ContactEmail)))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Formato inválido do e-mail do cliente!", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds full timestamps from each date and time-of-day pair and checks them in this
        /// order: chronology, same day as the schedule, overlap with other local orders, then
        /// departure at most one day after the schedule. A next-day departure needs the user's
        /// confirmation. On success the timestamps are written to SelectedOrder and saved.
        /// </summary>
        public async Task<bool> ValidateFormTime()
        {
            // Departure counts as unset only when both its date and its time are null. It is then
            // stamped with the current moment, so a visit that ends now needs no manual entry.
            if (SelectedOrder.DepartureTime == null && SelectedOrder.DepartureTimeSpan == null)
            {
                SelectedOrder.DepartureTime = DateTime.Now;
                SelectedOrder.DepartureTimeSpan = SelectedOrder.DepartureTime.Value.TimeOfDay;

                // These assignments go through the bound setters, so the UI refreshes. On step 1
                // each one also triggers AutoSaveFormDateTime and a blocking save.
                DateDeparture = SelectedOrder.DepartureTime.Value;
                HourDeparture = SelectedOrder.DepartureTimeSpan.Value;
            }

            // The date part plus the stored time gives the moment, for example day D at 00:00 plus
            // 08:30 gives D 08:30. A missing time adds zero.
            DateTime dtArrival = DateArrival.Date.Add(HourArrival);
            DateTime dtStart = DateStart.Date.Add(HourStart);
            DateTime dtFinish = DateFinish.Date.Add(HourFinish);
            DateTime dtDeparture = DateDeparture.Date.Add(HourDeparture);

            DateTime scheduleDate = SelectedOrder.ScheduleDate;

            // Blocks until the local order list has loaded.
            var services = Task.Run(async () => await App.MainDatabase.GetLocalServiceOrderListAsync()).Result;

            // Two intervals overlap when each starts before the other ends. Another order from
            // 09:00 to 10:00 conflicts with this one from 09:30 to 11:00, but not with 10:00 to
            // 11:00, because 10:00 < 10:00 is false. Orders with the same ScheduleId, or without
            // both arrival and departure, are skipped.
            var duplicateOS = services.Where(x => x.ArrivalTime != null && x.DepartureTime != null && x.ScheduleId != SelectedOrder.ScheduleId && 
            (x.ArrivalTime < dtDeparture && dtArrival < x.DepartureTime)).ToList();

            // When the TimePeriodOverlap extension returns false for the four moments, the order
            // is rejected as being out of chronological order.
            if (!dtArrival.TimePeriodOverlap(dtStart, dtFinish, dtDeparture))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Os horários estão com a ordem cronológica errada!", "OK");
                return false;
            }

            // Arrival, start and finish must all fall on the schedule's calendar day. Departure is
            // checked separately below, because it may fall on the following day.
            if (scheduleDate.Date != dtArrival.Date || scheduleDate.Date != dtStart.Date || scheduleDate.Date != dtFinish.Date)
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", $"O atendimento {SelectedOrder.ServiceOrderNumber} está com a data diferente do agendamento!", "OK");
                return false;
            }

            if (duplicateOS != null && duplicateOS.Count > 0)
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", $"Os atendimentos {string.Join(", ", duplicateOS.Select(x => x.ServiceOrderNumber) .ToArray())} e {SelectedOrder.ServiceOrderNumber} estão com conflito de horário, verifique as informações e altere os horários de atendimentos para não deixar com o mesmo horário!", "OK");

                return false;
            }

            // With a schedule on day D, a departure on D+2 or later is rejected here. A departure
            // on D+1 reaches the confirmation below.
            if (dtDeparture.Date > scheduleDate.AddDays(1).Date)
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", $"O atendimento {SelectedOrder.ServiceOrderNumber} está com a data de saída errada!", "OK");
                return false;
            }

            if (dtDeparture.Date == scheduleDate.AddDays(1).Date)
            {
                if (!await ConfirmInit("A data de saída está superior da data do agendamento. A data está correta?"))
                {
                    return false;
                }
            }

            // Replaces the date-only values with the merged timestamps before saving. After this,
            // the Date getters still show only the date part.
            SelectedOrder.ArrivalTime = dtArrival;
            SelectedOrder.StartTime = dtStart;
            SelectedOrder.FinishTime = dtFinish;
            SelectedOrder.DepartureTime = dtDeparture;

            // Saves directly, not through AutoSaveFormDateTime, so this also happens on step 2.
            await ServiceOrdersRequest.UpdateServiceOrderAsync(SelectedOrder);

            return true;
        }
        #endregion

        /// <summary>
        /// Copies the bound fields into SelectedOrder and persists it, but only on step 1. Other
        /// steps keep edits in the view model only.
        /// </summary>
        public void AutoSaveForm()
        {
            if (Step == 1)
            {
                // Only non-empty values are copied, so clearing a field in the UI leaves the
                // previously stored value in the order.
                if (!string.IsNullOrEmpty(RegisterObservation))
                {
                    SelectedOrder.RegisterObservation = RegisterObservation;
                }

                if (!string.IsNullOrEmpty(RegisterServicesPerformed))
                {
                    SelectedOrder.RegisterServicesPerformed = RegisterServicesPerformed;
                }

                if (!string.IsNullOrEmpty(EquipmentOccurence))
                {
                    SelectedOrder.EquipmentOccurence = EquipmentOccurence;
                }

                if (!string.IsNullOrEmpty(RegisterKMInicial))
                {
                    SelectedOrder.KMInicial = RegisterKMInicial;
                }

                if (!string.IsNullOrEmpty(RegisterKMFinal))
                {
                    SelectedOrder.KMFinal = RegisterKMFinal;
                }

                if (!string.IsNullOrEmpty(ContactName))
                {
                    SelectedOrder.ContactClientName = ContactName;
                }

                if (!string.IsNullOrEmpty(ContactPhone))
                {
                    SelectedOrder.ContactClientPhone = ContactPhone;
                }

                if (!string.IsNullOrEmpty(ContactEmail))
                {
                    SelectedOrder.ContactClientEmail = ContactEmail;
                }

                if (!string.IsNullOrEmpty(ContactOffice))
                {
                    SelectedOrder.ContactClientOffice = ContactOffice;
                }

                // Waits for the update to finish before returning, so every keystroke-driven
                // setter holds the calling thread for one save.
                Task.Run(async () => await ServiceOrdersRequest.UpdateServiceOrderAsync(SelectedOrder)).Wait();
            }
        }

        /// <summary>
        /// Writes back the date-only and time-of-day parts separately. ValidateFormTime later
        /// merges them into full timestamps. A departure with neither date nor time stays unset,
        /// so ValidateFormTime can stamp it with the current moment.
        /// </summary>
        public void AutoSaveFormDateTime()
        {
            // Later steps do not write the time fields back, so only ValidateFormTime saves them
            // there.
            if (Step == 1)
            {
                // Writing the getter values back stores date-only values, for example D 08:30
                // becomes D 00:00, while the time of day stays in the matching TimeSpan field.
                SelectedOrder.ArrivalTime = DateArrival;
                SelectedOrder.ArrivalTimeSpan = HourArrival;
                SelectedOrder.StartTime = DateStart;
                SelectedOrder.StartTimeSpan = HourStart;
                SelectedOrder.FinishTime = DateFinish;
                SelectedOrder.FinishTimeSpan = HourFinish;
                if (SelectedOrder.DepartureTime != null || SelectedOrder.DepartureTimeSpan != null)
                {
                    SelectedOrder.DepartureTime = DateDeparture;
                    SelectedOrder.DepartureTimeSpan = HourDeparture;
                }

                // Blocks the calling thread until the update completes, like AutoSaveForm.
                Task.Run(async () => await ServiceOrdersRequest.UpdateServiceOrderAsync(SelectedOrder)).Wait();
            }
        }

        /// <summary>
        /// Both attachment paths call this first and return silently when it gives false.
        /// </summary>
        public async Task<bool> CheckPermissions()
        {
            var permissionService = new PermissionService();
            return await permissionService.CheckAndRequestPermissions();
        }

        public async Task AttachPictureFromGallery()
        {
            if (!await CheckPermissions()) { return; }

            RatServices ratSvc = new RatServices();

            // The user may pick several images. A null result means nothing was picked.
            var result = await FilePicker.PickMultipleAsync(new PickOptions
            {
                PickerTitle = "Escolha as imagens",
                FileTypes = FilePickerFileType.Images
            });

            if (result != null)
            {
                foreach (var single in result)
                {
                    // Each call returns the full attachment list for the schedule, so after the
                    // loop the collection reflects all the added files.
                    AttachedFiles = await ratSvc.AddRegisterAttachment(SelectedOrder.ScheduleId, single.FullPath);
                }
            }

            // Runs even when nothing was picked. On step 1 this persists the current form fields
            // along with the order.
            AutoSaveForm();

            if (result != null)
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Pronto!", $"Foto anexada com sucesso!", "OK");
            }
        }

        public async Task TakeNewPicture()
        {
            RatServices ratSvc = new RatServices();


            if (!await CheckPermissions()) { return; }

            // Media must be initialized before the availability flags below are read.
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Câmera Não Disponível", ":( Nenhuma câmera encontrada.", "OK");
                return;
            }

            // The file name joins the order number and the current time to the second.
            // CustomPhotoSize 65 with PhotoSize.Custom scales the picture to 65 percent, and
            // SaveToAlbum also keeps a copy in the device gallery.
            AttachedPicture = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                Directory = "AppTecnicos",
                Name = $"{SelectedOrder.ServiceOrderNumber}_{DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss")}",
                AllowCropping = true,
                SaveToAlbum = true,
                PhotoSize = PhotoSize.Custom,
                CustomPhotoSize = 65
            });

            // A null photo means the capture was cancelled, so nothing is attached and no alert is
            // shown.
            if (AttachedPicture == null) { return; }

            AttachedFiles = await ratSvc.AddRegisterAttachment(SelectedOrder.ScheduleId, AttachedPicture.Path);
            await App.NavigationService.NavigationStack[0].DisplayAlert("Pronto!", $"Foto anexada com sucesso!", "OK");
        }

        public void ShowPopupThumb(ImageSource img)
        {
            // Publishes the image under "ShowDetailsThumb" with the image itself as the sender. A
            // subscriber elsewhere must listen for that sender type to show the popup.
            MessagingCenter.Send(img, "ShowDetailsThumb");
        }

        public async Task RemoveImage(AttachmentFiles item)
        {
            RatServices ratSvc = new RatServices();

            // Removal happens only after the user confirms with "Sim". The attachment is
            // identified by schedule and file path, and the returned list replaces the collection.
            if (await App.NavigationService.NavigationStack[0].DisplayAlert("Anexo", $"Deseja remover o anexo?", "Sim", "Não"))
            {
                AttachedFiles = await ratSvc.RemoveAttachment(SelectedOrder.ScheduleId, item.FilePath);
            }
        }

        /// <summary>
        /// Steps 1 and 2 both require both validations and then open RatConference with 3. The time
        /// validation runs only after the attendant validation passes, because the &amp;&amp; chain
        /// is built from nested ifs. Step 3 opens the signature screen, step 4 asks a subscriber to
        /// save the signature, and any other step does nothing.
        /// </summary>
        public async Task NavigateNext()
        {
            if (Step == 1)
            {
                if (await ValidateFormAttendant())
                {
                    if (await ValidateFormTime())
                    {
                        NavigationHelper.NavigateAsync(new RatConference(SelectedOrder, 3));
                    }
                }
            }
            else if (Step == 2)
            {
                if (await ValidateFormAttendant())
                {
                    if (await ValidateFormTime())
                    {
                        NavigationHelper.NavigateAsync(new RatConference(SelectedOrder, 3));
                    }
                }
            }
            else if (Step == 3)
            {
                NavigationHelper.NavigateAsync(new RatSignature(SelectedOrder));
            }
            else if (Step == 4)
            {
                // Sends an empty string as the sender, so a subscriber must be registered for
                // string senders with the "SaveSignature" message.
                MessagingCenter.Send("", "SaveSignature");
            }
        }

        /// <summary>
        /// DisplayAlert with accept and cancel buttons returns true when the user taps "Sim". Every
        /// alert in this class is shown on the first page of the navigation stack.
        /// </summary>
        async Task<bool> ConfirmInit(string msg = "Deseja iniciar?") => await App.NavigationService.NavigationStack[0].DisplayAlert("Confirmação", msg, "Sim", "Não");
    }
}
