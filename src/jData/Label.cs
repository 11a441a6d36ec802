namespace jData
{
    public class Label : Navigable
    {
        /// <summary>
        /// A Placeholder left at 0 makes this an ordinary label, not an insertion mark.
        /// </summary>
        public string Text;
        public string Logo;
        public int Placeholder; // 1 or more: marks where the client inserts its own entries
    }
}
