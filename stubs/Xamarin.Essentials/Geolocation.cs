// Stand-in for Xamarin.Essentials Geolocation and Geocoding: the stand-in phone has no GPS, so both
// fail with FeatureNotSupportedException as on a device without a location provider.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials;

public class Location
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}

public class Placemark
{
    public string? Locality { get; set; }
}

public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

public class GeolocationRequest
{
    public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
    {
        DesiredAccuracy = accuracy;
        Timeout = timeout;
    }

    public GeolocationAccuracy DesiredAccuracy { get; set; }
    public TimeSpan Timeout { get; set; }
}

public static class Geolocation
{
    /// <summary>
    /// Always fails and ignores the request; the real call returns a location, or null when none is
    /// found.
    /// </summary>
    public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) =>
        Task.FromException<Location>(new FeatureNotSupportedException("Urządzenie nie ma GPS."));
}

public static class Geocoding
{
    public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) =>
        Task.FromException<IEnumerable<Placemark>>(new FeatureNotSupportedException("Urządzenie nie ma geokodera."));
}

public class FeatureNotSupportedException : NotSupportedException
{
    public FeatureNotSupportedException(string message) : base(message) { }
}

public class FeatureNotEnabledException : InvalidOperationException
{
    public FeatureNotEnabledException(string message) : base(message) { }
}

public class PermissionException : UnauthorizedAccessException
{
    public PermissionException(string message) : base(message) { }
}
