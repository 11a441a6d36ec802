namespace AutoRip
{
    // implemented by RadioFavoritesBusinessLogic; nothing is called through it
    public interface IRadioFavoritesBusinessLogic
    {
    }
}
