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
            var dataList = (sender as ListView).SelectedItem;
            var guidesList = dataList as GuideGroup;

            var detailView = new GuidesGroupDetailView();
            var vm = BindingContext as GuidesViewModel;
            
            vm.SelectedGuideGroup = guidesList;
            // Waits for this group's guides and stores them on the group before navigating, so the
            // detail page opens with its list filled.
            guidesList.GuidesList = Task.Run(async () =>
                {
                    return await GuidesRequest.GetGuidesListByCodeAsync(guidesList.CodigoTovts);
                }).Result;

            vm.SelectedGuideList = guidesList.GuidesList;

            // The detail page shares this page's view model, so the selection set here is what it
            // shows.
            detailView.BindingContext = vm;
            NavigationHelper.NavigateAsync(detailView);
        }
    }
}
