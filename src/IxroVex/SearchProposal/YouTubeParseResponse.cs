/*
 * Extracts suggestion strings from a response made of arrays of three quoted strings, returning
 * the first string of each array in match order with its escape sequences undone.
 */
using System.Collections.Generic;
using jabber.protocol.iq;
using System.Text.RegularExpressions;



namespace IxroVex.SearchProposal
{
    class YouTubeParseResponse{
        private static string pattern = @"\[""(?<res>(?:[^""\\]|\\.)*)""\s*,\s*""([^""]*)""\s*,\s*""([^""]*)""\]";
        
        public List<string> Parse(string response)
        {
            var parsedResponse = new List<string>();
            for (var m = Regex.Match(response, pattern, RegexOptions.IgnoreCase); m.Success; m = m.NextMatch())
            {
                parsedResponse.Add(Regex.Unescape(m.Groups["res"].Value));
            }
            return parsedResponse;
        }
    }
}
