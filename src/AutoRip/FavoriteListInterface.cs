namespace AutoRip
{
    // older favourites model
    public interface FavoriteListInterface
    {
        string Name { get; }
    }
}
