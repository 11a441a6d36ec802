/*
 * Design-time data model that presets a placeholder main artist name.
 */
namespace NewArtistBrowser
{
    internal class DesignTimeArtistBrowserUserControlDataModel : ArtistBrowserUserControlDataModel
    {
        public DesignTimeArtistBrowserUserControlDataModel()
        {
            MainArtistName = "MainArtist";
        }
    }
}
