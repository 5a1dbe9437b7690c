/*
 * Builds the template for each photo in a list: a vertical stack with a 70-by-70 cached thumbnail
 * above a small remove button. Item data feeds the image and the command parameters, but both
 * commands come from DetailsPartOrderPage's binding context, so that context must expose them.
 */
using JalveNix.Tecnicos.Views;
using JalveNix.Tecnicos.Views.Navigation;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class DetailsPartOrdersView : ContentPage
    {
		private DataTemplate CreatePhotoItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var layout = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					Margin = new Thickness(5, 0, 5, 10)
				};

				var image = new CachedImage
				{
					CacheType = CacheType.All,
					FadeAnimationEnabled = false,
					HeightRequest = 70.0,
					WidthRequest = 70.0,
					Opacity = 1.0,
					Aspect = Aspect.AspectFit,
					DownsampleToViewSize = true
				};
				// The thumbnail shows the item's SourceT, while the tap below passes the separate
				// Source property.
				image.SetBinding(CachedImage.SourceProperty, "SourceT");

				var tapGesture = new TapGestureRecognizer();
				// An explicit source lets the binding reach past the item's own context to a
				// command held by the page.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowPopupThumbCommand", source: DetailsPartOrderPage));
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Source");
				image.GestureRecognizers.Add(tapGesture);
				layout.Children.Add(image);

				var removeButton = new UXDivers.Artina.Shared.Button();
				removeButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "AcceptOrderBarColor");
				removeButton.FontSize = 9d;
				object style;
				// Page resources are searched first, then application resources; if neither has
				// the key, style stays null and the button gets no style.
				if (!Resources.TryGetValue("GrayActionButtonStyle", out style) && Application.Current != null)
					Application.Current.Resources.TryGetValue("GrayActionButtonStyle", out style);
				removeButton.Style = style as Style;
				removeButton.HorizontalOptions = LayoutOptions.CenterAndExpand;
				removeButton.VerticalOptions = LayoutOptions.EndAndExpand;
				removeButton.Text = "Excluir";
				removeButton.SetBinding(Xamarin.Forms.Button.CommandProperty, new Binding("BindingContext.RemoveImageCommand", source: DetailsPartOrderPage));
				removeButton.WidthRequest = 65;
				removeButton.HeightRequest = 32;
				// "." passes the whole item, so the remove command receives the item itself rather
				// than one property.
				removeButton.SetBinding(Xamarin.Forms.Button.CommandParameterProperty, ".");
				layout.Children.Add(removeButton);

				return layout;
			});
		}
    }
}
