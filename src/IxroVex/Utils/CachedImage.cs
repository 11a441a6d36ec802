/*
 * Provides a bindable image loaded lazily through CachedImageLoader from a file in a temp cache
 * folder or from its URI. The first read of Image starts the load; when the loader reports a
 * finished bitmap, the protected setter stores it and raises a change notification for Image.
 */
using ManagedInterfaces;
using System;
using System.IO;
using System.Windows.Media;

namespace IxroVex.Utils
{
    public class CachedImage : BindableObject
    {
        public static string CacheFolder { get; private set; }

        private ImageSource image;      // use only via Image property
        private bool isImageLoadingAllowed;

        static CachedImage()
        {
            CacheFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TormeraCachedImages");
        }

        public string Path { get; private set; }
        public string Uri { get; private set; }

        /// <summary>
        /// Leaves loading disabled, so a subclass supplies the picture through the protected
        /// setter.
        /// </summary>
        protected CachedImage()
        {
            Path = string.Empty;
            Uri = string.Empty;
        }

        public CachedImage(string uri)
        {
            Path = string.Empty;
            Uri = uri;

            if (!string.IsNullOrEmpty(Uri))
            {
                try
                {
                    // The whole URI is escaped into one file name inside the cache folder; if
                    // escaping or combining throws, Path stays empty and loading stays disabled.
                    Path = System.IO.Path.Combine(CacheFolder, System.Uri.EscapeDataString(uri));
                    isImageLoadingAllowed = true;
                }
                catch (Exception)
                {
                }
            }
        }

        public CachedImage(string fileName, string uri)
        {
            // Leading separators are trimmed because Path.Combine would otherwise treat the name
            // as rooted and drop the cache folder.
            Path = System.IO.Path.Combine(CacheFolder, fileName.TrimStart(
                                          System.IO.Path.DirectorySeparatorChar,
                                          System.IO.Path.AltDirectorySeparatorChar));
            Uri = uri;
            image = null;       // will be loaded as soon as needed

            if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(uri))
            {
                isImageLoadingAllowed = true;
            }
        }

        public ImageSource Image
        {
            get
            {
                if (isImageLoadingAllowed)
                {
                    // Cleared before the load, so repeated reads never start a second attempt,
                    // even when the first one fails.
                    isImageLoadingAllowed = false;
                    image = CachedImageLoader.TryLoad(Path, Uri, ImageLoaded);
                }

                return image;
            }
            protected set
            {
                image = value;
                Notify("Image");
            }
        }

        private void ImageLoaded(System.Windows.Media.Imaging.BitmapImage bitmapImage)
        {
            this.Image = bitmapImage;
        }
    }
}
