using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace BelsaTra.Utils
{
    public static class GenUtils
    {
        // characters Windows does not allow in a file name (the sync cache files must be portable)
        private static readonly char[] InvalidFileNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// MD5 digest of the UTF-8 text as lower-case hex digits (no separators).
        /// Part of cloud sync ids, so the result must stay the same for the same text.
        /// </summary>
        public static string CalculateMD5Hash(string input)
        {
            byte[] hash;
            using (MD5 md5 = MD5.Create())
            {
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
            }

            StringBuilder hex = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                hex.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }
            return hex.ToString();
        }

        /// <summary>
        /// Replaces every character a file name must not contain by '_'.
        /// </summary>
        public static void FileNameMakeSystemCompliant(ref string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            StringBuilder compliant = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
            {
                if (c < ' ' || Array.IndexOf(InvalidFileNameChars, c) >= 0)
                {
                    compliant.Append('_');
                }
                else
                {
                    compliant.Append(c);
                }
            }
            fileName = compliant.ToString();
        }

        /// <summary>
        /// The application's folder (where its tools, e.g. 7za.exe, are installed).
        /// </summary>
        public static string GetAppDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// The value as a number (invariant culture); 0 when it is none.
        /// </summary>
        public static double ObjectToDouble(object value)
        {
            double result;
            if (value != null && double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return 0;
        }

        /// <summary>
        /// The value as an integer (invariant culture); 0 when it is none.
        /// </summary>
        public static int ObjectToInt(object value)
        {
            int result;
            if (value != null && int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return 0;
        }

        /// <summary>
        /// The rectangle with position and size scaled by zoom.
        /// </summary>
        public static Rect ZoomRect(Rect rect, double zoom)
        {
            if (rect.IsEmpty)
            {
                return rect;
            }
            return new Rect(rect.Left * zoom, rect.Top * zoom, rect.Width * zoom, rect.Height * zoom);
        }

        /// <summary>
        /// The station name as it appears in direct web links: lower case, accents removed,
        /// letters and digits kept, every other run of characters turned into one '-'.
        /// </summary>
        public static string normalizeStationName4DirectLinks(string stationName)
        {
            if (string.IsNullOrEmpty(stationName))
            {
                return string.Empty;
            }

            string decomposed = stationName.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
            StringBuilder link = new StringBuilder(decomposed.Length);
            bool pendingDash = false;
            foreach (char c in decomposed)
            {
                UnicodeCategory category = CharUnicodeInfo.GetUnicodeCategory(c);
                if (category == UnicodeCategory.NonSpacingMark)
                {
                    continue;
                }
                if (char.IsLetterOrDigit(c))
                {
                    if (pendingDash && link.Length > 0)
                    {
                        link.Append('-');
                    }
                    pendingDash = false;
                    link.Append(c);
                }
                else
                {
                    pendingDash = true;
                }
            }
            return link.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
