// Stand-in for the Unity engine: only the members of UnityEngine that src/YouTubeAPI.cs calls,
// so that the library builds and runs without Unity. In a Unity project the engine's own take their place.
using System;
using System.Net;

namespace UnityEngine
{
    public class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public class Texture2D
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Takes the size from the JPEG's frame header (SOF0 to SOF15, which are not DHT, JPG or DAC);
        // data that is no JPEG leaves an 8 x 8 texture, as Unity's question-mark texture does.
        public bool LoadImage(byte[] data)
        {
            // PNG also leaves 8 x 8 here, though Unity's LoadImage decodes PNG as well; no pixels
            // are kept.
            if (data != null && data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 8 < data.Length && data[i] == 0xFF; i += 2 + (data[i + 2] << 8 | data[i + 3]))
                {
                    int marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = data[i + 5] << 8 | data[i + 6];
                        width = data[i + 7] << 8 | data[i + 8];
                        return true;
                    }
                }
            }
            width = 8;
            height = 8;
            return false;
        }
    }

    public class WWW
    {
        public static string UnEscapeURL(string s)
        {
            return WebUtility.UrlDecode(s);
        }
    }
}
