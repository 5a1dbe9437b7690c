/*
 * Builds two Xamarin.Forms data templates, each wrapping a different point view in a new ViewCell
 * for list rows.
 */
using JalveNix.Tecnicos.Views.Templates;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class PartsView : ContentPage
    {
        private static DataTemplate CreatePointsApplyTemplate()
        {
            // The factory lambda runs whenever a cell is created, so rows never share a view
            // instance.
            return new DataTemplate(() => new ViewCell { View = new RatPointsApplyTemplate() });
        }

        private static DataTemplate CreatePointsInfoTemplate()
        {
            return new DataTemplate(() => new ViewCell { View = new RatPointsInfoTemplate() });
        }
    }
}
