/*
 * Lists guide groups and, on a tap, fetches that group's guides by CodigoTovts, stores the group
 * and its list on the shared view model, then opens GuidesGroupDetailView bound to it.
 */
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class GuidesView : ContentPage
    {
        public GuidesView()
        {
            InitializeComponent();
            BindingContext = new GuidesViewModel();
            
            NavigationPage.SetHasNavigationBar(this, false);
        }


        private void GuideGroupSelected(Object sender, ItemTappedEventArgs e)
        {
            var item = (sender as ListView).SelectedItem;
            var guideGroup = item as GuideGroup;

            var detailView = new GuidesGroupDetailView();
            var vm = BindingContext as GuidesViewModel;
            
            vm.SelectedGuideGroup = guideGroup;
            // Result blocks until the request finishes, so the list is set before the detail view
            // reads it.
            guideGroup.GuidesList = Task.Run(async () =>
                {
                    return await GuidesRequest.GetGuidesListByCodeAsync(guideGroup.CodigoTovts);
                }).Result;

            vm.SelectedGuideList = guideGroup.GuidesList;

            // The detail view reuses this page's view model instance rather than a new one.
            detailView.BindingContext = vm;
            NavigationHelper.NavigateAsync(detailView);
        }
    }
}
