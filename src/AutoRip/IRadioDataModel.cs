/*
 * Shares the active favourite list's name, synchronized favourite stations grouped by string key,
 * and the wish-hunting switch.
 */
using System.Collections.Generic;

namespace AutoRip
{
    public interface IRadioDataModel
    {
        string ActiveFavoriteListName { get; }
        Dictionary<string, IEnumerable<ManagedInterfaces.SynchronizedStation>> AllFavoriteStations { get; set; }
        bool IsWishHuntingActive { get; set; }
    }
}
