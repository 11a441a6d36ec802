/*
 * A named artist entry of a view; as a Navigable it carries its Target context.
 */
namespace jData
{
    public class Artist : Navigable
    {
        public string Name;
        public int Count;
    }
}
