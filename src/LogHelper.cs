/*
 * Builds logging functions that append timestamped lines to a file on background threads. One
 * static lock is shared by all of them, so their writes never run at the same time.
 */
using System;
using System.IO;
using System.Threading;
using static SelsaTro.FunctionalExtensions;

namespace SelsaTro
{
    public class LogHelper
    {
        private static readonly object LogToFileLock = new object();

        public static Func<string, Thread> GetLogToFileFn(string filePath)
        {
            return (message) =>
            {
                var textToWrite = $"{DateTime.Now} {message}\n";
                // Each message gets its own thread, and the returned thread lets a caller Join it
                // to wait until the line is written.
                var thread = new Thread(() =>
                {
                    lock (LogToFileLock)
                        File.AppendAllText(filePath, textToWrite);
                });
                thread.Start();
                return thread;
            };
        }
    }
}
