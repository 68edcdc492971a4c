/*
 * Checks each public job of YouTube against the server's answers, using entries of the videos.json
 * beside the test binary: two videos that match "unity tutorial" in relevance order, one with
 * English and German captions and one without, plus ids that the data lacks.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using UnityEngine;
using Xunit;

// Each job through the library, against the stand-in for YouTube's servers that the proxy setting points at.
// The library keeps its results in static fields, so its tests stay in this one class, which runs them in turn.
public class YouTubeTests : IDisposable
{
    const string Key = "test-key";
    const string WithCaptions = "Ab3dEf5GhIj";
    const string WithoutCaptions = "Kl7mNo9PqRs";

    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test gets its own server,
    /// port and certificate, and Dispose removes them again.
    /// </summary>
    readonly YouTubeServer server = new YouTubeServer(Path.Combine(AppContext.BaseDirectory, "videos.json"));

    public YouTubeTests()
    {
        // The default proxy is process-wide, so each test sets it anew to the address of its own
        // server.
        WebRequest.DefaultWebProxy = new WebProxy(server.Address);
    }

    public void Dispose()
    {
        server.Dispose();
    }

    [Fact]
    public void SearchKeepsTheMatchingVideosInOrder()
    {
        Assert.Equal("Ok", YouTube.Search("unity tutorial", 2, Key, "relevance"));
        Assert.Equal(new[] { WithCaptions, WithoutCaptions }, YouTube.IDs);
        Assert.Equal(new[] { "Unity Tutorial, Part 1: Getting Started", "Unity Scripting Tutorial" }, YouTube.Titles);
        Assert.Equal(new[] { "Learn the editor basics.", "Write your first C# script." }, YouTube.Description);
        Assert.Equal(new[] { "https://i.ytimg.com/vi/Ab3dEf5GhIj/default.jpg", "https://i.ytimg.com/vi/Kl7mNo9PqRs/default.jpg" }, YouTube.THLinks);

        // The empty key draws the server's 400 answer, which Search reports as "Error". A query
        // that matches nothing is still "Ok", but it leaves Titles null rather than empty.
        Assert.Equal("Error", YouTube.Search("unity tutorial", 2, "", "relevance"));
        Assert.Equal("Ok", YouTube.Search("no such video", 2, Key, "relevance"));
        Assert.Null(YouTube.Titles);
    }

    [Fact]
    public void ThumbnailsLoadAsTextures()
    {
        YouTube.Search("unity tutorial", 2, Key, "relevance");
        Texture2D[] thumbs = YouTube.GetAllThumbs();
        Assert.Equal(2, thumbs.Length);
        // The sizes come from the frame header of the JPEG bytes, which the stub
        // Texture2D.LoadImage reads.
        Assert.All(thumbs, thumb => Assert.Equal((120, 90), (thumb.width, thumb.height)));

        // A thumbnail link in a description makes one link more than there are titles.
        YouTube.Search("blender", 2, Key, "relevance");
        Assert.Equal(2, YouTube.GetAllThumbs().Length);

        // The server answers 404 for an id it lacks, and the test expects null from GetSingleThumb
        // for it.
        Assert.Null(YouTube.GetSingleThumb("https://i.ytimg.com/vi/Zz0unknown0/default.jpg"));
        // With Titles cleared, GetAllThumbs is expected to give null even though the links from
        // the last search remain.
        YouTube.Titles = null;
        Assert.Null(YouTube.GetAllThumbs());
    }

    [Fact]
    public void StreamUrlsOfHighestAndMediumQuality()
    {
        // The pattern follows the server's Stream: the first 8 hex digits of the SHA-1 signature
        // in the host, and the whole 40-digit signature at the end.
        Assert.Matches("^https://r1---sn-[0-9a-f]{8}\\.googlevideo\\.com/videoplayback\\?id=Ab3dEf5GhIj&itag=22&expire=[0-9]+&signature=[0-9a-f]{40}$", YouTube.GetHighestQuality(WithCaptions));
        Assert.Matches("^https://r1---sn-[0-9a-f]{8}\\.googlevideo\\.com/videoplayback\\?id=Ab3dEf5GhIj&itag=18&expire=[0-9]+&signature=[0-9a-f]{40}$", YouTube.GetMediumQuality(WithCaptions));

        Assert.Equal("Error", YouTube.GetHighestQuality("Zz0unknown0"));
        // For this id the test expects an empty string from GetMediumQuality, not "Error".
        Assert.Equal("", YouTube.GetMediumQuality("Lm9nOp1QrSt")); // no medium stream
    }

    [Fact]
    public void DurationAsHoursMinutesAndSeconds()
    {
        // The videos answer gives the duration in ISO 8601, and the result pads hours, minutes and
        // seconds to two digits each, with 00 hours for videos under an hour.
        Assert.Equal("01:02:05", YouTube.GetDuration(WithCaptions, Key));
        Assert.Equal("00:12:30", YouTube.GetDuration(WithoutCaptions, Key));
        Assert.Equal("00:05:00", YouTube.GetDuration("Qr2sTu4VwXy", Key));

        Assert.Equal("Error", YouTube.GetDuration(WithCaptions, ""));
        Assert.Equal("Error", YouTube.GetDuration("Zz0unknown0", Key));
    }

    [Fact]
    public void CaptionLanguagesInOrder()
    {
        Assert.Equal(new[] { "en", "de" }, YouTube.GetSubsLanguages(WithCaptions));
        Assert.Empty(YouTube.GetSubsLanguages(WithoutCaptions));
    }

    [Fact]
    public void CaptionsAsSrtTextAndFile()
    {
        // Each cue runs from start to start plus duration. The quotes and apostrophes in the
        // second cue show that the text comes back free of both layers of escaping the server's
        // Transcript applies.
        const string srt = "1\n00:00:00,500 --> 00:00:02,800\nWelcome to the Unity tutorial.\n\n"
            + "2\n00:00:03,050 --> 00:00:05,050\nIt's \"easy\" to start.\n\n"
            + "3\n00:00:57,000 --> 00:01:00,000\nNow open the Scene view.\n\n"
            + "4\n00:01:01,230 --> 00:01:05,790\nPress Play to run the game.\n\n"
            + "5\n00:59:56,000 --> 01:00:00,000\nThat's all for part 1.\n\n";
        Assert.Equal(srt, YouTube.SRTAsString(WithCaptions, "en"));
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Under de-DE the decimal separator is a comma, so an equal result shows that the cue
        // times are read regardless of the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(srt, YouTube.SRTAsString(WithCaptions, "en"));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        string path = Path.GetTempFileName();
        YouTube.SaveSRT(WithCaptions, path, "en");
        Assert.Equal(srt, File.ReadAllText(path));
        File.Delete(path);

        Assert.Equal("NoCaptionFound!", YouTube.SRTAsString(WithoutCaptions, "en"));
        Assert.Equal("Error", YouTube.SRTAsString(WithCaptions, "fr"));
        // The file was deleted just above, so File.Exists being false shows that SaveSRT writes
        // nothing when the language is unknown.
        YouTube.SaveSRT(WithCaptions, path, "fr");
        Assert.False(File.Exists(path));
    }
}
