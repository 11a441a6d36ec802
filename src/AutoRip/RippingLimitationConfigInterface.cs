using System.Collections.Generic;

namespace AutoRip
{
    /// <summary>
    /// Persisted settings of one ripping limitation (stations or bandwidth).
    /// </summary>
    public interface RippingLimitationConfigInterface
    {
        List<int> LimitValues { get; }
        int MinLimit { get; }
        int MaxLimit { get; }
        int Limit { get; set; }
        bool IsSelected { get; set; }
        bool IsAllowed { get; }
    }
}
