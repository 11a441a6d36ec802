/*
 * Playlist enums: PlaylistItemTypes has no members, and the other two have one each.
 */
namespace MOP
{
    public enum PlaylistItemTypes
    {
    }

    public enum PlaylistSort
    {
        SortByTimeDesc
    }

    public enum DropTypes
    {
        AddCopy
    }
}
