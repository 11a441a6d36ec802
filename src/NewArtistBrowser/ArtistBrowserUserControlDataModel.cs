/*
 * Bindable data model for the artist browser that holds the main artist's name and whether it is
 * pinned.
 */
using ManagedInterfaces;

namespace NewArtistBrowser
{
    internal class ArtistBrowserUserControlDataModel : BindableObject
    {
        private bool isMainArtistPinned;
        private string mainArtistName;

        public bool IsMainArtistPinned
        {
            get
            {
                return isMainArtistPinned;
            }

            set
            {
                // Each setter passes its property name as a string literal, so renaming a property
                // means changing the literal too.
                SetAndNotify(ref isMainArtistPinned, value, "IsMainArtistPinned");
            }
        }

        public string MainArtistName
        {
            get
            {
                return mainArtistName;
            }

            set
            {
                SetAndNotify(ref mainArtistName, value, "MainArtistName");
            }
        }
    }
}
