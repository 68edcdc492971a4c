/*
 * Wraps YouTube access for a Unity program: a search against the YouTube Data API v3 fills static
 * arrays of titles, descriptions, video ids and thumbnail links, which GetAllThumbs then turns
 * into textures. Other static methods fetch a single thumbnail or a video's duration from the Data
 * API, or read a video's watch page to pull out stream URLs, the caption languages, or a caption
 * track rebuilt as SubRip (SRT) text or file. All parsing splits the raw JSON, HTML or XML on
 * quotes, commas and marker substrings, so results depend on the exact text layout the servers
 * return. Search must run before GetAllThumbs, because only Search fills the thumbnail list. Each
 * method sets the process-wide ServicePointManager certificate callback before it makes its
 * request with a new WebClient.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// Every member is static, so all callers share one set of search results and one language filter.
/// </summary>
public class YouTube
{
    /// <summary>
    /// Titles from the latest successful Search, in the order their title keys appear in the
    /// response. The array is null until a search succeeds, and an entry stays null when its value
    /// could not be rebuilt.
    /// </summary>
    public static string[] Titles;
    /// <summary>
    /// Values that follow each videoId key in the Search response, one per occurrence.
    /// </summary>
    public static string[] IDs;
    /// <summary>
    /// Thumbnail URLs from the Search response, keeping only those on i.ytimg.com whose text
    /// contains neither mqdefault.jpg nor hqdefault.jpg. GetAllThumbs downloads one texture per
    /// entry.
    /// </summary>
    public static string[] THLinks;
    /// <summary>
    /// Descriptions from the latest Search, rebuilt the same way as Titles. The four arrays are
    /// filled independently, so nothing in the code makes their lengths equal.
    /// </summary>
    public static string[] Description;
    /// <summary>
    /// Sent unescaped as the relevanceLanguage parameter of Search. When it is null, concatenation
    /// treats it as an empty string, so the parameter is sent with no value.
    /// </summary>
    public static string SetFilterLanguage;

    /// <summary>
    /// Runs one YouTube Data API search and replaces the static result arrays. Returns "Ok" after
    /// parsing, or "Error" when the request throws a WebException. In the error case the arrays
    /// from the previous search stay untouched, because they are cleared only after a successful
    /// download. maxresults, OrderBy and APIKey are inserted as given, while searchTerm is
    /// percent-escaped.
    /// </summary>
    public static string Search(string searchTerm, int maxresults, string APIKey, string OrderBy)
    {
        string[] splitstring = null;
        string downloadstring = string.Empty;

        // Process-wide setting: the callback accepts a server certificate only when
        // SslPolicyErrors is None. It applies to every later request that goes through
        // ServicePointManager in this process, not only to this WebClient.
        ServicePointManager.ServerCertificateValidationCallback = delegate(System.Object sender, X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors ssl) { return ssl == System.Net.Security.SslPolicyErrors.None; };
        WebClient web = new WebClient();

        try
        {
            // UTF-8 decoding keeps non-ASCII characters in titles and descriptions intact in
            // downloadstring.
            web.Encoding = System.Text.Encoding.UTF8;
            // The query restricts results to type video with videoSyndicated=true; maxResults,
            // order and key come straight from the arguments.
            downloadstring = web.DownloadString("https://www.googleapis.com/youtube/v3/search?part=snippet&q=" + Uri.EscapeDataString(searchTerm) + "&type=video&videoSyndicated=true&maxResults=" + maxresults.ToString() + "&order=" + OrderBy + "&relevanceLanguage=" + SetFilterLanguage + "&key=" + APIKey);
        }
        catch (System.Net.WebException wex)
        {
            Debug.Log("Bad Request, please check your internet connection and API Key!");
            return "Error";
        }
        
        // The chained assignment clears all four arrays, so each Array.Resize below starts from
        // null, which it treats as an empty array.
        Titles = IDs = THLinks = Description = null;
        // Splitting the JSON on double quotes puts each key and string value in its own element.
        // For "title": "Cats", the pieces are title, ': ', Cats and the text after the value, so a
        // key at index i has its value at i + 2 and the following punctuation at i + 3.
        splitstring = downloadstring.Split('"');
        // i tracks the index of s inside splitstring for the look-ahead lookups. t, d, v and r are
        // the next free slots in Titles, Description, IDs and THLinks.
        int i = 0;
        int t = 0;
        int v = 0;
        int r = 0;
        int d = 0;

        foreach (string s in splitstring)
        {
            if (s == "title")
            {
                Array.Resize<string>(ref Titles, t + 1);
                // A value that contains escaped quotes is itself split into several pieces, so the
                // first following piece that contains a comma marks the end of the value, and the
                // pieces before it are joined. Example: the title Say \"hi\" now splits into Say
                // \, hi\ and ' now', followed by the comma piece at i + 5, so the third branch
                // joins them into Say \hi\ now with the quotes dropped. Up to six pieces are
                // joined; past that no branch matches and the slot stays null.
                if (splitstring[i + 3].Contains(","))
                {
                    Titles[t] = splitstring[i + 2];
                }
                else if (splitstring[i + 4].Contains(","))
                {
                    Titles[t] = splitstring[i + 2] + splitstring[i + 3];
                }
                else if (splitstring[i + 5].Contains(","))
                {
                    Titles[t] = splitstring[i + 2] + splitstring[i + 3] + splitstring[i + 4];
                }
                else if (splitstring[i + 6].Contains(","))
                {
                    Titles[t] = splitstring[i + 2] + splitstring[i + 3] + splitstring[i + 4] + splitstring[i + 5];
                }
                else if (splitstring[i + 7].Contains(","))
                {
                    Titles[t] = splitstring[i + 2] + splitstring[i + 3] + splitstring[i + 4] + splitstring[i + 5] + splitstring[i + 6];
                }
                else if (splitstring[i + 8].Contains(","))
                {
                    Titles[t] = splitstring[i + 2] + splitstring[i + 3] + splitstring[i + 4] + splitstring[i + 5] + splitstring[i + 6] + splitstring[i + 7];
                }
                // The counter advances even when no branch matched, so a null entry is left in
                // place and later titles are not shifted down.
                t++;

            }
            // Same look-ahead rebuilding as for titles, writing into Description. Only an element
            // exactly equal to description counts, not a longer key that merely contains it.
            if (s == "description")
            {
                Array.Resize<string>(ref Description, d + 1);
                if (splitstring[i + 3].Contains(","))
                {
                    Description[d] = splitstring[i + 2];
                }
                else if (splitstring[i + 4].Contains(","))
                {
                    Description[d] = splitstring[i + 2] + splitstring[i + 3];
                }
                else if (splitstring[i + 5].Contains(","))
                {
                    Description[d] = splitstring[i + 2] + splitstring[i + 3] + splitstring[i + 4];
                }
                else if (splitstring[i + 6].Contains(","))
                {
                    Description[d] = splitstring[i + 2] + splitstring[i + 3] + splitstring[i + 4] + splitstring[i + 5];
                }
                else if (splitstring[i + 7].Contains(","))
                {
                    Description[d] = splitstring[i + 2] + splitstring[i + 3] + splitstring[i + 4] + splitstring[i + 5] + splitstring[i + 6];
                }
                else if (splitstring[i + 8].Contains(","))
                {
                    Description[d] = splitstring[i + 2] + splitstring[i + 3] + splitstring[i + 4] + splitstring[i + 5] + splitstring[i + 6] + splitstring[i + 7];
                }
                d++;
            }
            // The id is taken as the single piece two positions after the key, with no multi-piece
            // joining.
            if (s == "videoId")
            {
                Array.Resize<string>(ref IDs, v + 1);
                IDs[v] = splitstring[i + 2];
                v++;
            }
            // Thumbnail URLs are values, not keys, so they are matched by their content. The whole
            // piece is stored, and the two excluded file names keep those thumbnail variants out
            // of the list.
            if (s.Contains("https://i.ytimg.com/") && !s.Contains("mqdefault.jpg") && !s.Contains("hqdefault.jpg"))
            {
                Array.Resize<string>(ref THLinks, r + 1);
                THLinks[r] = splitstring[i];
                r++;
            }

            // i must advance on every element, matched or not, so that splitstring[i] keeps
            // pointing at s for the look-ahead indexes.
            i++;
        }
        return "Ok";
    }

    /// <summary>
    /// Downloads every link in THLinks and returns one texture per link, in the same order. The
    /// guard tests Titles, which Search fills in the same pass as THLinks, and the array size is
    /// taken from THLinks.Length. Returns null when no search results exist.
    /// </summary>
    public static Texture2D[] GetAllThumbs()
    {
        Texture2D[] returnTextures = null;

        if (Titles == null || Titles.Length == 0)
        {
            Debug.LogError("ThumbLinks List is empty, you probably didnt searched for videos before using GetAllThumbs, use GetSingleThumb if you want to get an Thumbnail from an id manually");
            return null;
        }
        else
        {
            Array.Resize<Texture2D>(ref returnTextures, THLinks.Length);
        }
        int i = 0;
        byte[] getImage = null;
        foreach (string s in THLinks)
        {
            // Each texture starts as a 120 by 90 placeholder, and LoadImage later replaces its
            // size and pixels with the downloaded image.
            returnTextures[i] = new Texture2D(120, 90);
            ServicePointManager.ServerCertificateValidationCallback = delegate(System.Object sender, X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors ssl) { return ssl == System.Net.Security.SslPolicyErrors.None; };
            WebClient web = new WebClient();
            try
            {
                // A WebException is swallowed here. getImage then keeps the bytes from the
                // previous iteration, or null for the first link, and LoadImage receives those
                // bytes.
                getImage = web.DownloadData(THLinks[i]);
            }
            catch (System.Net.WebException wex)
            {

            }
            // Unity's LoadImage decodes PNG or JPG bytes into the texture, resizing it to the
            // image's dimensions.
            returnTextures[i].LoadImage(getImage);
            i++;
        }

        return returnTextures;
    }

    /// <summary>
    /// Downloads one image from any URL, such as an entry of THLinks, and returns it as a texture.
    /// Returns null when the download throws a WebException. The 120 by 90 size is only the
    /// starting size, before LoadImage replaces it.
    /// </summary>
    public static Texture2D GetSingleThumb(string ThumbLink)
    {
        Texture2D returnTexture = new Texture2D(120, 90);
        ServicePointManager.ServerCertificateValidationCallback = delegate(System.Object sender, X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors ssl) { return ssl == System.Net.Security.SslPolicyErrors.None; };
        WebClient web = new WebClient();
        byte[] getImage;
        try
        {
            getImage = web.DownloadData(ThumbLink);
        }
        catch (System.Net.WebException wex)
        {
            Debug.Log("Bad Request, please check your internet connection and API Key!");
            return null;
        }
        returnTexture.LoadImage(getImage);
        return returnTexture;
    }

    /// <summary>
    /// Reads the video's watch page for a direct stream URL. The page is split on commas, and the
    /// last piece that contains http, expire, signature, url_encoded and videoplayback but not
    /// manifest is kept; the URL is then cut out of it. Returns an empty string when no piece
    /// matches, and "Error" when the page request throws a WebException.
    /// </summary>
    public static string GetHighestQuality(string id)
    {
        string[] splitstring = null;
        string downloadstring = string.Empty;
        string result = string.Empty;
        ServicePointManager.ServerCertificateValidationCallback = delegate(System.Object sender, X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors ssl) { return ssl == System.Net.Security.SslPolicyErrors.None; };
        WebClient web = new WebClient();
        try
        {
            downloadstring = web.DownloadString("https://www.youtube.com/watch?v=" + id);
        }
        catch (System.Net.WebException wex)
        {
            Debug.Log("Bad Request, please check your internet connection and API Key!");
            return "Error";
        }
        // An empty array turns the second loop into a no-op when no piece matches, which gives the
        // empty-string result.
        splitstring = new string[0];
         
        foreach (string s in downloadstring.Split(','))
        {
            if (s.Contains("http") && s.Contains("expire") && s.Contains("signature") && s.Contains("url_encoded") && s.Contains("videoplayback") && !s.Contains("manifest"))
            {
                // Each match overwrites the previous one, so only the last qualifying comma piece
                // is used.
                splitstring = s.Split(new string[] { "url=" }, StringSplitOptions.None);
            }
        }
        foreach (string ss in splitstring)
        {
            if (ss.Contains("http"))
            {
                string escape = WWW.UnEscapeURL(ss);
                splitstring = escape.Split(new string[] { "\\" }, StringSplitOptions.None);
                result = splitstring[0];
                splitstring = null;
            }
        }
        return result;
    }

    /// <summary>
    /// Same page reading as GetHighestQuality, except that the qualifying comma piece must contain
    /// medium instead of url_encoded. The other markers, the last-match rule and the "Error" and
    /// empty-string results are identical.
    /// </summary>
    public static string GetMediumQuality(string id)
    {
        string[] splitstring = null;
        string downloadstring = string.Empty;
        string result = string.Empty;
        ServicePointManager.ServerCertificateValidationCallback = delegate(System.Object sender, X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors ssl) { return ssl == System.Net.Security.SslPolicyErrors.None; };
        WebClient web = new WebClient();
        try
        {
            downloadstring = web.DownloadString("https://www.youtube.com/watch?v=" + id);
        }
        catch (System.Net.WebException wex)
        {
            Debug.Log("Bad Request, please check your internet connection and API Key!");
            return "Error";
        }
        splitstring = new string[0];
        foreach (string s in downloadstring.Split(','))
        {
            if (s.Contains("http") && s.Contains("expire") && s.Contains("signature") && s.Contains("medium") && s.Contains("videoplayback") && !s.Contains("manifest"))
            {
                splitstring = s.Split(new string[] { "url=" }, StringSplitOptions.None);
            }
        }
        foreach (string ss in splitstring)
        {
            if (ss.Contains("http"))
            {
                string escape = WWW.UnEscapeURL(ss);
                splitstring = escape.Split(new string[] { "\\" }, StringSplitOptions.None);
                result = splitstring[0];
                splitstring = null;
            }
        }

        return result;
    }

    /// <summary>
    /// Fetches contentDetails for one video from the Data API and turns its ISO 8601 duration into
    /// HH:MM:SS. Example: PT1H2M5S becomes 1H2M5S, which gives hours 1, minutes 2 and seconds 5;
    /// after padding the result is 01:02:05, and PT4M13S gives 00:04:13. Returns "Error" when the
    /// request fails or no duration value is found.
    /// </summary>
    public static string GetDuration(string id, string ApiKey)
    {
        string[] splitstring = null;
        string downloadstring = string.Empty;

        string hours = string.Empty;
        // Minutes and seconds default to 0, so a duration without an M or S part still pads to 00.
        // Hours defaults to empty, which selects the formats without an hour field.
        string minutes = "0";
        string seconds = "0";
        string resultduration = string.Empty;

        int i = 0;

        ServicePointManager.ServerCertificateValidationCallback = delegate(System.Object sender, X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors ssl) { return ssl == System.Net.Security.SslPolicyErrors.None; };
        WebClient web = new WebClient();

        string json = string.Empty;
        try
        {
            json = web.DownloadString("https://www.googleapis.com/youtube/v3/videos?id=" + id + "&part=contentDetails&key=" + ApiKey);
        }
        catch (System.Net.WebException wex)
        {
            Debug.Log("Bad Request, please check your internet connection and API Key!");
            return "Error";
        }
        // As in Search, splitting on quotes places the value two positions after its key.
        splitstring = json.Split('"');

        foreach (string s in splitstring)
        {
            // Any piece that contains duration matches, and the last match wins. Stripping PT
            // leaves only the H, M and S groups.
            if (s.Contains("duration"))
            {
                resultduration = splitstring[i + 2].Replace("PT", string.Empty);
            }
            i++;
        }

        if (resultduration == string.Empty)
        {
            return "Error";
        }

        // Units are peeled off the front in order: hours, then minutes, then seconds. The text
        // before the letter is the number, and removing the number plus its letter leaves the
        // remaining groups. With 1H2M5S, hours is 1 and 2M5S remains; then minutes is 2 and 5S
        // remains.
        if (resultduration.Contains("H"))
        {
            splitstring = resultduration.Split(new string[] { "H" }, StringSplitOptions.None);
            hours = splitstring[0];
            resultduration = resultduration.Replace(hours + "H", string.Empty);
        }

        if (resultduration.Contains("M"))
        {
            splitstring = resultduration.Split(new string[] { "M" }, StringSplitOptions.None);
            minutes = splitstring[0];
            resultduration = resultduration.Replace(minutes + "M", string.Empty);
        }

        if (resultduration.Contains("S"))
        {
            splitstring = resultduration.Split(new string[] { "S" }, StringSplitOptions.None);
            seconds = splitstring[0];
            resultduration = resultduration.Replace(seconds + "S", string.Empty);
        }


        int test;

        // Single-digit values get a leading zero, while an empty hours string fails to parse and
        // stays empty. Example: 45 seconds with no M group leaves minutes at 0, which is padded to
        // 00.
        if (int.TryParse(hours, out test) && test < 10)
        {
            hours = "0" + hours;
        }
        if (int.TryParse(minutes, out test) && test < 10)
        {
            minutes = "0" + minutes;
        }
        if (int.TryParse(seconds, out test) && test < 10)
        {
            seconds = "0" + seconds;
        }

        // Without hours, the second branch supplies a 00 hour field, so PT45S gives 00:00:45.
        if (hours == string.Empty && minutes == string.Empty)
        {
            resultduration = "00:00:" + seconds;
        }
        else if (hours == string.Empty)
        {
            resultduration = "00:" + minutes + ":" + seconds;
        }
        else
        {
            resultduration = hours + ":" + minutes + ":" + seconds;
        }

        return resultduration;
    }

    /// <summary>
    /// Reads the watch page for the caption track in the language given by iso639, downloads that
    /// track's XML transcript, converts each cue into an SRT block and writes the lines to path.
    /// Writes nothing when the page has no lang% marker, when the page request throws a
    /// WebException, or when the transcript step throws.
    /// </summary>
    public static void SaveSRT(string VideoID, string path, string iso639)
    {
        string VideoURL = "https://www.youtube.com/watch?v=" + VideoID;
        string api = string.Empty;
        string[] sentences = null;
        string[] lines = null;
        string[] starttimes = null;
        string[] endtimes = null;
        string[] splitstring = null;
        string[] captionurls = null;
        string[] SRTNumbers = null;
        string websource = string.Empty;
        string downloadstring = string.Empty;

        ServicePointManager.ServerCertificateValidationCallback = delegate(System.Object sender, X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors ssl) { return ssl == System.Net.Security.SslPolicyErrors.None; };
        WebClient web = new WebClient();
        try
        {
            websource = web.DownloadString(VideoURL);
        }
        catch (System.Net.WebException wex)
        {
            Debug.Log("Bad Request, please check your internet connection and API Key!");
            return;
        }

        // The lang% marker is the test for caption data on the page; without it the method writes
        // nothing.
        if (websource.Contains("lang%") == true)
        {
            // Narrows the page in four steps. First comes the last comma piece that mentions
            // lang%3D plus the code (%3D is the percent-encoded equals sign), then the last quoted
            // piece within it that mentions the same. Next is the last piece after an equals sign
            // that starts with http, and finally the last piece before a backslash that starts
            // with http. That final piece is unescaped into the caption URL.
            sentences = websource.Split(',');
            foreach (string s in sentences)
            {
                if (s.Contains("lang%3D" + iso639) == true)
                {
                    websource = s;
                }
            }
            captionurls = websource.Split('"');
            foreach (string cap in captionurls)
            {
                if (cap.Contains("lang%3D" + iso639) == true)
                {
                    api = cap;
                }
            }
            captionurls = api.Split('=');
            foreach (string app in captionurls)
            {
                if (app.StartsWith("http"))
                {
                    api = app;
                }
            }
            captionurls = api.Split(new string[] { "\\" }, StringSplitOptions.None);
            foreach (string urladdress in captionurls)
            {
                if (urladdress.StartsWith("http"))
                {
                    api = urladdress;
                    api = WWW.UnEscapeURL(api);
                }
            }

            ServicePointManager.ServerCertificateValidationCallback = delegate(System.Object sender, X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors ssl) { return ssl == System.Net.Security.SslPolicyErrors.None; };
            websource = string.Empty;
            try
            {
                // Stripping </transcript> and every <text start= prefix leaves each cue as "start"
                // dur="length">text</text>, and only the part after the <transcript> opening tag
                // is kept. The broad catch also covers a response without that tag, where
                // captionurls[1] would be out of range.
                websource = web.DownloadString(api);
                websource = websource.Replace("</transcript>", string.Empty);
                websource = websource.Replace("<text start=", string.Empty);
                captionurls = websource.Split(new string[] { "<transcript>" }, StringSplitOptions.None);
                websource = captionurls[1];
            }
            catch (System.Exception wex)
            {
                Debug.Log("Bad Request, please check your internet connection and API Key!");
                return;
            }

            // Splitting on </text> leaves one trailing piece after the last cue, which the resize
            // drops. The three per-cue arrays then get one slot per cue.
            lines = websource.Split(new string[] { "</text>" }, StringSplitOptions.None);
            Array.Resize(ref lines, lines.Length - 1);
            Array.Resize(ref starttimes, lines.Length);
            Array.Resize(ref endtimes, lines.Length);
            Array.Resize(ref SRTNumbers, lines.Length);
            splitstring = null;
            int i = 0;

            // First pass: start times. Splitting a cue on quotes gives a leading piece, the start
            // value, ' dur=', the length value and the text, so index 1 holds the start. A value
            // that fails to parse leaves time at 0, which formats as 00:00:00,000.
            foreach (string line in lines)
            {
                double h = 0;
                double m = 0;
                double s = 0;
                string sh = string.Empty;
                string sm = string.Empty;
                string ss = string.Empty;
                string sms = string.Empty;
                double time = 0;
                SRTNumbers[i] = (i + 1).ToString();
                splitstring = line.Split('"');
                double.TryParse(splitstring[1], NumberStyles.Float, CultureInfo.InvariantCulture, out time);
                
                // Hours, minutes and whole seconds come from flooring and subtracting the larger
                // units, and each field is zero-padded to two digits; the seconds field ends with
                // the SRT comma. Example: 3725.5 gives h 1, m 62 - 60 = 2 and s 3725 - 3600 - 120
                // = 5, which makes 01:02:05 before the milliseconds.
                if (time >= 3600)
                {
                    h = Math.Floor(time / 60 / 60);
                    if (h < 10)
                    {
                        sh = "0" + h.ToString() + ":";
                    }
                    else
                    {
                        sh = h.ToString() + ":";
                    }
                }
                else
                {
                    sh = "00:";
                }

                if (time >= 60)
                {
                    m = Math.Floor(time / 60);
                    if (h > 0)
                    {
                        m = m - (h * 60);
                    }

                    if (m > 9)
                    {
                        sm = m.ToString() + ":";
                    }
                    else
                    {
                        sm = "0" + m.ToString() + ":";
                    }
                }
                else
                {
                    sm = "00:";
                }

                if (time > 0)
                {
                    s = Math.Floor(time);
                    
                    if (h > 0)
                    {
                        s = s - (h * 60 * 60);
                    }

                    if (m > 0)
                    {
                        s = s - (m * 60);
                    }
                    
                    if (s > 9)
                    {
                        ss = s.ToString() + ",";
                    }
                    else
                    {
                        ss = "0" + s.ToString() + ",";
                    }
                }
                else
                {
                    ss = "00,";
                }

                string[] tstr = null;
                // Milliseconds come from the invariant-culture text of the number rather than from
                // arithmetic. The fractional digits are right-padded to three, so 3725.5 yields
                // 500 and 12.25 yields 250, while a whole number yields 000. The full example
                // value is therefore 01:02:05,500.
                if (time.ToString(CultureInfo.InvariantCulture).Contains(".") == true)
                {
                    tstr = time.ToString(CultureInfo.InvariantCulture).Split('.');
                    if (tstr[1].Length == 3)
                    {
                        sms = tstr[1];
                    }
                    if (tstr[1].Length == 2)
                    {
                        sms = tstr[1] + "0";
                    }
                    if (tstr[1].Length == 1)
                    {
                        sms = tstr[1] + "00";
                    }
                }
                else
                {
                    sms = "000";
                }
                starttimes[i] = sh + sm + ss + sms;
                i++;
            }

            i = 0;

            // Second pass: end times. Each end time is the start plus the dur value at index 3,
            // rounded to three decimals to match the millisecond field. Example: start 12.5 plus
            // dur 3.2 gives 15.7, formatted as 00:00:15,700. The field formatting repeats the
            // start-time logic.
            foreach (string line in lines)
            {
                double h = 0;
                double m = 0;
                double s = 0;
                string sh = string.Empty;
                string sm = string.Empty;
                string ss = string.Empty;
                string sms = string.Empty;
                double time = 0;
                double dur = 0;
                double endtime = 0;
                SRTNumbers[i] = (i + 1).ToString();
                splitstring = line.Split('"');
                double.TryParse(splitstring[1], NumberStyles.Float, CultureInfo.InvariantCulture, out time);
                double.TryParse(splitstring[3], NumberStyles.Float, CultureInfo.InvariantCulture, out dur);
                endtime = Math.Round(time + dur, 3);

                if (endtime >= 3600)
                {
                    h = Math.Floor(endtime / 60 / 60);
                    if (h < 10)
                    {
                        sh = "0" + h.ToString() + ":";
                    }
                    else
                    {
                        sh = h.ToString() + ":";
                    }
                }
                else
                {
                    sh = "00:";
                }

                if (endtime >= 60)
                {
                    m = Math.Floor(endtime / 60);
                    if (h > 0)
                    {
                        m = m - (h * 60);
                    }

                    if (m > 9)
                    {
                        sm = m.ToString() + ":";
                    }
                    else
                    {
                        sm = "0" + m.ToString() + ":";
                    }
                }
                else
                {
                    sm = "00:";
                }

                if (endtime > 0)
                {
                    //Subtract in hours minutes with the amount of seconds in the Hours and Minutes
                    s = Math.Floor(endtime);
                    
                    if (h > 0)
                    {
                        s = s - (h * 60 * 60);
                    }

                    if (m > 0)
                    {
                        s = s - (m * 60);
                    }
                    
                    if (s > 9)
                    {
                        ss = s.ToString() + ",";
                    }
                    else
                    {
                        ss = "0" + s.ToString() + ",";
                    }
                }
                else
                {
                    ss = "00,";
                }

                string[] tstr = null;
                if (endtime.ToString(CultureInfo.InvariantCulture).Contains(".") == true)
                {
                    tstr = endtime.ToString(CultureInfo.InvariantCulture).Split('.');
                    if (tstr[1].Length == 3)
                    {
                        sms = tstr[1];
                    }
                    if (tstr[1].Length == 2)
                    {
                        sms = tstr[1] + "0";
                    }
                    if (tstr[1].Length == 1)
                    {
                        sms = tstr[1] + "00";
                    }
                }
                else
                {
                    sms = "000";
                }
                endtimes[i] = sh + sm + ss + sms;
                i++;
            }
            // sentences still holds the page's comma pieces from the caption search. The resize
            // gives it one slot per cue, and every slot is overwritten below.
            Array.Resize(ref sentences, endtimes.Length);
            i = 0;
            foreach (string line in lines)
            {
                splitstring = lines[i].Split('"');
                // The cue text is the last quoted piece. Its leading > from the end of the text
                // tag is removed, along with any other > in the text.
                sentences[i] = splitstring[splitstring.Length - 1];
                sentences[i] = sentences[i].Replace(">", string.Empty);
                // The transcript text arrives double-escaped. The escaped <i> and </i> markers are
                // removed, and the escaped apostrophe and quote entities become plain characters.
                sentences[i] = sentences[i].Replace("&amp;lt;i&amp;gt;", string.Empty);
                sentences[i] = sentences[i].Replace("&amp;lt;/i&amp;gt;", string.Empty);
                sentences[i] = sentences[i].Replace("&amp;#39;", "'");
                sentences[i] = sentences[i].Replace("&amp;quot;", "\"");
                // Three fixed character sequences are replaced by ü, ä and ö; no other character
                // replacement is made.
                sentences[i] = sentences[i].Replace("ÃƒÂ¼", "ü");
                sentences[i] = sentences[i].Replace("ÃƒÂ¤", "ä");
                sentences[i] = sentences[i].Replace("ÃƒÂ¶", "ö");
                i++;
            }

            i = 0;
            string result = string.Empty;
            string[] savearray = null;
            int t = 0;

            // Each cue adds four lines in SRT order: its 1-based number, the start --> end line,
            // the text and a blank separator. savearray grows by one slot per line, so n cues
            // produce 4n lines. For the example cue the block is 1, 00:00:12,500 --> 00:00:15,700,
            // Hello and an empty line.
            foreach (string se in SRTNumbers)
            {
                Array.Resize(ref savearray, t + 1);
                savearray[t] = SRTNumbers[i];
                t++;

                // The template's placeholders are replaced by the formatted start and end times at
                // the same index.
                result = "changestart --> changeend";
                result = result.Replace("changestart", starttimes[i]);
                result = result.Replace("changeend", endtimes[i]);

                Array.Resize(ref savearray, savearray.Length + 1);
                savearray[t] = result;
                t++;

                Array.Resize(ref savearray, savearray.Length + 1);
                savearray[t] = sentences[i];
                t++;

                Array.Resize(ref savearray, savearray.Length + 1);
                savearray[t] = string.Empty;
                t++;
  
                i++;
                
            }
            
            // WriteAllLines creates or overwrites the file at path and ends each line with the
            // platform newline.
            File.WriteAllLines(path, savearray);
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Same page reading, caption URL extraction and cue formatting as SaveSRT, but the SRT text is
    /// returned instead of written. Returns "Error" when the page request or the transcript step
    /// fails, and "NoCaptionFound!" when the page has no lang% marker.
    /// </summary>
    public static string SRTAsString(string VideoID, string iso639)
    {
        string VideoURL = "https://www.youtube.com/watch?v=" + VideoID;
        string api = string.Empty;
        string[] sentences = null;
        string[] lines = null;
        string[] starttimes = null;
        string[] endtimes = null;
        string[] splitstring = null;
        string[] captionurls = null;
        string[] SRTNumbers = null;
        string websource = string.Empty;
        string downloadstring = string.Empty;

        ServicePointManager.ServerCertificateValidationCallback = delegate(System.Object sender, X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors ssl) { return ssl == System.Net.Security.SslPolicyErrors.None; };
        WebClient web = new WebClient();
        try
        {
            websource = web.DownloadString(VideoURL);
        }
        catch (System.Net.WebException wex)
        {
            Debug.Log("Bad Request, please check your internet connection and API Key!");
            return "Error";
        }

        // The lang% test and the four narrowing steps match SaveSRT exactly, including the
        // last-match rule at each step.
        if (websource.Contains("lang%") == true)
        {
            sentences = websource.Split(',');
            foreach (string s in sentences)
            {
                if (s.Contains("lang%3D" + iso639) == true)
                {
                    websource = s;
                }
            }
            captionurls = websource.Split('"');
            foreach (string cap in captionurls)
            {
                if (cap.Contains("lang%3D" + iso639) == true)
                {
                    api = cap;
                }
            }
            captionurls = api.Split('=');
            foreach (string app in captionurls)
            {
                if (app.StartsWith("http"))
                {
                    api = app;
                }
            }
            captionurls = api.Split(new string[] { "\\" }, StringSplitOptions.None);
            foreach (string urladdress in captionurls)
            {
                if (urladdress.StartsWith("http"))
                {
                    api = urladdress;
                    api = WWW.UnEscapeURL(api);
                }
            }

            ServicePointManager.ServerCertificateValidationCallback = delegate(System.Object sender, X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors ssl) { return ssl == System.Net.Security.SslPolicyErrors.None; };
            websource = string.Empty;
            try
            {
                // Any exception in this block, including a transcript without a <transcript> tag,
                // makes the method return "Error".
                websource = web.DownloadString(api);
                websource = websource.Replace("</transcript>", string.Empty);
                websource = websource.Replace("<text start=", string.Empty);
                captionurls = websource.Split(new string[] { "<transcript>" }, StringSplitOptions.None);
                websource = captionurls[1];
            }
            catch (System.Exception wex)
            {
                Debug.Log("Bad Request, please check your internet connection and API Key!");
                return "Error";
            }

            lines = websource.Split(new string[] { "</text>" }, StringSplitOptions.None);
            Array.Resize(ref lines, lines.Length - 1);
            Array.Resize(ref starttimes, lines.Length);
            Array.Resize(ref endtimes, lines.Length);
            Array.Resize(ref SRTNumbers, lines.Length);
            splitstring = null;
            int i = 0;

            foreach (string line in lines)
            {
                double h = 0;
                double m = 0;
                double s = 0;
                string sh = string.Empty;
                string sm = string.Empty;
                string ss = string.Empty;
                string sms = string.Empty;
                double time = 0;
                SRTNumbers[i] = (i + 1).ToString();
                splitstring = line.Split('"');
                double.TryParse(splitstring[1], NumberStyles.Float, CultureInfo.InvariantCulture, out time);
                
                if (time >= 3600)
                {
                    h = Math.Floor(time / 60 / 60);
                    if (h < 10)
                    {
                        sh = "0" + h.ToString() + ":";
                    }
                    else
                    {
                        sh = h.ToString() + ":";
                    }
                }
                else
                {
                    sh = "00:";
                }

                if (time >= 60)
                {
                    m = Math.Floor(time / 60);
                    if (h > 0)
                    {
                        m = m - (h * 60);
                    }

                    if (m > 9)
                    {
                        sm = m.ToString() + ":";
                    }
                    else
                    {
                        sm = "0" + m.ToString() + ":";
                    }
                }
                else
                {
                    sm = "00:";
                }

                if (time > 0)
                {
                    s = Math.Floor(time);
                    
                    if (h > 0)
                    {
                        s = s - (h * 60 * 60);
                    }

                    if (m > 0)
                    {
                        s = s - (m * 60);
                    }
                    
                    if (s > 9)
                    {
                        ss = s.ToString() + ",";
                    }
                    else
                    {
                        ss = "0" + s.ToString() + ",";
                    }
                }
                else
                {
                    ss = "00,";
                }

                string[] tstr = null;
                if (time.ToString(CultureInfo.InvariantCulture).Contains(".") == true)
                {
                    tstr = time.ToString(CultureInfo.InvariantCulture).Split('.');
                    if (tstr[1].Length == 3)
                    {
                        sms = tstr[1];
                    }
                    if (tstr[1].Length == 2)
                    {
                        sms = tstr[1] + "0";
                    }
                    if (tstr[1].Length == 1)
                    {
                        sms = tstr[1] + "00";
                    }
                }
                else
                {
                    sms = "000";
                }
                starttimes[i] = sh + sm + ss + sms;
                i++;
            }

            i = 0;

            foreach (string line in lines)
            {
                double h = 0;
                double m = 0;
                double s = 0;
                string sh = string.Empty;
                string sm = string.Empty;
                string ss = string.Empty;
                string sms = string.Empty;
                double time = 0;
                double dur = 0;
                double endtime = 0;
                SRTNumbers[i] = (i + 1).ToString();
                splitstring = line.Split('"');
                double.TryParse(splitstring[1], NumberStyles.Float, CultureInfo.InvariantCulture, out time);
                double.TryParse(splitstring[3], NumberStyles.Float, CultureInfo.InvariantCulture, out dur);
                endtime = Math.Round(time + dur, 3);

                if (endtime >= 3600)
                {
                    h = Math.Floor(endtime / 60 / 60);
                    if (h < 10)
                    {
                        sh = "0" + h.ToString() + ":";
                    }
                    else
                    {
                        sh = h.ToString() + ":";
                    }
                }
                else
                {
                    sh = "00:";
                }

                if (endtime >= 60)
                {
                    m = Math.Floor(endtime / 60);
                    if (h > 0)
                    {
                        m = m - (h * 60);
                    }

                    if (m > 9)
                    {
                        sm = m.ToString() + ":";
                    }
                    else
                    {
                        sm = "0" + m.ToString() + ":";
                    }
                }
                else
                {
                    sm = "00:";
                }

                if (endtime > 0)
                {
                    //Subtract in hours minutes with the amount of seconds in the Hours and Minutes
                    s = Math.Floor(endtime);
                    
                    if (h > 0)
                    {
                        s = s - (h * 60 * 60);
                    }

                    if (m > 0)
                    {
                        s = s - (m * 60);
                    }
                    
                    if (s > 9)
                    {
                        ss = s.ToString() + ",";
                    }
                    else
                    {
                        ss = "0" + s.ToString() + ",";
                    }
                }
                else
                {
                    ss = "00,";
                }

                string[] tstr = null;
                if (endtime.ToString(CultureInfo.InvariantCulture).Contains(".") == true)
                {
                    tstr = endtime.ToString(CultureInfo.InvariantCulture).Split('.');
                    if (tstr[1].Length == 3)
                    {
                        sms = tstr[1];
                    }
                    if (tstr[1].Length == 2)
                    {
                        sms = tstr[1] + "0";
                    }
                    if (tstr[1].Length == 1)
                    {
                        sms = tstr[1] + "00";
                    }
                }
                else
                {
                    sms = "000";
                }
                endtimes[i] = sh + sm + ss + sms;
                i++;
            }
            Array.Resize(ref sentences, endtimes.Length);
            i = 0;
            foreach (string line in lines)
            {
                splitstring = lines[i].Split('"');
                sentences[i] = splitstring[splitstring.Length - 1];
                sentences[i] = sentences[i].Replace(">", string.Empty);
                sentences[i] = sentences[i].Replace("&amp;lt;i&amp;gt;", string.Empty);
                sentences[i] = sentences[i].Replace("&amp;lt;/i&amp;gt;", string.Empty);
                sentences[i] = sentences[i].Replace("&amp;#39;", "'");
                sentences[i] = sentences[i].Replace("&amp;quot;", "\"");
                sentences[i] = sentences[i].Replace("ÃƒÂ¼", "ü");
                sentences[i] = sentences[i].Replace("ÃƒÂ¤", "ä");
                sentences[i] = sentences[i].Replace("ÃƒÂ¶", "ö");
                i++;
            }

            i = 0;
            string result = string.Empty;

            string savestring = string.Empty;

            // Blocks are joined with \n line endings regardless of platform. Every block,
            // including the last, ends with a blank line, giving number, time line, text and an
            // empty line.
            foreach (string se in SRTNumbers)
            {
                result = "changestart --> changeend";
                result = result.Replace("changestart", starttimes[i]);
                result = result.Replace("changeend", endtimes[i]);
                savestring = savestring + SRTNumbers[i] + "\n" + result + "\n" + sentences[i] + "\n\n";
                i++;
            }
            return savestring;
        }
        else
            return "NoCaptionFound!";
    }

    /// <summary>
    /// Reads the watch page for its caption language codes. Returns the codes in page order, an
    /// empty array when the page has no lang% marker, or null when the request throws a
    /// WebException.
    /// </summary>
    public static string[] GetSubsLanguages(string VideoID)
    {
        string VideoURL = "https://www.youtube.com/watch?v=" + VideoID;
        string[] captionstring = null;
        string[] captionurls = null;
        string[] caplang = null;
        string websource = string.Empty;
        ServicePointManager.ServerCertificateValidationCallback = delegate(System.Object sender, X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors ssl) { return ssl == System.Net.Security.SslPolicyErrors.None; };
        WebClient web = new WebClient();
        try
        {
            websource = web.DownloadString(VideoURL);
        }
        catch (System.Net.WebException wex)
        {
            Debug.Log("Bad Request, please check your internet connection and API Key!");
            return null;
        }
        
        if (websource.Contains("lang%") == true)
        {
            captionurls = websource.Split('"');
            foreach (string str in captionurls)
            {
                // Picks the last quoted piece that contains both lang% and en, and treats each of
                // its comma pieces as one caption track. If no piece matches, captionstring stays
                // null.
                if (str.Contains("lang%") == true && str.Contains("en") == true)
                {
                    captionstring = str.Split(',');
                }
            }
            int i = 0;
            // Three cuts reduce each comma piece to a code: first the text after the first u=,
            // then the part before the first backslash, then the part after lang%3D. Example: a
            // piece ending in u=...lang%3Dde\... becomes ...lang%3Dde after the first two cuts and
            // de after the third.
            foreach (string caps in captionstring)
            {
                captionurls = caps.Split(new string[] { "u=" }, StringSplitOptions.None);
                Array.Resize(ref caplang, i + 1);
                caplang[i] = captionurls[1];
                i++;
            }
            i = 0;
            foreach (string create in caplang)
            {
                captionurls = null;
                captionurls = caplang[i].Split(new string[] { "\\" }, StringSplitOptions.None);
                caplang[i] = captionurls[0];
                i++;
            }
            i = 0;
            foreach (string create in caplang)
            {
                captionurls = null;
                captionurls = caplang[i].Split(new string[] { "lang%3D" }, StringSplitOptions.None);
                caplang[i] = captionurls[1];
                i++;
            }
            return caplang;
        }
       else
        {
            // Array.Resize on a null reference creates a new zero-length array, so callers get an
            // empty array here rather than null.
            Array.Resize(ref caplang, 0);
            return caplang;
        }
    }
}
