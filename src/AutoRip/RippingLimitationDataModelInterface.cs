/*
 * Data model of the ripping limitations, refreshed only through Update.
 */
namespace AutoRip
{
    public interface RippingLimitationDataModelInterface
    {
        void Update();
    }
}
