/*
 * Builds the item template for an image list, where each item is a vertical stack holding a cached
 * 70x70 thumbnail above a small remove button. The thumbnail shows the item's SourceT, and tapping
 * it passes the item's Source to ShowPopupThumbCommand. The button passes the whole item to
 * RemoveImageCommand. Both commands are bound with RatSkipAttendantPage as source, so they resolve
 * on its BindingContext rather than on the item.
 */
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class RatSkipAttendant : ContentPage
    {
        private DataTemplate CreateImageItemTemplate()
        {
            // The factory runs once for each realized item, so every item gets its own views and
            // tap recognizer.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(5, 0, 5, 10)
                };

                // DownsampleToViewSize decodes the image at the requested 70x70 size rather than
                // at full resolution.
                var image = new CachedImage
                {
                    CacheType = CacheType.All,
                    FadeAnimationEnabled = false,
                    HeightRequest = 70,
                    WidthRequest = 70,
                    Opacity = 1,
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true
                };
                image.SetBinding(CachedImage.SourceProperty, new Binding("SourceT"));

                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowPopupThumbCommand", source: RatSkipAttendantPage));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Source"));
                image.GestureRecognizers.Add(tap);
                layout.Children.Add(image);

                var removeButton = new UXDivers.Artina.Shared.Button();
                removeButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "AcceptOrderBarColor");
                removeButton.FontSize = 9;
                object style;
                // The style is looked up in the page's resources first, then in the application's.
                // If neither has it, style stays null and the button keeps its default look.
                if (!Resources.TryGetValue("GrayActionButtonStyle", out style) && Application.Current != null)
                {
                    Application.Current.Resources.TryGetValue("GrayActionButtonStyle", out style);
                }
                removeButton.Style = style as Style;
                removeButton.HorizontalOptions = LayoutOptions.CenterAndExpand;
                removeButton.VerticalOptions = LayoutOptions.EndAndExpand;
                removeButton.Text = "Excluir";
                removeButton.SetBinding(Xamarin.Forms.Button.CommandProperty, new Binding("BindingContext.RemoveImageCommand", source: RatSkipAttendantPage));
                removeButton.WidthRequest = 65;
                removeButton.HeightRequest = 32;
                // "." binds the parameter to the item object itself.
                removeButton.SetBinding(Xamarin.Forms.Button.CommandParameterProperty, new Binding("."));
                layout.Children.Add(removeButton);

                return layout;
            });
        }
    }
}
