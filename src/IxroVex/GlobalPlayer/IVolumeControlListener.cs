namespace GlobalPlayer
{
    /// <summary>
    /// gets the volume settings of the global player
    /// </summary>
    public interface IVolumeControlListener
    {
        void setMuted(bool muted);

        void setVolume(int percent);
    }
}
