/*
 * Appends log entries as text lines to one file per day, inside a folder created at construction.
 * The lock keeps entries written from several threads whole and in the order they were written.
 */
using System;
using System.IO;
using MovieMaker.LogFactory.ITF;

namespace MovieMaker.LogFactory
{
    public enum LogType
    {
        Info,
        INFO = Info,
        Warn,
        Error,
    }

    /// <summary>
    /// Writes one line per entry to a daily file in the log folder, the exception's text after it.
    /// </summary>
    public class FileLog : ILog
    {
        private readonly string _folder;
        private readonly object _lock = new object();

        public FileLog(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        public void Log(LogType type, string message, Exception ex = null)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}";
            if (ex != null)
            {
                line += Environment.NewLine + ex;
            }
            lock (_lock)
            {
                // The file name is the current day as yyyyMMdd, so entries after midnight start a
                // new file; AppendAllText creates that file when it is missing.
                File.AppendAllText(Path.Combine(_folder, $"{DateTime.Now:yyyyMMdd}.log"), line + Environment.NewLine);
            }
        }
    }
}

namespace MovieMaker.LogFactory.ITF
{
    public interface ILog
    {
        void Log(LogType type, string message, Exception ex = null);
    }
}
