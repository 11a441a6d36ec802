// Stand-in for the Music TV servers: the channel-list server (mtv.example: the list's version XML and the
// per-country zip holding the channel XML), the logo CDN (mtv-cdn.example: a PNG per channel) and the TV
// stream hosts (tv-streams.example: the start of each channel's stream). Everything is computed from the
// channel list in data/mtv-channels.txt.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace StandInServers
{
    public class MusicTelevisionServer
    {
        public const string Host = "mtv.example";
        public const string CdnHost = "mtv-cdn.example";
        public const string StreamHost = "tv-streams.example";
        // logo URLs in the channel XML start with this; the client replaces it by its CDN address
        public const string LogoIdentifier = "http://cdn-id";

        private readonly string dataFile;

        public MusicTelevisionServer(string dataFile)
        {
            this.dataFile = dataFile;
        }

        private class Channel
        {
            public string[] Fields;
            public string Country { get { return Fields[0]; } }
            public string Name { get { return Fields[1]; } }
            public Uri Url { get { return new Uri(Fields[3]); } }
            public string Logo { get { return new string(Name.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '-').ToArray()) + ".png"; } }
        }

        // The list's version and its channels, read anew on each request (the file may change while running).
        private int ReadList(out List<Channel> channels)
        {
            int version = 0;
            channels = new List<Channel>();
            foreach (string line in File.ReadAllLines(dataFile))
            {
                if (line.StartsWith("version="))
                {
                    version = int.Parse(line.Substring(8));
                }
                else if (line.Length > 0 && !line.StartsWith("#"))
                {
                    channels.Add(new Channel { Fields = line.Split('|') });
                }
            }
            return version;
        }

        // /version.xml; /channelList.zip (every channel), /channelList_<country>.zip (that country's channels and those
        // of country 00, which are for every country)
        public Response Handle(Request request)
        {
            List<Channel> channels;
            int version = ReadList(out channels);
            string name = request.Url.AbsolutePath.TrimStart('/');
            if (name == "version.xml")
            {
                return Xml(new XElement("mtv", new XElement("version", version)));
            }
            if (!name.StartsWith("channelList") || !name.EndsWith(".zip"))
            {
                return null;
            }
            string country = name.Substring(11, name.Length - 15).TrimStart('_');
            List<Channel> selected = channels.Where(c => country.Length == 0 || c.Country.Equals(country, StringComparison.OrdinalIgnoreCase) || c.Country == "00").ToList();
            if (selected.Count == 0)
            {
                return Response.Text(404, "no channel list for " + country);
            }
            var list = new XElement("channelList", new XAttribute("version", version), selected.Select(c =>
            {
                string[] crop = (c.Fields[8].Length > 0 ? c.Fields[8] : "0,0,0,0").Split(',');
                return new XElement("channel", new XAttribute("name", c.Name), new XAttribute("genre", c.Fields[2]),
                    new XAttribute("channel_country", c.Country), new XAttribute("url", WebUtility.UrlEncode(c.Fields[3])),
                    new XAttribute("description", c.Fields[4]), new XAttribute("logoURL", LogoIdentifier + "/logos/" + c.Logo),
                    new XAttribute("weight", c.Fields[5]), new XAttribute("source_type", c.Fields[6]),
                    new XAttribute("NeedsScroll", c.Fields[8].Length > 0 ? 1 : 0), new XAttribute("XOffset", crop[0]),
                    new XAttribute("YOffset", crop[1]), new XAttribute("XVideoSize", crop[2]), new XAttribute("YVideoSize", crop[3]),
                    new XAttribute("XMinTotalSize", 0), new XAttribute("YMinTotalSize", 0));
            }));
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (Stream entry = archive.CreateEntry(Path.ChangeExtension(name, ".xml")).Open())
            {
                new XDocument(new XDeclaration("1.0", "utf-8", null), list).Save(entry);
            }
            return new Response { ContentType = "application/zip", Body = zip.ToArray() };
        }

        // /logos/<channel>.png: the channel's colour
        public Response HandleCdn(Request request)
        {
            List<Channel> channels;
            ReadList(out channels);
            Channel channel = channels.FirstOrDefault(c => request.Url.AbsolutePath == "/logos/" + c.Logo);
            if (channel == null)
            {
                return null;
            }
            var png = new MemoryStream();
            using (var logo = new Bitmap(64, 48))
            {
                using (Graphics graphics = Graphics.FromImage(logo))
                {
                    // The logo is a plain 64 by 48 image filled with the single colour that
                    // ColorTranslator.FromHtml reads from Fields[7], such as a colour name or
                    // #rrggbb, rather than a drawn channel logo as a CDN would serve.
                    graphics.Clear(ColorTranslator.FromHtml(channel.Fields[7]));
                }
                logo.Save(png, ImageFormat.Png);
            }
            return new Response { ContentType = "image/png", Body = png.ToArray() };
        }

        // a channel's stream: an ASX playlist (wmv) or the head of an FLV stream (flash)
        public Response HandleStream(Request request)
        {
            List<Channel> channels;
            ReadList(out channels);
            Channel channel = channels.FirstOrDefault(c => c.Url.AbsolutePath == request.Url.AbsolutePath);
            if (channel == null)
            {
                return null;
            }
            if (channel.Fields[6] == "wmv")
            {
                string asx = "<asx version=\"3.0\"><title>" + WebUtility.HtmlEncode(channel.Name) + "</title><entry><ref href=\"mms://"
                    + StreamHost + request.Url.AbsolutePath + "\"/></entry></asx>";
                return new Response { ContentType = "video/x-ms-asf", Body = Encoding.UTF8.GetBytes(asx) };
            }
            // The body ends after these nine FLV header bytes. A live FLV stream goes on with the
            // previous-tag-size field and the audio and video tags, so a player reading this gets
            // a valid start but no frames.
            return new Response { ContentType = "video/x-flv", Body = new byte[] { (byte)'F', (byte)'L', (byte)'V', 1, 5, 0, 0, 0, 9 } };
        }

        private static Response Xml(XElement root)
        {
            return new Response { ContentType = "text/xml; charset=utf-8", Body = Encoding.UTF8.GetBytes(new XDocument(root).ToString()) };
        }
    }
}
