using JalveNix.FXCore.Resource;
using JalveNix.Tecnicos.Models.FXApp;
using JalveNix.Tecnicos.Models.MessagesHub;
using JalveNix.Tecnicos.Views.Templates;


using Plugin.Connectivity;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using UXDivers.Artina.Shared;
using JalveNix.Tecnicos.Controllers;
using JalveNix.FXCore.Controls;
using SQLite;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartsView : ContentPage
    {
        /// <summary>
        /// Each factory call yields a new row; the lambda runs once per cell, so rows never share a
        /// view instance.
        /// </summary>
        private static DataTemplate CreatePointsApplyTemplate()
        {
            return new DataTemplate(() => new ViewCell { View = new RatPointsApplyTemplate() });
        }

        /// <summary>
        /// Same shape as the apply factory, for rows showing point details instead.
        /// </summary>
        private static DataTemplate CreatePointsInfoTemplate()
        {
            return new DataTemplate(() => new ViewCell { View = new RatPointsInfoTemplate() });
        }
    }
}
