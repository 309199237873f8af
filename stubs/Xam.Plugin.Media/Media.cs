// Stand-in for Xam.Plugin.Media (CrossMedia.Current : IMedia): the stand-in device's camera and gallery
// hand back an image file from the device folder (setting DALVINOR_DEVICE_DIR, default
// "dalvinor-device" under the temp folder): the file named by the setting DALVINOR_DEVICE_PHOTO
// (relative to that folder, or absolute), else photo.png there, drawn on first use.
// The gallery hands back that file itself; the camera copies it to Pictures/<Name> in the folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear,
        Front
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool? AllowCropping { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public bool SaveMetaData { get; set; } = true;
        public bool SaveToAlbum { get; set; }
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();
    }

    class DeviceMedia : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var folder = Directory.CreateDirectory(Path.Combine(DeviceFolder, "Pictures")).FullName;
            var path = Path.Combine(folder, options.Name);
            File.Copy(Photo(), path, true);
            return Task.FromResult(new MediaFile(path));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(new MediaFile(Photo()));

        static string DeviceFolder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("DALVINOR_DEVICE_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "dalvinor-device");
                return Directory.CreateDirectory(dir).FullName;
            }
        }

        static string Photo()
        {
            var name = Environment.GetEnvironmentVariable("DALVINOR_DEVICE_PHOTO");
            if (!string.IsNullOrEmpty(name))
                return Path.Combine(DeviceFolder, name);
            var path = Path.Combine(DeviceFolder, "photo.png");
            if (!File.Exists(path))
                File.WriteAllBytes(path, DrawPng(48, 64));
            return path;
        }

        /// <summary>A receipt-grey RGB image with darker stripes for lines of text, stored uncompressed.</summary>
        static byte[] DrawPng(int width, int height)
        {
            var rows = new byte[height * (1 + width * 3)];
            for (int y = 0, i = 0; y < height; y++)
            {
                rows[i++] = 0; // filter: none
                for (var x = 0; x < width; x++, i += 3)
                    rows[i] = rows[i + 1] = rows[i + 2] = (byte)(y % 8 < 2 && x > 4 && x < width - 4 ? 90 : 235);
            }

            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x01);
            zlib.WriteByte(0x01); // one final stored block
            zlib.Write(new[] { (byte)rows.Length, (byte)(rows.Length >> 8), (byte)~rows.Length, (byte)(~rows.Length >> 8) }, 0, 4);
            zlib.Write(rows, 0, rows.Length);
            uint a = 1, b = 0;
            foreach (var r in rows) { a = (a + r) % 65521; b = (b + a) % 65521; }
            zlib.Write(BigEndian((b << 16) | a), 0, 4);

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new MemoryStream();
            header.Write(BigEndian((uint)width), 0, 4);
            header.Write(BigEndian((uint)height), 0, 4);
            header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5); // 8-bit RGB
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", zlib.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var body = new byte[4 + data.Length];
            for (var i = 0; i < 4; i++)
                body[i] = (byte)type[i];
            data.CopyTo(body, 4);
            png.Write(BigEndian((uint)data.Length), 0, 4);
            png.Write(body, 0, body.Length);
            var crc = 0xFFFFFFFFu;
            foreach (var d in body)
            {
                crc ^= d;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            png.Write(BigEndian(~crc), 0, 4);
        }

        static byte[] BigEndian(uint value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
    }
}
