/*
 * Opens a tapped guide's PDF for a page that hides its navigation bar. The local path is resolved
 * by waiting synchronously on async helpers, then handed to the platform PDF loader. If anything
 * throws, the error is reported through the service-orders API and a second open is tried with the
 * bare file name.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Helpers;
using PCLStorage;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class GuidesGroupDetailView : ContentPage
    {
        public GuidesGroupDetailView()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void GuideSelected(object sender, ItemTappedEventArgs e)
        {
            // The guide comes from the list's SelectedItem; the cast runs before the try, so a bad
            // item is not reported.
            var item = ((ListView)sender).SelectedItem;
            var selectedGuide = (Guide)item;

            CancellationTokenSource _cts = new CancellationTokenSource();
            var serviceOrdersSvc = new ServiceOrdersService();

            try
            {
                // Task.Run(...).Result waits for the async lookup; a failure surfaces as an
                // exception handled by the catch below.
                var defaultFolder = Task.Run(async () => { return await FileSystem.Current.GetFolderFromPathAsync(DependencyService.Get<ILocalFilePathHelper>().GetDefaultPath()); }).Result;
                string folderName = DependencyService.Get<ILocalFilePathHelper>().GetFolderGuides();

                string fullPathFile = Task.Run(async () => { return await PCLHelper.GetFullPathFile(selectedGuide.FileName, folderName, defaultFolder); }).Result;

                var openedPDF = DependencyService.Get<ILocalFilePathHelper>().LoadLocalPDF(fullPathFile, true);
                // A false result shows an alert on the root page of the navigation stack; the
                // alert is not awaited.
                if (openedPDF == false)
                {
                    App.NavigationService.NavigationStack[0].DisplayAlert("Não foi possível abrir o arquivo!", "Por favor verifique se existe um leitor de PDFs instalado.", "OK");
                }
            }
            catch (Exception exc)
            {
                // The message and stack trace are sent with a "[manual]" prefix, waiting for the
                // call to finish before the retry.
                var aux = Task.Run(async () => { return await serviceOrdersSvc.BackgroundExecuteAPI(_cts.Token, "[manual] " + exc.Message + " " + exc.StackTrace); }).Result;
                var openedPDF = DependencyService.Get<ILocalFilePathHelper>().LoadLocalPDF(selectedGuide.FileName, false);
                if (openedPDF == false)
                {
                    App.NavigationService.NavigationStack[0].DisplayAlert("Não foi possível abrir o arquivo!", "Por favor verifique se existe um leitor de PDFs instalado.", "OK");
                }
            }
        }
    }
}
