namespace jData
{
    /// <summary>
    /// An entry that leads to another view; Target is its context.
    /// </summary>
    public class Navigable
    {
        /// <summary>
        /// Null when unset; Artist, Country, Genre and Label all inherit it.
        /// </summary>
        public string Target;
    }
}
