// Stands in for the Android device/platform: Android.OS.Bundle, the saved state an activity is given.
namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }
}
