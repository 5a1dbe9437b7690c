using JalveNix.Tecnicos.FX.Helpers;
using JalveNix.Tecnicos.FX.Services.Http;
using JalveNix.Tecnicos.FX.Translate;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Models.Response;
using JalveNix.Tecnicos.Views.Templates;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
 namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartsView : ContentPage
    {
        /// <summary>
        /// Static because the template reads nothing from the page instance.
        /// </summary>
        private static DataTemplate CreateRatPointsInfoItemTemplate()
        {
            // The factory runs once per cell the list creates, so each row gets its own
            // RatPointsInfoTemplate instead of sharing one view instance.
            return new DataTemplate(() => new ViewCell
            {
                View = new RatPointsInfoTemplate()
            });
        }
    }
}
