/*
 * Supplies the page's list templates: four parts templates that each wrap a RatConferenceParts
 * view in a ViewCell, and a thumbnail template that shows an item's image and sends taps to the
 * page's popup command.
 */
using JalveNix.Tecnicos.Views.Templates;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace JalveNix.Tecnicos.Views.Navigation
{
  public partial class RatConference : ContentPage
  {
    /// <summary>
    /// Each read returns a new DataTemplate, and all four use CreatePartsCell, so they produce
    /// identical cells.
    /// </summary>
    public DataTemplate FirstPartsTemplate => new DataTemplate(CreatePartsCell);

    public DataTemplate SecondPartsTemplate => new DataTemplate(CreatePartsCell);

    public DataTemplate ThirdPartsTemplate => new DataTemplate(CreatePartsCell);

    public DataTemplate FourthPartsTemplate => new DataTemplate(CreatePartsCell);

    public DataTemplate ThumbTemplate => new DataTemplate(CreateThumbView);

    private static object CreatePartsCell()
    {
      return new ViewCell
      {
        View = new RatConferenceParts()
      };
    }

    private object CreateThumbView()
    {
      var image = new CachedImage
      {
        CacheType = CacheType.All,
        FadeAnimationEnabled = false,
        HeightRequest = 70d,
        WidthRequest = 70d,
        Opacity = 1d,
        Aspect = Aspect.AspectFit,
        DownsampleToViewSize = true
      };
      image.SetBinding(CachedImage.SourceProperty, "SourceT");

      var tap = new TapGestureRecognizer();
      // The command comes from RatConferencePage's binding context, because each thumbnail's own
      // context is its data item.
      tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowPopupThumbCommand", source: RatConferencePage));
      // The image displays SourceT, but a tap passes the item's Source as the parameter.
      tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Source");
      image.GestureRecognizers.Add(tap);

      var layout = new StackLayout
      {
        Orientation = StackOrientation.Vertical,
        Margin = new Thickness(5d, 0d, 5d, 10d)
      };
      layout.Children.Add(image);
      return layout;
    }
  }
}
