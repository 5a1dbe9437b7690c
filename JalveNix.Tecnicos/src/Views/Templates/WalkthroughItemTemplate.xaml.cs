/*
 * A walkthrough step page whose background image, icon, header, body text, button text and button
 * color are bindable properties, so each step's values can come from XAML or from a binding.
 * AnimateIn works on StepContent, the element that InitializeComponent assigns, and can be called
 * again each time the step is shown.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalkthroughItemTemplate : ContentPage
    {
        public static readonly BindableProperty StepBackgroundImageProperty =
            BindableProperty.Create(nameof(StepBackgroundImage), typeof(ImageSource), typeof(WalkthroughItemTemplate));

        public static readonly BindableProperty ImageIconSourceProperty =
            BindableProperty.Create(nameof(ImageIconSource), typeof(ImageSource), typeof(WalkthroughItemTemplate));

        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(string), typeof(WalkthroughItemTemplate));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(WalkthroughItemTemplate));

        public static readonly BindableProperty ButtonTextProperty =
            BindableProperty.Create(nameof(ButtonText), typeof(string), typeof(WalkthroughItemTemplate));

        /// <summary>
        /// This is the only property with a default: a step that never sets ButtonBackgroundColor
        /// gets white, while the image and text properties start as null.
        /// </summary>
        public static readonly BindableProperty ButtonBackgroundColorProperty =
            BindableProperty.Create(nameof(ButtonBackgroundColor), typeof(Color), typeof(WalkthroughItemTemplate), Color.White);

        public WalkthroughItemTemplate()
        {
            // This must run before AnimateIn, because InitializeComponent is what assigns the
            // StepContent element that the animation moves.
            InitializeComponent();
        }

        public ImageSource StepBackgroundImage
        {
            get => (ImageSource)GetValue(StepBackgroundImageProperty);
            set => SetValue(StepBackgroundImageProperty, value);
        }

        public ImageSource ImageIconSource
        {
            get => (ImageSource)GetValue(ImageIconSourceProperty);
            set => SetValue(ImageIconSourceProperty, value);
        }

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string ButtonText
        {
            get => (string)GetValue(ButtonTextProperty);
            set => SetValue(ButtonTextProperty, value);
        }

        public Color ButtonBackgroundColor
        {
            get => (Color)GetValue(ButtonBackgroundColorProperty);
            set => SetValue(ButtonBackgroundColorProperty, value);
        }

        /// <summary>
        /// Fades the step's content in and slides it up into place.
        /// </summary>
        public async Task AnimateIn()
        {
            // These are set before the await so that every call starts from hidden and 40 units
            // down, even when an earlier call left the content fully shown. A second call
            // therefore replays the whole animation.
            StepContent.Opacity = 0;
            StepContent.TranslationY = 40;
            // Both animations last 400 ms and run at the same time, and the returned task
            // completes only when both have finished. With SinOut the slide covers most of the 40
            // units early and slows as it nears 0.
            await Task.WhenAll(StepContent.FadeTo(1, 400), StepContent.TranslateTo(0, 0, 400, Easing.SinOut));
        }
    }
}
