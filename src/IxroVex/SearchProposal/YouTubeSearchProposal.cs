/*
 * Gets search suggestions for the text through YouTubeRequest and parses them with
 * YouTubeParseResponse; it returns null rather than an empty list when the response is null or
 * empty.
 */
using System.Collections.Generic;

namespace IxroVex.SearchProposal
{
    public class YouTubeSearchProposal
    {
        public List<string> GetResults(string text)
        {
            YouTubeRequest request = new YouTubeRequest();
            string response = request.GetResponse(text);

            if (!string.IsNullOrEmpty(response))
            {
                YouTubeParseResponse parser = new YouTubeParseResponse();
                return parser.Parse(response);
            }

            return null;
        }
    }
}
