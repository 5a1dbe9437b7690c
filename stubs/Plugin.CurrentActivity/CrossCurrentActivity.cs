// Stands in for Plugin.CurrentActivity.CrossCurrentActivity: its AppContext is the application's
// context, Android.App.Application.Context, which the device's Application (or first Activity) sets.
using Android.Content;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation
    {
        public Context AppContext => Android.App.Application.Context;
    }
}
