namespace jData
{
    /// <summary>
    /// A header line of a list.
    /// </summary>
    public class Static
    {
        /// <summary>
        /// This class is not a Navigable, so a header line carries no Target.
        /// </summary>
        public string Text;
    }
}
