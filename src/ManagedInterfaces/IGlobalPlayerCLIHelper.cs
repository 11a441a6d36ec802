using System.Windows;

namespace ManagedInterfaces
{
    /// <summary>
    /// The host's native player, for Music TV.
    /// </summary>
    public interface IGlobalPlayerCLIHelper
    {
        bool PlayTV(string url, bool isFlash, string name, Int32Rect? cropRect);
        /// <summary>Starts testing a channel URL; the result is polled with IsTestDone.</summary>
        bool TestTV(string url);
        /// <summary>True once the tested channel plays; isWmv then tells a WMV stream from a Flash one.</summary>
        bool IsTestDone(out bool isWmv);
        void CancelTest();
    }
}
