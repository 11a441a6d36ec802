/*
 * One limitation: its current limit, allowed and selected flags, and Update.
 */
namespace AutoRip
{
    public interface RippingLimitationInterface
    {
        int CurrentLimit { get; }
        bool IsAllowed { get; }
        bool IsSelected { get; set; }
        void Update();
    }
}
