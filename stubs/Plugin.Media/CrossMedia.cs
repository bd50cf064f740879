// Stand-in for Plugin.Media (Xam.Plugin.Media): camera and gallery return the picture the user chose on the
// host (`photo PATH`), copied into the device folder as the real plug-in does; null when none (cancelled).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();

        // Set by the host's `photo PATH`; the next TakePhotoAsync/PickPhotoAsync consumes it.
        public static string NextPhotoPath { get; set; }
    }

    class MediaImplementation : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);
        /// <summary>
        /// Every capability reports true here whatever the device; the real plug-in reads them from
        /// the device.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;
        public bool IsTakeVideoSupported => true;
        public bool IsPickVideoSupported => true;

        /// <summary>
        /// Only Directory and Name are used here; camera, size, compression, cropping and album
        /// options, and all pick options, are ignored, whereas the real plug-in applies them.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Copy(TakePhoto(), options.Directory, options.Name));
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Copy(TakePhoto(), null, null));
        /// <summary>
        /// Video capture and pick always give null here, as if cancelled; the real plug-in records
        /// or picks a video.
        /// </summary>
        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options) => Task.FromResult<MediaFile>(null);
        public Task<MediaFile> PickVideoAsync() => Task.FromResult<MediaFile>(null);

        static string TakePhoto() { var path = CrossMedia.NextPhotoPath; CrossMedia.NextPhotoPath = null; return path; }

        // Copies the chosen file to $HOME/Pictures/<directory>/<name>; a gallery pick gets a name of its own, as the camera's does.
        static MediaFile Copy(string source, string directory, string name)
        {
            if (string.IsNullOrEmpty(source)) return null;
            var home = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var folder = Path.Combine(home, "Pictures", directory ?? "");
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, name ?? $"{Path.GetFileNameWithoutExtension(source)}-{Guid.NewGuid():N}{Path.GetExtension(source)}");
            File.Copy(source, target, true);
            return new MediaFile(target);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        bool IsTakeVideoSupported { get; }
        bool IsPickVideoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
        Task<MediaFile> PickVideoAsync();
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) => Path = path;
        public string Path { get; }
        public void Dispose() { }
    }

    public enum CameraDevice { Rear }

    public enum PhotoSize { Medium }

    public class StoreMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : StoreMediaOptions
    {
        public CameraDevice DefaultCamera { get; set; }
        public bool AllowCropping { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public bool SaveToAlbum { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions { }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; } = 100;
    }
}
