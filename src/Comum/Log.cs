/*
 * Writes leveled, timestamped lines to a daily text file in the user profile folder; the
 * identificador constructor argument is not stored.
 */
using System;

namespace SelsaTro.Comum
{
    /// <summary>
    /// Efetua os logs da aplicação SelsaTro.
    /// </summary>
    public class Log
    {
        public Log(string identificador)
        {

        }

        public void Error(string msg)
        {
            EscreverNoLog($"ERROR {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")} {msg}");
        }

        public void Debug(string msg)
        {
            EscreverNoLog($"DEBUG {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")} {msg}");
        }

        public void Warn(string msg)
        {
            EscreverNoLog($"WARN {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")} {msg}");
        }

        public void EscreverNoLog(string msg)
        {
            // The file name carries the current local date, so a new file starts each day.
            var caminho = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "RenomearArquivosAudio" + "-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");

            // Each message opens, appends to and closes the file, and ends with "\n" only.
            System.IO.File.AppendAllText(caminho, msg + "\n");
        }

    }
}
