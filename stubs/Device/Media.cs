// Stand-in for Plugin.Media (CrossMedia, MediaFile and the pick/take options), written from the app's calls.
using System;
using System.IO;
using System.Threading.Tasks;
using DeviceStandIn;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear = 0,
        Front = 1
    }

    public enum PhotoSize
    {
        Full = 0,
        MaxWidthHeight = 1
    }

    public enum MediaPickerModalPresentationStyle
    {
        FullScreen = 0
    }

    public class PickMediaOptions
    {
        public int? MaxWidthHeight { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public MediaPickerModalPresentationStyle ModalPresentationStyle { get; set; }

        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }

        public bool SaveToAlbum { get; set; }

        public bool? AllowCropping { get; set; }

        public CameraDevice DefaultCamera { get; set; }
    }

    /// <summary>A photo file on the device.</summary>
    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>The file's bytes, read now (the caller need not close a file handle).</summary>
        public Stream GetStream()
        {
            return new MemoryStream(File.ReadAllBytes(Path));
        }

        /// <summary>Nothing stays open here: each stream is read in full when it is got.</summary>
        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<bool> Initialize();

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new PhoneMedia();

        /// <summary>
        /// The phone's gallery and camera: both hand over the file the phone was given
        /// (PhoneScreen.NextPhotoPath), once; no file given is a cancelled pick.
        /// </summary>
        private sealed class PhoneMedia : IMedia
        {
            public bool IsCameraAvailable => true;

            public bool IsTakePhotoSupported => true;

            public bool IsPickPhotoSupported => true;

            public Task<bool> Initialize() => Task.FromResult(true);

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                var path = TakeNextPath("Photo picked");
                return Task.FromResult(path == null ? null : new MediaFile(path));
            }

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                if (options == null)
                    throw new ArgumentNullException(nameof(options));

                var source = TakeNextPath("Photo taken");
                if (source == null)
                    return Task.FromResult<MediaFile>(null);

                // The camera stores its shot in the app's storage under the asked folder and name,
                // numbering the name when a file already has it.
                var folder = Path.Combine(PhoneScreen.AppDataDirectory, "Pictures", options.Directory ?? "");
                Directory.CreateDirectory(folder);
                var name = string.IsNullOrEmpty(options.Name) ? Path.GetFileName(source) : options.Name;
                var target = Path.Combine(folder, name);
                for (int i = 1; File.Exists(target); i++)
                    target = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(name)}_{i}{Path.GetExtension(name)}");
                File.Copy(source, target);

                return Task.FromResult(new MediaFile(target));
            }

            private static string TakeNextPath(string what)
            {
                var path = PhoneScreen.NextPhotoPath;
                PhoneScreen.NextPhotoPath = null;
                if (string.IsNullOrEmpty(path))
                {
                    PhoneScreen.Show("Photo: cancelled (no photo given)");
                    return null;
                }
                if (!File.Exists(path))
                    throw new FileNotFoundException("No such photo on the device", path);
                PhoneScreen.Show($"{what}: {path}");
                return path;
            }
        }
    }
}
