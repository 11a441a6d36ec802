// Stand-in for the remote HTTP servers the library talks to (session server, view servers, ...).
// One small HTTP/1.1 server on a loopback port. The program reaches it as its HTTP proxy, so requests
// carry absolute URLs and are routed here by Host header and path to the stand-in of that host. An https
// URL arrives as a CONNECT: the stand-in answers for that host itself and ends TLS with a certificate it
// makes at start, which only the host stand-in and the tests trust.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Mono.Security.X509;

namespace StandInServers
{
    public class Request
    {
        public string Method;
        public Uri Url;
        public NameValueCollection Headers = new NameValueCollection();
        public IPAddress RemoteAddress;
        public byte[] Body = new byte[0];

        public string BodyText
        {
            get { return Encoding.UTF8.GetString(Body); }
        }

        public bool IsSigned
        {
            get { return Headers["X-AID-Timestamp"] != null && Headers["X-AID-UID"] != null && (Headers["Authorization"] ?? "").StartsWith("AAI "); }
        }
    }

    public class Response
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public NameValueCollection Headers = new NameValueCollection();
        public byte[] Body = new byte[0];
        // An endless body instead of Body: written after the head until the client goes away.
        public Action<Stream> Writer;

        public static Response Text(int status, string text)
        {
            return new Response { Status = status, Body = Encoding.UTF8.GetBytes(text) };
        }
    }

    public delegate Response RequestHandler(Request request);

    public class StandInServer
    {
        public static readonly X509Certificate2 Certificate = CreateCertificate();

        private readonly TcpListener listener;
        private readonly Dictionary<string, RequestHandler> hosts = new Dictionary<string, RequestHandler>(StringComparer.OrdinalIgnoreCase);
        private Thread acceptThread;

        public StandInServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public string ProxyUrl
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public void AddHost(string host, RequestHandler handler)
        {
            hosts[host] = handler;
        }

        public void Start()
        {
            listener.Start();
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "StandInServer" };
            acceptThread.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start(); // a thread each: stand-ins may take their time
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    Request request = ReadRequest(stream, "http");
                    if (request != null && request.Method == "CONNECT")
                    {
                        stream = Tunnel(stream);
                        request = ReadRequest(stream, "https");
                    }
                    if (request == null)
                    {
                        return;
                    }
                    request.RemoteAddress = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
                    Response response = Dispatch(request);
                    WriteResponse(stream, response);
                }
                catch (IOException)
                {
                }
                catch (AuthenticationException)
                {
                }
            }
        }

        // Self-signed, made with Mono.Security: mono cannot create a certificate with the framework's classes.
        // A 1024-bit key: mono makes a 2048-bit one in seconds.
        private static X509Certificate2 CreateCertificate()
        {
            RSACryptoServiceProvider key;
            RSAParameters parameters;
            do
            {
                // mono's TLS (btls) fails to load a key from the PKCS#12 when a parameter starts with a zero byte
                key = new RSACryptoServiceProvider(1024);
                parameters = key.ExportParameters(true);
            }
            while (new[] { parameters.Modulus, parameters.D, parameters.P, parameters.Q, parameters.DP, parameters.DQ, parameters.InverseQ }.Any(b => b[0] == 0));
            var builder = new X509CertificateBuilder(3)
            {
                SerialNumber = Guid.NewGuid().ToByteArray(),
                IssuerName = "CN=IxroVex stand-in servers",
                SubjectName = "CN=IxroVex stand-in servers",
                NotBefore = DateTime.UtcNow.AddDays(-1),
                NotAfter = DateTime.UtcNow.AddYears(1),
                SubjectPublicKey = key,
                Hash = "SHA256"
            };
            var pkcs12 = new PKCS12 { Password = "stand-in" };
            pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(key)));
            pkcs12.AddPkcs8ShroudedKeyBag(key);
            return new X509Certificate2(pkcs12.GetBytes(), "stand-in");
        }

        private static Stream Tunnel(Stream stream)
        {
            byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
            stream.Write(established, 0, established.Length);
            var tls = new SslStream(stream);
            tls.AuthenticateAsServer(Certificate);
            return tls;
        }

        private Response Dispatch(Request request)
        {
            RequestHandler handler;
            if (!hosts.TryGetValue(request.Url.Host, out handler))
            {
                return Response.Text(502, "{\"description\":\"unknown host " + request.Url.Host + "\"}");
            }
            try
            {
                return handler(request) ?? Response.Text(404, "{\"description\":\"not found\"}");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("stand-in {0} {1}: {2}", request.Method, request.Url, ex);
                return Response.Text(500, "{\"description\":\"internal error\"}");
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return b < 0 && line.Length == 0 ? null : line.ToString();
        }

        private static Request ReadRequest(Stream stream, string scheme)
        {
            string requestLine = ReadLine(stream);
            if (string.IsNullOrEmpty(requestLine))
            {
                return null;
            }
            string[] parts = requestLine.Split(' ');
            var request = new Request { Method = parts[0] };
            string line;
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                request.Headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
            string target = request.Method == "CONNECT" ? "https://" + parts[1] + "/" : parts[1];
            request.Url = target.StartsWith("/") ? new Uri(scheme + "://" + request.Headers["Host"] + target) : new Uri(target);
            int length;
            if (int.TryParse(request.Headers["Content-Length"], out length) && length > 0)
            {
                request.Body = new byte[length];
                int read = 0;
                while (read < length)
                {
                    int n = stream.Read(request.Body, read, length - read);
                    if (n <= 0)
                    {
                        break;
                    }
                    read += n;
                }
            }
            return request;
        }

        private static void WriteResponse(Stream stream, Response response)
        {
            // every connection ends with its answer; behind a proxy (also in a CONNECT tunnel) mono reads that from
            // Proxy-Connection, and without it sends its next request on the closed connection
            string head = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\n{3}Connection: close\r\nProxy-Connection: close\r\n",
                response.Status, ((HttpStatusCode)response.Status).ToString(), response.ContentType, response.Writer != null ? "" : "Content-Length: " + response.Body.Length + "\r\n");
            foreach (string name in response.Headers)
            {
                head += name + ": " + response.Headers[name] + "\r\n";
            }
            head += "\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            if (response.Writer != null)
            {
                response.Writer(stream);
                return;
            }
            stream.Write(response.Body, 0, response.Body.Length);
            stream.Flush();
        }
    }
}
