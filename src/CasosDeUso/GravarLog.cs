/*
 * Appends a timestamped line to a per-day file under c:\temp on a new thread. It returns that
 * thread so a caller can Join it when the line must be on disk first.
 */
using System;
using System.IO;
using System.Threading;

namespace SelsaTro.CasosDeUso
{
    public class GravarLog
    {
        /// <summary>
        /// Serializes the writer threads so each line is appended whole. Lines land in lock order,
        /// not call order.
        /// </summary>
        private static object LogToFileLock = new object();

        public static Thread LogToFile(string message)
        {
            string filePath = Path.Combine(@"c:\temp", "SelsaTro." + DateTime.Now.ToString("yyyy-MM-dd") + ".log");

            string textToWrite = $"{DateTime.Now} {message}\n";

            Thread gravarEmArquivo = new Thread(
                () =>
                {
                    lock (LogToFileLock)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                        File.AppendAllText(filePath, textToWrite);
                    }
                }
            );
            gravarEmArquivo.Start();
            return gravarEmArquivo;
        }
    }
}
