/*
 * Builds the item template for a list of attached images, so each entry shows a fixed 70-pixel
 * thumbnail above a small "Excluir" button. Both controls call commands on the page's view model
 * and pass values taken from the item.
 */
using System.Diagnostics.CodeAnalysis;

using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class RatAttendant : ContentPage
    {
        private DataTemplate CreateImageItemTemplate()
        {
            // The lambda runs once per displayed item, so each item gets its own layout, image,
            // tap recognizer and button.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(5, 0, 5, 10)
                };

                var image = new CachedImage
                {
                    CacheType = CacheType.None,
                    FadeAnimationEnabled = false,
                    HeightRequest = 70,
                    WidthRequest = 70,
                    Opacity = 1,
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true
                };
                // The thumbnail shows the item's SourceT, while the tap passes the item's Source
                // property.
                image.SetBinding(CachedImage.SourceProperty, "SourceT");

                var tap = new TapGestureRecognizer();
                // Commands are bound through the page's BindingContext, because inside the
                // template the BindingContext is the data item, not the view model.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowPopupThumbCommand", source: RatAttendantPage));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Source");
                image.GestureRecognizers.Add(tap);
                layout.Children.Add(image);

                var removeButton = new UXDivers.Artina.Shared.Button();
                removeButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "AcceptOrderBarColor");
                removeButton.FontSize = 9;

                object style;
                // Looks up the style in the page resources first, then in the application
                // resources.
                if (!Resources.TryGetValue("GrayActionButtonStyle", out style))
                    Application.Current.Resources.TryGetValue("GrayActionButtonStyle", out style);
                // If neither dictionary has the key, the cast gives null and the button keeps its
                // default look.
                removeButton.Style = style as Style;

                removeButton.HorizontalOptions = LayoutOptions.CenterAndExpand;
                removeButton.VerticalOptions = LayoutOptions.EndAndExpand;
                removeButton.Text = "Excluir";
                removeButton.SetBinding(Xamarin.Forms.Button.CommandProperty, new Binding("BindingContext.RemoveImageCommand", source: RatAttendantPage));
                removeButton.WidthRequest = 65;
                removeButton.HeightRequest = 32;
                // The "." path passes the whole bound item, so the remove command knows which
                // entry to drop.
                removeButton.SetBinding(Xamarin.Forms.Button.CommandParameterProperty, ".");
                layout.Children.Add(removeButton);

                return layout;
            });
        }
    }
}
