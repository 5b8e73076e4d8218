using System;
using System.IO;
using System.Text;

namespace IXSALIA.Logging
{
    /// <summary>
    /// Einfaches Protokoll: jede Meldung wird mit Zeitstempel als Zeile
    /// in eine Protokolldatei neben dem Programm geschrieben.
    /// </summary>
    public static class Logger
    {
        private static object lockobj = new object();

        private static string LogFilePath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "IXSALIA.log"); }
        }

        public static void AddToLog(string text)
        {
            WriteLine("INFO ", text);
        }

        public static void AddErrorToLog(string text)
        {
            WriteLine("ERROR", text);
        }

        public static void AddExceptionToLog(Exception ex)
        {
            AddExceptionToLog(ex, true, true);
        }

        /// <summary>
        /// Schreibt eine Exception ins Protokoll.
        /// </summary>
        /// <param name="ex">Die Exception</param>
        /// <param name="withInnerExceptions">Meldungen der inneren Exceptions mit ausgeben</param>
        /// <param name="withStackTrace">Stacktrace mit ausgeben</param>
        public static void AddExceptionToLog(Exception ex, bool withInnerExceptions, bool withStackTrace)
        {
            if (ex == null)
            {
                return;
            }

            string text = ex.GetType().Name + ": " + (withInnerExceptions ? GetFullExceptionMessage(ex) : ex.Message);
            if (withStackTrace && ex.StackTrace != null)
            {
                text += Environment.NewLine + ex.StackTrace;
            }
            WriteLine("ERROR", text);
        }

        /// <summary>
        /// Liefert die Meldung der Exception und die aller inneren Exceptions.
        /// </summary>
        public static string GetFullExceptionMessage(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            for (Exception current = ex; current != null; current = current.InnerException)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" --> ");
                }
                sb.Append(current.Message);
            }
            return sb.ToString();
        }

        private static void WriteLine(string level, string text)
        {
            string line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, text, Environment.NewLine);
            lock (lockobj)
            {
                try
                {
                    File.AppendAllText(LogFilePath, line);
                }
                catch (IOException)
                {
                    // Protokollfehler dürfen das Programm nicht anhalten.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
