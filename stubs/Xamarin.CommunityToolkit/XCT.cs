// Stand-in for Xamarin.CommunityToolkit.Helpers.XCT of the Xamarin.CommunityToolkit package.
namespace Xamarin.CommunityToolkit.Helpers;

public static class XCT
{
    /// <summary>On a phone this links the toolkit's platform code; the stand-in screen needs no setup.</summary>
    public static void Init()
    {
    }
}
