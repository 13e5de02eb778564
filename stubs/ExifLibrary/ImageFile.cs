// Stand-in for ImageFile of the ExifLibNet package (assembly ExifLibrary): reading hands on to MetadataExtractor.
using System;
using System.Linq;
using System.Threading.Tasks;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLibrary;

public class ImageFile
{
    public ExifPropertyCollection Properties { get; } = new ExifPropertyCollection();

    /// <summary>Reads the EXIF tags of an image; throws when the file is not an image MetadataExtractor can read.</summary>
    public static ImageFile FromFile(string fileName)
    {
        var directories = ImageMetadataReader.ReadMetadata(fileName);
        var file = new ImageFile();
        var ifd0 = directories.OfType<ExifIfd0Directory>().FirstOrDefault();
        if (ifd0 != null && ifd0.TryGetInt32(ExifDirectoryBase.TagOrientation, out var orientation))
            file.Properties.Set(ExifTag.Orientation, (Orientation)orientation);
        return file;
    }

    public Task SaveAsync(string fileName) =>
        throw new NotSupportedException("Zapis EXIF nie jest obsługiwany: TakePhoto ma ustawianie lokalizacji wyłączone na stałe");
}
