/*
 * Small static helpers: a lowercase hex MD5 of a string, which ThumbManager uses to name cached
 * thumbnails, whole-frame counting, the application's folders and opening a URL in the shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MovieMaker.Common.Utls
{
    public static class MD5Utl
    {
        public static string GetMD5String(string text)
        {
            // A null text hashes like the empty string; the same text always gives the same 32 hex
            // characters, so a file keeps one thumbnail name.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty))).ToLowerInvariant();
        }
    }

    public static class FrameUtil
    {
        /// <summary>
        /// Number of whole frames in a duration of seconds.
        /// </summary>
        public static long ConvertToFrame(double duration, double fps)
        {
            // Floor drops a partial frame: 2.51 s at 30 fps is 75.3, giving 75.
            return (long)Math.Floor(duration * fps);
        }
    }

    /// <summary>
    /// The application's folders; the user data folder is under the local application data.
    /// </summary>
    public static class PathUtils
    {
        public static string AppPath => AppContext.BaseDirectory;

        public static string UserDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MovieMaker");

        public static string ThumbCachePath => Path.Combine(UserDataPath, "ThumbCache");

        public static string LogPath => Path.Combine(UserDataPath, "Logs");
    }

    public static class SystemWebBrowserUtil
    {
        public static void Open(string url)
        {
            // UseShellExecute hands the URL to its default handler; without it, .NET tries to run
            // the URL as a program.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
