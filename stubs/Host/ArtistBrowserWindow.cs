// Native host stand-in: the screen the host places the artist browser in. Where WPF is present it shows the
// control in a plain window and hands it its data provider; under mono (no WPF) it logs that it cannot.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using BelsaTra.Utils;
using NewArtistBrowser;

namespace IxroVexHost
{
    public static class ArtistBrowserWindow
    {
        // Called on the main thread, which runs the Dispatcher.
        public static void Show()
        {
            try
            {
                ShowWindow();
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "Host: the artist browser needs WPF, not shown (" + ex.Message + ")");
            }
        }

        // A method of its own: the WPF types load when it is compiled, so a missing WPF fails the call to it.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowWindow()
        {
            var browser = new ArtistBrowserUserControl();
            browser.setArtistsDataProvider(new ArtistsDataProvider());
            new Window { Title = "Artist browser", Content = browser, Width = 800, Height = 600 }.Show();
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: artist browser shown");
        }
    }
}
