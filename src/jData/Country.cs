/*
 * A navigable country entry of a view; besides the country's name and code it carries genre name,
 * logo and size fields.
 */
namespace jData
{
    public class Country : Navigable
    {
        public string Name;
        public int Count;
        public string GenreName;
        public string CountryCode;
        public string GenreLogo;
        public int GenreWidth;
        public int GenreHeight;
    }
}
