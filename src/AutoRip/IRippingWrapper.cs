namespace AutoRip
{
    /// <summary>
    /// One ripping or playing job of the host. After Stop the host reports RTBusinessLogic.OnRipperStopped.
    /// </summary>
    public interface IRippingWrapper
    {
        IRTListServerItem ServerItem { get; }

        // true until the stream really delivers data
        bool JustStarted { get; }

        // bytes received since the previous bandwidth check
        long DownloadedLastRefresh { get; }

        bool IsAutomatic { get; }
        bool IsManual { get; }
        bool IsWishHunting { get; }
        bool IsRecordingTimer { get; }

        // a track with a known name is being recorded
        bool HasValidTrack { get; }

        void StartManual(bool continuous);
        void StartWishHunting(string wishedTrack);
        void StartRecordingTimer();
        void StartAutomatic();
        void StartPlayOnly();

        void SetManual(bool continuous);
        void SetPlay(bool play);
        void SetRecordingTimer();

        // stop recording, keep playing
        void SwitchPlayOnly();

        void Stop(int stopCode);
    }
}
