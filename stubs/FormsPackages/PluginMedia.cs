// Stand-in for Plugin.Media (Xam.Plugin.Media): CrossMedia.Current with PickPhotoAsync and
// TakePhotoAsync. Picking or taking a photo is a person's act on the device: the host names the
// file the next call returns (NextPhotoPath); no file means the person cancelled.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full,
        Small
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaPicker Current { get; } = new MediaPicker();
    }

    /// <summary>
    /// The file is handed over as it is: PhotoSize and CompressionQuality do not resize or
    /// re-encode it.
    /// </summary>
    public class MediaPicker
    {
        /// <summary>
        /// Host side: the photo the next pick or take returns; each call uses it up.
        /// </summary>
        public string NextPhotoPath { get; set; }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult(TakeNextFile());
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(TakeNextFile());
        }

        MediaFile TakeNextFile()
        {
            string path = NextPhotoPath;
            NextPhotoPath = null;
            return path != null && File.Exists(path) ? new MediaFile(path) : null;
        }
    }
}
