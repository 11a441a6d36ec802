namespace ManagedInterfaces
{
    /// <summary>
    /// Persisted Music TV settings.
    /// </summary>
    public interface IMusicTelevisionConfig
    {
        /// <summary>Folder of the Music TV files; null when there is none.</summary>
        string MusicTelevisionUserFolderPath { get; }
        string BaseURLIdentifier { get; }
        string BaseURLonCDN { get; }
        int FirstTimeTop5Added { get; set; }
        /// <summary>Date of the last channel list update, "yyyy.MM.dd".</summary>
        string LastUpdate { get; set; }
        int MyFileVersion { get; set; }
        string CurrentCountry { get; }
        /// <summary>Channel list URL, a format string with {0} for the country suffix.</summary>
        string UpdateURL { get; }
        string VersionURL { get; }
        /// <summary>Days between channel list updates.</summary>
        int UpdateDelay { get; }
    }
}
