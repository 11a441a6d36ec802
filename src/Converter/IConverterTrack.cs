namespace Converter
{
    /// <summary>
    /// A track handed to the media converter (no member is used by the library).
    /// </summary>
    public interface IConverterTrack
    {
    }
}
