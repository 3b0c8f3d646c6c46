/*
 * Builds logging functions bound to one file. Each call stamps the message with the current time
 * at once, then appends it on a new thread, and a static lock makes writes from every returned
 * function take turns. The started thread is returned, so a caller can Join it.
 */
using System;
using System.IO;
using System.Threading;

namespace SelsaTro
{
    public class LogHelper
    {
        private static Object LogToFileLock = new Object();

        public static Func<string, Thread> GetLogToFileFn(string filePath)
        {
            return message =>
            {
                var textToWrite = string.Format("{0} {1}\n", DateTime.Now, message);
                var thread = new Thread(() =>
                {
                    lock (LogToFileLock)
                    {
                        File.AppendAllText(filePath, textToWrite);
                    }
                });
                thread.Start();
                return thread;
            };
        }
    }
}
