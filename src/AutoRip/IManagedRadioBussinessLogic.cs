/*
 * Gathers the calls made into the host: upload of cut statistics, favourite marks of mini-player
 * stations, licence and negative-filter checks, social radio control, the stop-all dialog, rip
 * counts, playback notifications, track-name parsing, the licence-change notice, stream ids with
 * history, reporter start and stop, observer bitrates and wake-up times.
 */
using System;
using System.Collections.Generic;

namespace AutoRip
{
    /// <summary>
    /// The host's radio engine and dialogs, set through RTBusinessLogic.ManagedRadioBussinessLogic.
    /// </summary>
    public interface IManagedRadioBussinessLogic
    {
        void UploadCutStatistics();
        void UpdateMiniPlayStationsFavState(List<int> streamIds, bool isFavorite);
        void ClearMiniPlayStationsFavState();

        bool CheckGemaAutoRip();
        bool CheckGemaWishHunting(eColorLicense colorLicense);
        bool CheckNegativeFilter(string artist, string title);

        bool StartSocialRadios();
        void StopSocialRadios();
        void StopSocialRadioTrack(int id);

        eStopAutomaticDialogReturnCode ShowStopAllDialog(int automaticRunningCount);

        int GetRadioRipCount();
        int GetNumberOfActiveAutoRipsFromPPQ();

        void OnPlayStarted(int streamId);
        void OnPlayStopped(int streamId);
        void OnPlayPause();

        /// <summary>
        /// Artist and title come back through out parameters; the bool result carries the parse
        /// outcome.
        /// </summary>
        bool ParseTrackname(string trackName, out string artist, out string title);

        void OnLicenseChanged();

        // stream ids that have a song history; never null
        List<int> GetServerListWithHistory();

        void StartReporter();
        void StopReporter();

        /// <summary>
        /// The four bounds follow the order of the IRadioStationsRestrictionsDataModel properties.
        /// </summary>
        void UpdateWishObserverBitrates(int minMp3, int maxMp3, int minAac, int maxAac, bool aacEnabled);

        void AddWakeupTime(DateTime time);
        void RemoveWakeupTime(DateTime time);
    }
}
