/*
 * Read-only podcast settings: the podcast folder, a primary language, and a secondary language
 * with its on/off flag.
 */
namespace ManagedInterfaces
{
    /// <summary>
    /// Persisted podcast settings.
    /// </summary>
    public interface IPodcastConfig
    {
        string PodcastFolder { get; }
        bool IsSecondaryLanguageActive { get; }
        string PrimaryLanguage { get; }
        string SecondaryLanguage { get; }
    }
}
