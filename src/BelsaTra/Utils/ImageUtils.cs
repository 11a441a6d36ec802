using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Loads images completely into memory (the file or stream is not kept open),
    /// so they can be made on a worker thread and shown on the UI thread.
    /// Every method returns null when the image cannot be read.
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// Loads a frozen image from a file.
        /// </summary>
        public static BitmapImage GetImageFromFile(string path, BitmapCreateOptions options)
        {
            return LoadFromFile(path, options, true);
        }

        /// <summary>
        /// Loads a frozen image from a stream.
        /// </summary>
        public static BitmapImage GetImageFromStream(Stream stream, BitmapCreateOptions options)
        {
            try
            {
                // Any decode failure is logged and turned into null. This method does not dispose
                // the stream.
                return Load(stream, options, true);
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.DEBUG, "ImageUtils: image stream not readable: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads an image from a file; freeze it when it is used on another thread.
        /// </summary>
        public static ImageSource GetImageFromFile(string path, bool freeze)
        {
            return LoadFromFile(path, BitmapCreateOptions.None, freeze);
        }

        private static BitmapImage LoadFromFile(string path, BitmapCreateOptions options, bool freeze)
        {
            try
            {
                // The file is closed when this block exits. That is only possible because Load has
                // already read the whole image.
                using (FileStream stream = File.OpenRead(path))
                {
                    return Load(stream, options, freeze);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.DEBUG, string.Format("ImageUtils: image {0} not readable: {1}", path, ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Caller owns the stream. Exceptions from decoding propagate to the wrapper, which maps
        /// them to null.
        /// </summary>
        private static BitmapImage Load(Stream stream, BitmapCreateOptions options, bool freeze)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad decodes the whole image during EndInit. That lets LoadFromFile dispose its
            // file stream right after Load returns; without it the image would read from a closed
            // stream later.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.CreateOptions = options;
            image.StreamSource = stream;
            image.EndInit();
            // A frozen image cannot be changed and can be used from any thread. An unfrozen one
            // stays bound to the thread that created it.
            if (freeze)
            {
                image.Freeze();
            }
            return image;
        }
    }
}
