/*
 * Read-only view of a favourite station: its Id and sortIndex.
 */
namespace AutoRip
{
    // older favourites model
    public interface FavoriteStationInterface
    {
        string Id { get; }
        int sortIndex { get; }
    }
}
