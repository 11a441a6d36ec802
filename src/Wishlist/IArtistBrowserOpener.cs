namespace Wishlist
{
    /// <summary>
    /// Opens the artist browser for the wish list (no member is used by the library).
    /// </summary>
    public interface IArtistBrowserOpener
    {
    }
}
