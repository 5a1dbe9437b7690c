using JalveNix.FXCore;
using JalveNix.Tecnicos.Mapper;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Models.FXRealmCore;
using JalveNix.Tecnicos.Views.Templates;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartsView : ContentPage
    {
        public PartsView(bool backBtn = true, bool plusBtn = true, Rat currentRat = null)
        {
            InitializeComponent();

            // A null report, or one with a null or empty title, gives just "RICAMBI"; otherwise
            // the title is prefixed, e.g. "R12" becomes "R12 - RICAMBI".
            Title = ((currentRat?.Title ?? "") == "") ? "RICAMBI" : (currentRat.Title + " - RICAMBI");

            // Buttons are only ever hidden here, never shown, so their visibility is left as the
            // XAML sets it when the flag is true.
            if (!backBtn) GridBackButton.IsVisible = false;
            if (!plusBtn) GridPlusButton.IsVisible = false;

            BindingContext = new MagazzinoRis();
        }

        /// <summary>
        /// Each call builds a template that creates a new ViewCell per row.
        /// </summary>
        private static DataTemplate CreateRatPointsInfoTemplate()
        {
            return new DataTemplate(() => new ViewCell { View = new RatPointsInfoTemplate() });
        }
    }
}
