// Stand-in for the geo-IP service (http://geoip.example/): looks the caller's address up in the table of
// data/geoip.txt and answers its location as the service does, a JSON array of one location (empty when the
// address is in no network of the table), with the country name in the language asked for (English otherwise).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using fastJSON;
using jData;

namespace StandInServers
{
    public class GeoIpServer
    {
        public const string Host = "geoip.example";

        private class Network
        {
            public byte[] Address;
            public int PrefixLength;
            public Location Location;
            public Dictionary<string, string> Names = new Dictionary<string, string>();
        }

        private readonly List<Network> networks = new List<Network>();

        // Tab-separated lines: network (address/prefix length), country code, latitude, longitude, lang=name;...
        public GeoIpServer(string dataFile)
        {
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] fields = line.Split('\t');
                if (fields.Length == 5 && !line.StartsWith("#"))
                {
                    string[] network = fields[0].Split('/');
                    var entry = new Network { Address = IPAddress.Parse(network[0]).GetAddressBytes(), PrefixLength = int.Parse(network[1]) };
                    entry.Location = new Location { country_code = fields[1], latitude = fields[2], longitude = fields[3] };
                    foreach (string name in fields[4].Split(';'))
                    {
                        entry.Names[name.Split('=')[0]] = name.Split('=')[1];
                    }
                    networks.Add(entry);
                }
            }
        }

        public Response Handle(Request request)
        {
            string lang = HttpUtility.ParseQueryString(request.Url.Query)["lang"];
            var found = new List<Location>();
            Network network = networks.Find(n => Contains(n, request.RemoteAddress.GetAddressBytes()));
            if (network != null)
            {
                string name;
                found.Add(new Location
                {
                    country_name = network.Names.TryGetValue(lang ?? "en", out name) ? name : network.Names["en"],
                    country_code = network.Location.country_code,
                    latitude = network.Location.latitude,
                    longitude = network.Location.longitude
                });
            }
            return Response.Text(200, JSON.Instance.ToJSON(found, false));
        }

        private static bool Contains(Network network, byte[] address)
        {
            if (address.Length != network.Address.Length)
            {
                return false;
            }
            for (int bit = 0; bit < network.PrefixLength; bit++)
            {
                int mask = 0x80 >> (bit % 8);
                if ((address[bit / 8] & mask) != (network.Address[bit / 8] & mask))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
