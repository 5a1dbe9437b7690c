using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JalveNix.FXCore.Controls;
using JalveNix.FXCore.Common;
using JalveNix.FXCore.Resource;

using JalveNix.Tecnicos.Models.Sales;
using JalveNix.Tecnicos.Models.Sales.Health;
using JalveNix.Tecnicos.Models.Agenda;

using Plugin.Connectivity;
using UXDivers.Artina.Shared;
using Xamarin.Essentials;
using JalveNix.Tecnicos.Controllers;

namespace JalveNix.Tecnicos.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatPointsApplyTemplate : ContentView
    {
        /// <summary>
        /// Content view that renders one list row's card for applying points; its layout comes from
        /// the paired XAML.
        /// </summary>
        public RatPointsApplyTemplate()
        {
            // Must run first: it builds the XAML-defined children, which are null before this
            // call.
            InitializeComponent();


        }
    }
}
