/*
 * The two station counts, total and filtered, that ResultSet also carries.
 */
namespace jData
{
    public class StationsCount
    {
        public int TotalStationsCount;
        public int FilterStationsCount;
    }
}
