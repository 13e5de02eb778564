// Stand-in for the Xamarin.MediaGallery package (namespace NativeMedia): the phone's gallery is
// the folder Gallery under LocalApplicationData.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NativeMedia;

public enum MediaFileType
{
    Image,
}

public class MediaPickRequest
{
    /// <summary>The gallery holds images only, so every pick is of images.</summary>
    public MediaPickRequest(int selectionLimit, params MediaFileType[] types) => SelectionLimit = selectionLimit;

    public int SelectionLimit { get; }
    public string? Title { get; set; }
}

public class MediaFile
{
    readonly string path;

    internal MediaFile(string path) => this.path = path;

    /// <summary>With the leading dot, e.g. ".jpg".</summary>
    public string Extension => Path.GetExtension(path);

    public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(path));
}

public class MediaPickResult
{
    internal MediaPickResult(IEnumerable<MediaFile> files) => Files = files;

    public IEnumerable<MediaFile> Files { get; }
}

public static class MediaGallery
{
    static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

    static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Gallery");

    /// <summary>The newest images of the gallery, at most SelectionLimit of them.</summary>
    public static Task<MediaPickResult> PickAsync(MediaPickRequest request)
    {
        var files = Directory.Exists(Folder)
            ? new DirectoryInfo(Folder).GetFiles()
                .Where(f => ImageExtensions.Contains(f.Extension.ToLowerInvariant()))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Take(request.SelectionLimit)
                .Select(f => new MediaFile(f.FullName))
                .ToList()
            : new List<MediaFile>();
        return Task.FromResult(new MediaPickResult(files));
    }

    /// <summary>Stores the image under fileName; a taken name gets " (1)", " (2)" … as a phone gallery does.</summary>
    public static async Task SaveAsync(MediaFileType type, byte[] data, string fileName)
    {
        Directory.CreateDirectory(Folder);
        var name = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);
        var path = Path.Combine(Folder, fileName);
        for (var i = 1; File.Exists(path); i++)
            path = Path.Combine(Folder, $"{name} ({i}){extension}");
        using var stream = File.Create(path);
        await stream.WriteAsync(data, 0, data.Length);
    }
}
