/*
 * Backs a popup that lists the attachments of one scheduling id. The constructor loads the local
 * service order and the attachment list from RatServices. Removing an item replaces the whole
 * collection with the list that RemoveAttachment returns. Tapping a thumbnail only sends the image
 * over MessagingCenter as "ShowDetailsAttachment", and any subscriber shows it.
 */
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using XamImageSource = Xamarin.Forms.ImageSource;

namespace JalveNix.Tecnicos.ViewModels
{
    public class RatAttachmentsViewModel : BindableObject
    {
        public ICommand ShowPopupThumbCommand
        {
            get
            {
                return new Command<XamImageSource>((img) =>
                {
                    ShowPopupThumb(img);
                });
            }
        }

        public ICommand RemoveImageCommand
        {
            get
            {
                return new Command<AttachmentFiles>(async (img) =>
                {
                    await RemoveImage(img);
                });
            }
        }

        public ICommand NavigateBackCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigateBack();
                });
            }
        }

        private ServiceOrder _selectedOrder;

        public ServiceOrder SelectedOrder
        {
            get
            {
                return _selectedOrder;
            }
            set
            {
                _selectedOrder = value;
                OnPropertyChanged("SelectedOrder");
            }
        }

        ObservableCollection<AttachmentFiles> _attachedFiles = new ObservableCollection<AttachmentFiles>();

        /// <summary>
        /// The setter raises a change notification. This matters because RemoveImage assigns a new
        /// collection instead of editing the current one.
        /// </summary>
        public ObservableCollection<AttachmentFiles> AttachedFiles
        {
            get { return _attachedFiles; }
            set
            {
                _attachedFiles = value;
                OnPropertyChanged(nameof(AttachedFiles));
            }
        }

        public RatAttachmentsViewModel(int schedulingId)
        {
            RatServices ratSvc = new RatServices();
            // Both loads block until they finish, so the view binds to filled data. RemoveImage
            // later needs the order for its ScheduleId.
            SelectedOrder = Task.Run(async () => await App.MainDatabase.GetLocalServiceOrderBySchedulingIDAsync(schedulingId)).Result;

            AttachedFiles = Task.Run(() => ratSvc.ListAttachmentsBySchedulingId(schedulingId)).Result;
        }

        public void ShowPopupThumb(XamImageSource img)
        {
            MessagingCenter.Send<XamImageSource>(img, "ShowDetailsAttachment");
        }

        public async Task RemoveImage(AttachmentFiles item)
        {
            // If the user answers "Não", the method returns with no change. Otherwise the
            // attachment is identified by the order's ScheduleId and the item's FilePath.
            bool shouldRemovePicture = await App.NavigationService.NavigationStack[0].DisplayAlert("Anexo", "Deseja remover o anexo?", "Sim", "Não");
            RatServices ratServices = new RatServices();
            if (shouldRemovePicture)
            {
                AttachedFiles = await ratServices.RemoveAttachment(SelectedOrder.ScheduleId, item.FilePath);
            }
        }

        public async Task NavigateBack()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }
    }
}
