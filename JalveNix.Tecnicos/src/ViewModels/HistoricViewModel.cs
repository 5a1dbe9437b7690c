/*
 * Loads the history files recorded for one protocol code and opens a chosen one in an image
 * preview. The constructor blocks on a local database query and wraps each HistoricAttendant in a
 * HistoricFiles item. PreviewImageCommand passes an id to ShowPreviewImage, which looks that item
 * up and pushes a DetailsImageView with its Source.
 */
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Views.Navigation;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using JalveNix.Tecnicos.Helpers;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    public class HistoricViewModel : BindableObject
    {
        private ObservableCollection<HistoricFiles> _historicFiles;
        public ICommand PreviewImageCommand => new Command<int>(id => ShowPreviewImage(id));

        public ObservableCollection<HistoricFiles> HistoricFiles
        {
            get => _historicFiles;
            set
            {
                _historicFiles = value;
                OnPropertyChanged(nameof(HistoricFiles));
            }
        }

        public HistoricViewModel(int codeProtocolo)
        {
            // The field is set directly, and the items added below notify through the collection
            // itself.
            _historicFiles = new ObservableCollection<HistoricFiles>();

            var listHistoricAttendant = Task.Run(async () => await App.MainDatabase.GetLocalHistoricListByOSAsync(codeProtocolo)).Result;

            foreach (HistoricAttendant historicAttendant in listHistoricAttendant) { HistoricFiles.Add(new HistoricFiles(historicAttendant)); }
        }

        public void ShowPreviewImage(int id)
        {
            // The id must match a loaded item.
            var selectedImage = HistoricFiles.Where(x => x.Id == id).FirstOrDefault();

            ShowDetailsModal(new DetailsImageView(selectedImage.Source));
        }

        private void ShowDetailsModal(Page page)
        {
            NavigationHelper.NavigateAsync(page);
        }
    }
}
