using System;
using System.IO;
using System.Reflection;

namespace PairToolLib
{
    /**
     * Writes log lines to the console and to a log file, named after the
     * running program, in the temp folder.
     */
    public static class Logger
    {
        public enum LogLevel
        {
            Debug,
            Error
        }

        static readonly object logLock = new object();
        static StreamWriter logFile;

        /**
         * Opens the log file, appending to what is there.
         */
        public static void Init()
        {
            string name = Assembly.GetEntryAssembly().GetName().Name;
            // WriteLine needs this to have run first, since logFile stays null until then.
            logFile = new StreamWriter(Path.Combine(Path.GetTempPath(), name + ".log"), true);
        }

        /**
         * Writes one line with time and level.
         * @param level Level of the message
         * @param format Format string of the message
         * @param args Values for the format string
         */
        public static void WriteLine(LogLevel level, string format, params object[] args)
        {
            // The message is formatted before the lock is taken, so a bad format string throws
            // without holding it.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}", DateTime.Now, level, string.Format(format, args));
            lock (logLock)
            {
                logFile.WriteLine(line);
                // Flushing every line keeps the file complete up to the last line even if the
                // process ends abruptly.
                logFile.Flush();
                Console.WriteLine(line);
            }
        }
    }
}
