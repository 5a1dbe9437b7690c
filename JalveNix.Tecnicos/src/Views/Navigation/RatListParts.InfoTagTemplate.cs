/*
 * Builds the template for a small rounded tag: each item made from it is a frame holding one
 * centered monospace label, with the text, text color and frame colors bound to properties of the
 * item's binding context. A helper finds the font family by looking in the page's resources first,
 * then the application's.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class RatListParts : ContentPage
    {
        DataTemplate CreateInfoTagTemplate()
        {
            // The factory runs for each created item, so every item gets its own frame and label.
            return new DataTemplate(() =>
            {
                // If the font resource is missing or is not a string, FontFamily is set to null.
                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = FindStaticResource("RobotoMonoRegular") as string,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 11
                };
                label.SetBinding(Label.TextColorProperty, new Binding("TextColorFormat"));
                label.SetBinding(Label.TextProperty, new Binding("Info"));

                var frame = new Frame
                {
                    CornerRadius = 5,
                    HeightRequest = 16,
                    HasShadow = false,
                    Margin = new Thickness(0, 0, 10, 0),
                    Padding = new Thickness(8, 6)
                };
                frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColorFormat"));
                // The border is bound to the background color, so the outline has the same color
                // as the fill.
                frame.SetBinding(Frame.BorderColorProperty, new Binding("BackgroundColorFormat"));
                frame.Content = label;

                return frame;
            });
        }

        object FindStaticResource(string key)
        {
            // Page resources take precedence over application resources for the same key; a key
            // found in neither returns null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
