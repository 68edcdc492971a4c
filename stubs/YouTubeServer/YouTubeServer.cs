// Stand-in for YouTube's servers (www.googleapis.com, www.youtube.com and i.ytimg.com), which these machines
// can't reach. It is an HTTP proxy on 127.0.0.1: it takes each CONNECT, speaks TLS itself with a self-signed
// certificate for those hosts, which it trusts in the current user's Root store while it runs, and answers one
// GET from the videos in its data file (videos.json) in the shapes that src/YouTubeAPI.cs reads.
// A caller points the library at it with WebRequest.DefaultWebProxy = new WebProxy(server.Address).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

/// <summary>
/// Accept loops until Dispose stops the listener, which makes AcceptTcpClientAsync throw, and hands
/// each connection to Serve on a task of its own. Serve reads the CONNECT head, answers it, then
/// reads one request head inside TLS and writes back whatever Answer returns. Answer routes on host
/// plus path and finds the video from the v query or, for i.ytimg.com, from the path's third
/// segment. Any googleapis path without a key gets a 400 before routing, and Dispose takes the
/// certificate out of the store again.
/// </summary>
public class YouTubeServer : IDisposable
{
    static readonly string[] Orders = { "date", "rating", "relevance", "title", "viewCount" };
    static readonly string[] ThumbnailFiles = { "default.jpg", "mqdefault.jpg", "hqdefault.jpg" };
    static readonly Dictionary<string, int> Itags = new Dictionary<string, int> { { "hd720", 22 }, { "medium", 18 }, { "small", 36 } };
    static readonly JsonSerializerOptions ApiJson = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    readonly Video[] videos;
    readonly byte[] thumbnail;
    readonly X509Certificate2 certificate;
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

    public Uri Address { get; }

    public YouTubeServer(string videosPath)
    {
        videos = JsonSerializer.Deserialize<Video[]>(File.ReadAllText(videosPath), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        thumbnail = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(videosPath), "blank.jpg"));

        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("www.googleapis.com");
        names.AddDnsName("www.youtube.com");
        names.AddDnsName("i.ytimg.com");
        var request = new CertificateRequest("CN=YouTube servers stand-in", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(names.Build());
        using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
        {
            certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        }
        ChangeRoot(store => store.Add(X509CertificateLoader.LoadCertificate(certificate.RawData)));

        listener.Start();
        Address = new Uri("http://" + listener.LocalEndpoint);
        Task.Run(Accept);
    }

    public void Dispose()
    {
        listener.Stop();
        ChangeRoot(store => store.Remove(certificate));
    }

