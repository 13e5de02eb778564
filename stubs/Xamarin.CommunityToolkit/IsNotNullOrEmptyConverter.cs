// Stand-in for IsNotNullOrEmptyConverter of the Xamarin.CommunityToolkit package.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters;

/// <summary>True when the value is not null and, for a string, not empty.</summary>
public class IsNotNullOrEmptyConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string text ? text.Length > 0 : value != null;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException("IsNotNullOrEmptyConverter działa tylko w jedną stronę");
}
