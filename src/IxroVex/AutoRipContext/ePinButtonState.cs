/*
 * Two pin states of a button, with explicit values zero and one.
 */
namespace IxroVex.AutoRipContext
{
    public enum ePinButtonState
    {
        not_pinned = 0,
        pinned = 1
    }
}