    static void ChangeRoot(Action<X509Store> change)
    {
        using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            store.Open(OpenFlags.ReadWrite);
            change(store);
        }
    }

    async Task Accept()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return; // stopped
            }
            _ = Task.Run(() => Serve(client));
        }
    }

    void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream tunnel = client.GetStream())
        {
            string host = ReadHead(tunnel).Split(' ', ':')[1]; // CONNECT host:443 HTTP/1.1
            tunnel.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
            using (var tls = new SslStream(tunnel))
            {
                tls.AuthenticateAsServer(certificate);
                (int status, string type, byte[] body) = Answer(new Uri("https://" + host + ReadHead(tls).Split(' ')[1]));
                string reason = status == 200 ? "OK" : status == 400 ? "Bad Request" : "Not Found";
                tls.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                tls.Write(body);
            }
        }
    }

    static string ReadHead(Stream stream)
    {
        var head = new StringBuilder();
        int b;
        while (!head.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0)
        {
            head.Append((char)b);
        }
        return head.ToString();
    }

    (int, string, byte[]) Answer(Uri uri)
    {
        NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
        string path = uri.Host + uri.AbsolutePath;
        string[] segments = uri.AbsolutePath.Split('/'); // i.ytimg.com: "", "vi", id, file
        Video video = videos.FirstOrDefault(v => v.Id == (uri.Host == "i.ytimg.com" && segments.Length == 4 ? segments[2] : query["v"]));

        if (path.StartsWith("www.googleapis.com/youtube/v3/") && string.IsNullOrEmpty(query["key"]))
        {
            return ApiError("The request is missing a valid API key.");
        }
        switch (path)
        {
            case "www.googleapis.com/youtube/v3/search":
                // An absent maxResults, which the real Data API takes as 5, makes int.Parse throw
                // here. An absent order, which the real API takes as relevance, is answered as
                // invalid, and the real API's videoCount order is missing from Orders.
                int maxResults = int.Parse(query["maxResults"]);
                if (maxResults > 50)
                {
                    return ApiError("Invalid value for maxResults: it must be at most 50.");
                }
                if (!Orders.Contains(query["order"]))
                {
                    return ApiError("Invalid value for order: " + query["order"]);
                }
                return Json(Search(query["q"] ?? string.Empty, maxResults, query["order"], query["relevanceLanguage"]));
            case "www.googleapis.com/youtube/v3/videos":
                return Json(Details(query["id"].Split(',')));
            case "www.youtube.com/watch":
                if (video != null)
                {
                    return (200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(WatchPage(video)));
                }
                break;
            case "www.youtube.com/api/timedtext":
                if (video != null && video.Captions.ContainsKey(query["lang"] ?? string.Empty))
                {
                    return (200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(Transcript(video.Captions[query["lang"]])));
                }
                break;
        }
        if (video != null && uri.Host == "i.ytimg.com" && segments[1] == "vi" && ThumbnailFiles.Contains(segments[3]))
        {
            // Every thumbnail file gets the same bytes, whereas YouTube serves default.jpg at 120
            // x 90, mqdefault.jpg at 320 x 180 and hqdefault.jpg at 480 x 360, the sizes the
            // search answer lists.
            return (200, "image/jpeg", thumbnail);
        }
        return (404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Not Found"));
    }

    static (int, string, byte[]) Json(object answer, int status = 200)
    {
        return (status, "application/json; charset=UTF-8", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer, ApiJson)));
    }

    static (int, string, byte[]) ApiError(string message)
    {
        return Json(new { error = new { code = 400, message } }, 400);
    }

    object Search(string q, int maxResults, string order, string language)
    {
        string[] words = q.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Unlike YouTube's search, a video matches only if every word occurs, ignoring case, in
        // its title and description joined by a space, and no match is ranked by how well it fits.
        IEnumerable<Video> found = videos.Where(v => words.All(w => (v.Title + " " + v.Description).Contains(w, StringComparison.OrdinalIgnoreCase)));
        found = order switch
        {
            "date" => found.OrderByDescending(v => v.PublishedAt, StringComparer.Ordinal),
            "rating" => found.OrderByDescending(v => v.LikeCount),
            "title" => found.OrderBy(v => v.Title, StringComparer.OrdinalIgnoreCase),
            "viewCount" => found.OrderByDescending(v => v.ViewCount),
            _ => found.OrderBy(v => v.Language != language), // relevance: the relevance language first, then the file's order
        };
        Video[] matches = found.ToArray();
        Video[] page = matches.Take(maxResults).ToArray();
        return new
        {
            kind = "youtube#searchListResponse",
            pageInfo = new { totalResults = matches.Length, resultsPerPage = page.Length },
            items = page.Select(v => new
            {
                id = new { kind = "youtube#video", videoId = v.Id },
                snippet = new
                {
                    publishedAt = v.PublishedAt,
                    channelId = "UC" + Hash(v.ChannelTitle).Substring(0, 22),
                    title = WebUtility.HtmlEncode(v.Title),
                    description = WebUtility.HtmlEncode(v.Description),
                    thumbnails = new
                    {
                        @default = new { url = Thumbnail(v, 0), width = 120, height = 90 },
                        medium = new { url = Thumbnail(v, 1), width = 320, height = 180 },
                        high = new { url = Thumbnail(v, 2), width = 480, height = 360 },
                    },
                    channelTitle = v.ChannelTitle,
                    liveBroadcastContent = "none",
                },
            }),
        };
    }

    static string Thumbnail(Video v, int size)
    {
        return "https://i.ytimg.com/vi/" + v.Id + "/" + ThumbnailFiles[size];
    }

    object Details(string[] ids)
    {
        Video[] found = ids.Select(id => videos.FirstOrDefault(v => v.Id == id)).Where(v => v != null).ToArray();
        return new
        {
            kind = "youtube#videoListResponse",
            pageInfo = new { totalResults = found.Length, resultsPerPage = found.Length },
            items = found.Select(v => new
            {
                id = v.Id,
                contentDetails = new
                {
                    duration = v.Duration,
                    dimension = "2d",
                    definition = v.Qualities.Contains("hd720") ? "hd" : "sd",
                    caption = v.Captions.Count > 0 ? "true" : "false",
                },
            }),
        };
    }

    // The player's arguments, with '&' written as \u0026 as the page's JSON has it.
    static string WatchPage(Video v)
    {
        long expire = DateTimeOffset.UtcNow.AddHours(6).ToUnixTimeSeconds();
        var args = new Dictionary<string, string>
        {
            ["video_id"] = v.Id,
            ["title"] = v.Title,
            ["url_encoded_fmt_stream_map"] = string.Join(",", v.Qualities.Select(quality => Stream(v, quality, expire))),
        };
        if (v.Captions.Count > 0)
        {
            args["caption_tracks"] = string.Join(",", v.Captions.Keys.Select(lang => "lc=" + lang + "&v=." + lang
                + "&u=" + Uri.EscapeDataString("https://www.youtube.com/api/timedtext?hl=en_US&v=" + v.Id + "&lang=" + lang)));
        }
        return "<!DOCTYPE html><html><body><div id=\"player\"></div><script>var ytplayer = ytplayer || {};ytplayer.config = "
            + JsonSerializer.Serialize(new { args }) + ";</script></body></html>";
    }

    static string Stream(Video v, string quality, long expire)
    {
        int itag = Itags[quality];
        string signature = Hash(v.Id + "." + itag + "." + expire);
        string url = "https://r1---sn-" + signature.Substring(0, 8) + ".googlevideo.com/videoplayback?id=" + v.Id
            + "&itag=" + itag + "&expire=" + expire + "&signature=" + signature;
        return "itag=" + itag + "&quality=" + quality + "&type=" + Uri.EscapeDataString(itag == 36 ? "video/3gpp" : "video/mp4") + "&url=" + Uri.EscapeDataString(url);
    }

    static string Transcript(Caption[] captions)
    {
        return "<?xml version=\"1.0\" encoding=\"utf-8\" ?><transcript>"
            + string.Concat(captions.Select(c => FormattableString.Invariant($"<text start=\"{c.Start}\" dur=\"{c.Duration}\">")
                + SecurityElement.Escape(WebUtility.HtmlEncode(c.Text)) + "</text>"))
            + "</transcript>";
    }

    static string Hash(string text)
    {
        return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }

    record Video(string Id, string Title, string Description, string ChannelTitle, string PublishedAt, string Language,
        long ViewCount, long LikeCount, string Duration, string[] Qualities, Dictionary<string, Caption[]> Captions);

    record Caption(decimal Start, decimal Duration, string Text);
}
