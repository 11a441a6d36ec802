/*
 * A social-radio link described only by its Name and Url.
 */
namespace AutoRip
{
    public interface ISocialRadioLink
    {
        string Name { get; }
        string Url { get; }
    }
}
