// Stand-in for the vendor's web server apc.example, which DALSARA.Deployment.WebClient talks to
// (version check, credentials check, content download). It listens on 127.0.0.1 and is reached
// by the unchanged client through the setting http_proxy=http://127.0.0.1:PORT, so requests
// arrive with the client's absolute URLs. The credentials check is a licence check: this
// stand-in always answers "False".
//
//   mono ApcServer.exe --port 8080 --latest lkpr_installer=1.0.0.0 --latest lkpr_apc_data=1.0.0.0 --content DIR
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ApcStandIn
{
    public class ApcServer
    {
        private readonly TcpListener _listener;
        private readonly Dictionary<string, Version> _latestVersions = new Dictionary<string, Version>(StringComparer.OrdinalIgnoreCase);
        private readonly string _contentFolder;

        /// <param name="port">0 takes a free port</param>
        /// <param name="latestVersions">latest version of each file name, e.g. lkpr_installer=1.0.0.0</param>
        /// <param name="contentFolder">folder whose files content.aspx serves</param>
        public ApcServer(int port, IEnumerable<string> latestVersions, string contentFolder)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            foreach (string latest in latestVersions)
            {
                string[] parts = latest.Split('=');
                _latestVersions[parts[0]] = new Version(parts[1]);
            }
            _contentFolder = contentFolder;
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public static void Main(string[] args)
        {
            int port = 8080;
            var latest = new List<string>();
            string content = ".";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--latest": latest.Add(args[i + 1]); break;
                    case "--content": content = args[i + 1]; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            var server = new ApcServer(port, latest, content);
            server.Start();
            Console.WriteLine($"apc.example stand-in listening on 127.0.0.1:{server.Port}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    if (requestLine.Length < 2)
                        return;
                    // A proxied request carries the absolute URL, a direct one only the path.
                    var url = new Uri(new Uri("http://apc.example/"), requestLine[1]);
                    Answer(stream, url);
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        private void Answer(Stream stream, Uri url)
        {
            Dictionary<string, string> query = ParseQuery(url.Query);
            switch (url.AbsolutePath.ToLowerInvariant())
            {
                case "/version_check.aspx":
                    Respond(stream, "200 OK", Encoding.ASCII.GetBytes(IsUpToDate(query) ? "UP-TO-DATE" : "OUT-OF-DATE"));
                    break;
                case "/authenticate.aspx":
                    Respond(stream, "200 OK", Encoding.ASCII.GetBytes("False"));
                    break;
                case "/content.aspx":
                    query.TryGetValue("filename", out string fileName);
                    string path = Path.Combine(_contentFolder, Path.GetFileName(fileName ?? ""));
                    if (string.IsNullOrEmpty(fileName) || !File.Exists(path))
                        Respond(stream, "404 Not Found", Encoding.ASCII.GetBytes("not found"));
                    else
                        Respond(stream, "200 OK", File.ReadAllBytes(path));
                    break;
                default:
                    Respond(stream, "404 Not Found", Encoding.ASCII.GetBytes("not found"));
                    break;
            }
        }

        /// <summary>
        /// Up to date unless the version asked about is older than the latest one known for the file.
        /// </summary>
        private bool IsUpToDate(Dictionary<string, string> query)
        {
            query.TryGetValue("file_name", out string fileName);
            query.TryGetValue("version", out string version);
            if (fileName == null || !_latestVersions.TryGetValue(fileName, out Version latest))
                return true;
            return Version.TryParse(version, out Version asked) && asked >= latest;
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                values[Uri.UnescapeDataString(name)] = equals < 0 ? "" : Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
            return values;
        }

        private static void Respond(Stream stream, string status, byte[] body)
        {
            string head = $"HTTP/1.1 {status}\r\nContent-Type: application/octet-stream\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(body, 0, body.Length);
        }
    }
}
