using System;

namespace selrorex
{
    /// <summary>
    /// Xamarin.Forms.Xaml and Microsoft.Extensions.DependencyInjection both declare
    /// GetService&lt;T&gt; for IServiceProvider, and the pages import both; this one, in the app's
    /// own namespace, is found first.
    /// </summary>
    static class ServiceProviderExtensions
    {
        public static T GetService<T>(this IServiceProvider provider) => ServiceProviderServiceExtensions.GetService<T>(provider);
    }
}
