namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Kind of a radio view. The numbers are stored in synced pinned categories
    /// (BreadcrumbItem.TypeNumber): never renumber. normal and pinned both mean
    /// "ordinary context navigation".
    /// </summary>
    public enum eRadioViewNavigationType
    {
        normal = 0,
        pinned = 0,
        main = 1,
        artist = 2,
        genre = 3,
        country = 4,
        local = 5,
        search = 6,
        favorite = 7,
        favoritelist_manager = 8,
        recording = 9,
        wishhunting = 10,
        wishlist = 11,
        lru = 12
    }
}
