// Stands in for UXDivers.Artina.Shared.CircleImage of the Grial UI kit.
using Xamarin.Forms;

namespace UXDivers.Artina.Shared
{
    /// <summary>
    /// An image shown in a circle with a border of BorderColor.
    /// </summary>
    public class CircleImage : Image
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CircleImage), Color.Default);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
    }
}
