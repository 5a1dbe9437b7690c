/*
 * Page for a finished service order: the constructor loads the order's view model, binds it to the
 * XAML, and hides the navigation bar.
 */
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatFinished : ContentPage
    {
        public RatViewModel ViewModel { get; set; }
        public RatFinished(ServiceOrder serviceOrder)
        {     
            InitializeComponent();
            RatServices ratSvc = new RatServices();
            // Blocks on Result so ViewModel is set before binding; a failed fetch throws
            // AggregateException from the constructor.
            ViewModel = System.Threading.Tasks.Task.Run(async () => await ratSvc.GetRatVM(serviceOrder.Id, 5)).Result;
            this.BindingContext = ViewModel;
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
