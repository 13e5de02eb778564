/*
 * Exposes XCT.Init as an instance method, with platform-compatibility warnings suppressed.
 */
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer;

#pragma warning disable CA1416
sealed class XCTInitCaller
{
	public void CallInit() => XCT.Init();
}
#pragma warning restore CA1416
