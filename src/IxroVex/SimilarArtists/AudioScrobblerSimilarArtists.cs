/*
 * Fetches the artists similar to a given artist as plain text from the Audioscrobbler web service
 * and turns each line into a SimilarArtistsServer entry. Any failure while fetching gives an empty
 * string and therefore an empty list.
 */
using System;
using System.Net;
using System.IO;
using ManagedInterfaces;
using System.Collections.Generic;
using System.Text;

namespace IxroVex.SimilarArtists
{
public class AudioScrobblerSimilarArtists : SimilarArtistsRetrieverInterface
{
	private readonly string baseUrl = "http://ws.audioscrobbler.com/2.0/artist/";

	public AudioScrobblerSimilarArtists()
	{
	}

	private string GetResponse(WebRequest request)
	{
		string responseMessage = string.Empty;
		HttpWebResponse response = null;
		StreamReader sr = null;
		try
		{
			response = request.GetResponse() as HttpWebResponse;
			sr = new StreamReader(response.GetResponseStream());
			responseMessage = sr.ReadToEnd();
		}
		catch (System.Exception e)
		{
			e.ToString();
		}
		finally
		{
			if (response != null)
			{
				response.Close();
			}
			if (sr != null)
			{
				sr.Close();
			}
		}
		return responseMessage;
	}

	private string BuildUrl(string artist)
	{
		StringBuilder sb = new StringBuilder(baseUrl);
		// Escaping turns "A B" into "A%20B". A null artist adds nothing, which gives
		// ".../artist//similar.txt".
		sb.Append(artist == null ? null : Uri.EscapeDataString(artist));
		sb.Append("/similar.txt");

		return sb.ToString();
	}

	protected string Get(string url)
	{
		try
		{
			WebRequest request = WebRequest.Create(url);
			return GetResponse(request);
		}
		catch (WebException ex)
		{
			ex.ToString();
		}

		return string.Empty;
	}

	public List<SimilarArtistInterface> Retrieve(string artist)
	{
		List<SimilarArtistInterface> similarArtists = new List<SimilarArtistInterface>();
		string url = BuildUrl(artist);
		string response = Get(url);

		// Each line is score,field,name. The score is read with the invariant culture, the second
		// field is skipped, and the name is joined again from the remaining fields. For example,
		// "87.5,x,Earth, Wind" gives the name "Earth, Wind" with score 87.5. Lines with fewer than
		// three fields, including empty ones, are skipped.
		foreach (string line in response.Split('\n'))
		{
			String[] parts = line.Split(',');
			if (parts.Length > 2)
			{
				SimilarArtistsServer artistDescr = new SimilarArtistsServer(String.Join(",", parts, 2, parts.Length - 2),
					Convert.ToSingle(parts[0], System.Globalization.CultureInfo.InvariantCulture));
				similarArtists.Add(artistDescr);
			}
		}
		return similarArtists;
	}
}
}
