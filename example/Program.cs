// Does the engine's part of a game that uses the library: it starts the stand-in for YouTube's servers,
// points the library at it, and calls every job for the search term in its arguments.
using System;
using System.IO;
using System.Net;
using UnityEngine;

// Disposing the server at the end of this block also takes its certificate out of the Root store,
// including after the early return.
using (var server = new YouTubeServer(Path.Combine(AppContext.BaseDirectory, "videos.json")))
{
    WebRequest.DefaultWebProxy = new WebProxy(server.Address);

    Console.WriteLine("Search: " + YouTube.Search(string.Join(" ", args), 10, "example-key", "relevance"));
    // Every step below starts from IDs[0], so a search that leaves no IDs ends the run here.
    if (YouTube.IDs == null)
    {
        return;
    }
    for (int i = 0; i < YouTube.IDs.Length; i++)
    {
        Console.WriteLine(YouTube.IDs[i] + "  " + YouTube.Titles[i] + "  " + YouTube.Description[i]);
    }
    foreach (Texture2D thumb in YouTube.GetAllThumbs())
    {
        Console.WriteLine("Thumbnail: " + thumb.width + " x " + thumb.height);
    }

    string id = YouTube.IDs[0];
    // Built in the same shape as the default.jpg links that the search gives back.
    Texture2D single = YouTube.GetSingleThumb("https://i.ytimg.com/vi/" + id + "/default.jpg");
    Console.WriteLine("Single thumbnail of " + id + ": " + single.width + " x " + single.height);
    Console.WriteLine("Highest quality: " + YouTube.GetHighestQuality(id));
    Console.WriteLine("Medium quality: " + YouTube.GetMediumQuality(id));
    Console.WriteLine("Duration: " + YouTube.GetDuration(id, "example-key"));
    string[] languages = YouTube.GetSubsLanguages(id);
    Console.WriteLine("Caption languages: " + string.Join(", ", languages));
    // A video without captions gives an empty list, so languages[0] exists only inside this check.
    if (languages.Length > 0)
    {
        Console.WriteLine("SRT (" + languages[0] + "):\n" + YouTube.SRTAsString(id, languages[0]));
        string path = Path.Combine(Path.GetTempPath(), id + "." + languages[0] + ".srt");
        YouTube.SaveSRT(id, path, languages[0]);
        Console.WriteLine("Saved: " + path);
    }
}
