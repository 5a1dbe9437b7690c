// Stands in for UXDivers.Artina.Shared.PickerProperties (and its BorderStyle) of the Grial UI kit.
using Xamarin.Forms;

namespace UXDivers.Artina.Shared
{
    /// <summary>
    /// How a Picker's border is drawn.
    /// </summary>
    public enum BorderStyle
    {
        Default,
        None
    }

    /// <summary>
    /// Attached properties that Grial's Picker renderer reads to style a Picker.
    /// </summary>
    public static class PickerProperties
    {
        public static readonly BindableProperty BorderStyleProperty =
            BindableProperty.CreateAttached("BorderStyle", typeof(BorderStyle), typeof(PickerProperties), BorderStyle.Default);

        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.CreateAttached("HorizontalTextAlignment", typeof(TextAlignment), typeof(PickerProperties), TextAlignment.Start);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.CreateAttached("BorderWidth", typeof(double), typeof(PickerProperties), 0d);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.CreateAttached("BorderColor", typeof(Color), typeof(PickerProperties), Color.Default);

        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.CreateAttached("PlaceholderColor", typeof(Color), typeof(PickerProperties), Color.Default);

        public static BorderStyle GetBorderStyle(BindableObject view)
        {
            return (BorderStyle)view.GetValue(BorderStyleProperty);
        }

        public static void SetBorderStyle(BindableObject view, BorderStyle value)
        {
            view.SetValue(BorderStyleProperty, value);
        }

        public static TextAlignment GetHorizontalTextAlignment(BindableObject view)
        {
            return (TextAlignment)view.GetValue(HorizontalTextAlignmentProperty);
        }

        public static void SetHorizontalTextAlignment(BindableObject view, TextAlignment value)
        {
            view.SetValue(HorizontalTextAlignmentProperty, value);
        }

        public static double GetBorderWidth(BindableObject view)
        {
            return (double)view.GetValue(BorderWidthProperty);
        }

        public static void SetBorderWidth(BindableObject view, double value)
        {
            view.SetValue(BorderWidthProperty, value);
        }

        public static Color GetBorderColor(BindableObject view)
        {
            return (Color)view.GetValue(BorderColorProperty);
        }

        public static void SetBorderColor(BindableObject view, Color value)
        {
            view.SetValue(BorderColorProperty, value);
        }

        public static Color GetPlaceholderColor(BindableObject view)
        {
            return (Color)view.GetValue(PlaceholderColorProperty);
        }

        public static void SetPlaceholderColor(BindableObject view, Color value)
        {
            view.SetValue(PlaceholderColorProperty, value);
        }
    }
}
