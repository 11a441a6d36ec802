namespace ManagedInterfaces
{
    /// <summary>
    /// The main window's tab buttons. All values are distinct (one tab icon state per value).
    /// </summary>
    public enum ETabButtonsSelection
    {
        ButtonSelectionUndefined = 0,
        NoSelection,
        Mobile,
        TormeraOne,
        EBookReader,
        PlaylistTab,
        Dumpster,
        Wishlist
    }
}
