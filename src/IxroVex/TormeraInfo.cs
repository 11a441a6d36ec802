namespace IxroVex
{
    /// <summary>
    /// Info about the running instance of the engine client, useful to pass on to V2 engines
    /// </summary>
    public class TormeraInfo
    {
        public static TormeraInfo Instance { get; private set; }

        static TormeraInfo()
        {
            // Created once, when the type is first used. The private constructor prevents any
            // other instance.
            Instance = new TormeraInfo();
        }

        private TormeraInfo()
        {
        }

        public string AppVersion { get; set; }
        public string Language { get; set; }
        public string AnonymousLoginUsername { get; set; }
        public string JabberId { get; set; }
    }
}
