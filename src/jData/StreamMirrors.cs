/*
 * Mirrors starts as null, unlike ResultSet.Data, which starts as an empty list.
 */
using System.Collections.Generic;

namespace jData
{
    public class StreamMirrors
    {
        public List<string> Mirrors;
    }
}
