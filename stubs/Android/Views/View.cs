// Stands in for the Android device/platform: Android.Views.View, the base of what an activity shows.
namespace Android.Views
{
    public class View : Java.Lang.Object
    {
    }
}
