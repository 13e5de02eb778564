// Stand-in for the EXIF properties of the ExifLibNet package (assembly ExifLibrary).
using System;
using System.Collections;
using System.Collections.Generic;

namespace ExifLibrary;

public enum ExifTag
{
    Orientation,
    GPSLatitude,
    GPSLongitude,
}

/// <summary>EXIF Orientation values: where row 0 and column 0 of the stored image lie.</summary>
public enum Orientation : ushort
{
    TopLeft = 1,
    TopRight = 2,
    BottomRight = 3,
    BottomLeft = 4,
    LeftTop = 5,
    RightTop = 6,
    RightBottom = 7,
    LeftBottom = 8,
}

public class ExifProperty
{
    public ExifProperty(ExifTag tag) => Tag = tag;

    public ExifTag Tag { get; }
}

public class ExifEnumProperty<T> : ExifProperty where T : struct, Enum
{
    public ExifEnumProperty(ExifTag tag, T value) : base(tag) => Value = value;

    public T Value { get; set; }
}

/// <summary>GPS position is not read from files; only the disabled location branch of TakePhoto names it.</summary>
public class GPSLatitudeLongitude : ExifProperty
{
    public GPSLatitudeLongitude(ExifTag tag) : base(tag)
    {
    }
}

public class ExifPropertyCollection : IEnumerable<ExifProperty>
{
    readonly Dictionary<ExifTag, ExifProperty> items = new Dictionary<ExifTag, ExifProperty>();

    /// <summary>The property of that tag, or null when the image has none.</summary>
    public T? Get<T>(ExifTag tag) where T : ExifProperty =>
        items.TryGetValue(tag, out var property) ? (T)property : null;

    public void Set<T>(ExifTag tag, T value) where T : struct, Enum => items[tag] = new ExifEnumProperty<T>(tag, value);

    public void Set(ExifProperty property) => items[property.Tag] = property;

    public IEnumerator<ExifProperty> GetEnumerator() => items.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
