/*
 * Declares three parse methods, each taking one untyped object and returning an untyped result.
 */
namespace IxroVex.AutoRipContext
{
    // implemented by AutoRipServerListParser
    public interface IAutoRipDataParser
    {
        object Parse(object jsn);
        object ParseStationsCount(object jsn);
        object ParseStreamMirrors(object jsn);
    }
}
