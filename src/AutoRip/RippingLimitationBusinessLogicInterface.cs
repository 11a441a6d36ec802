/*
 * Exposes the limitation data model and a call that updates the limits.
 */
namespace AutoRip
{
    public interface RippingLimitationBusinessLogicInterface
    {
        RippingLimitationDataModelInterface LimitationDataModel { get; }
        void UpdateLimits();
    }
}
