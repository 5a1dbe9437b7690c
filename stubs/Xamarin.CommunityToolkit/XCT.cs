// Stands in for Xamarin.CommunityToolkit.Helpers.XCT. In the package Init does no work of its own:
// the call only keeps the toolkit's assembly referenced by the head so the linker keeps it. The
// app uses nothing of the toolkit, so there is nothing to set up here either.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
