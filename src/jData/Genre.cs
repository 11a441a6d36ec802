/*
 * A navigable genre entry with name, count and logo, plus country code and country name fields.
 */
namespace jData
{
    public class Genre : Navigable
    {
        public string Name;
        public int Count;
        public string CountryCode;
        public string CountryName;
        public string Logo;
        public int W;
        public int H;
    }
}
