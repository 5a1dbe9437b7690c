/*
 * Builds a template for thumbnail items, each a cached 70x70 image bound to the item's SourceT
 * that, when tapped, runs the page view model's popup command with the item's Source.
 */
using System.Runtime.CompilerServices;
using JalveNix.Tecnicos.ViewModels;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class DetailsPartOrdersView : ContentPage
    {
        private DataTemplate CreateThumbnailTemplate()
        {
            return new DataTemplate(() =>
            {
                // The image is decoded only at its 70x70 view size and shows without a fade.
                var image = new CachedImage
                {
                    CacheType = FFImageLoading.Cache.CacheType.All,
                    FadeAnimationEnabled = false,
                    HeightRequest = 70,
                    WidthRequest = 70,
                    Opacity = 1,
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true
                };
                image.SetBinding(CachedImage.SourceProperty, "SourceT");

                var tap = new TapGestureRecognizer();
                // The binding source is the page, so the command comes from the page's view model,
                // not from the list item that each cell has as its context.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.ShowPopupThumbCommand", source: this));
                // The parameter is the item's Source, not the SourceT that the image shows.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Source");
                image.GestureRecognizers.Add(tap);

                return new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(5, 0, 5, 10),
                    Children = { image }
                };
            });
        }
    }
}
