/*
 * Writes timestamped messages, filtered by a per-instance level threshold, to a daily log file and
 * to the coloured console. Each public level method checks the threshold, adds a fixed-width label
 * and passes the text to log. log appends the line to a file named after the logger inside a
 * folder for the current date, then prints it with the padded logger name. GetLog reads that same
 * file back, and GLOBAL is a shared default instance.
 */
using System;
using System.IO;
using System.Text;

namespace setup
{
    public class Logger
    {
        /// <summary>
        /// Messages pass when the instance threshold is at or below their level, so a Warning
        /// threshold drops Debug and Info messages.
        /// </summary>
        public enum Level
        {
            Debug = 0,
            Info = 1,
            Warning = 2,
            Error = 3
        }

        public static Logger GLOBAL { get; private set; } = new Logger("GLOBAL", Level.Debug);

        public static string LogToPath { get; set; }

        public Logger(string name, Level level = Logger.Level.Debug)
        {
            Name = name;
            LogLevel = level;
        }

        #region member
        private Level LogLevel = Level.Debug;
        private string Name = null;

        public void Debug(string message)
        {
            if (LogLevel <= Level.Debug)
            {
                log("Debug:   " + message, ConsoleColor.Cyan);
            }
        }

        public void Info(string message)
        {
            if (LogLevel <= Level.Info)
            {
                log("Info:    " + message, ConsoleColor.Gray);
            }
        }

        /// <summary>
        /// Highlight uses the Info threshold and label and differs from Info only in printing
        /// green.
        /// </summary>
        public void Highlight(string message)
        {
            if (LogLevel <= Level.Info)
            {
                log("Info:   " + message, ConsoleColor.Green);
            }
        }

        public void Warning(string message)
        {
            if (LogLevel <= Level.Warning)
            {
                log("Warning: " + message, ConsoleColor.Yellow);
            }
        }

        /// <summary>
        /// The only caller is the public overload, which has already applied the same check.
        /// </summary>
        private void Error(string message)
        {
            if (LogLevel <= Level.Error)
            {
                log("Error:   " + message, ConsoleColor.Red);
            }
        }

        public void Error(string message, Exception ex)
        {
            if (LogLevel <= Level.Error)
            {
                var exLog = ExceptionToLog(ex);

                Error(message + exLog);
            }
        }

        /// <summary>
        /// Builds the text recursively as message, "@" and stack trace for each exception down the
        /// inner chain, with no separator between levels; a null exception gives an empty string,
        /// so the message is logged alone.
        /// </summary>
        private static string ExceptionToLog(Exception ex)
        {
            StringBuilder exLog = new StringBuilder();
            if(ex != null)
            {
                exLog.Append(ex.Message + "@");
                exLog.Append(ex.StackTrace);
                if (ex.InnerException != null)
                {
                    exLog.Append(ExceptionToLog(ex.InnerException));
                }
            }
            return exLog.ToString();
        }

        /// <summary>
        /// Held while writing, so file and console output from one instance can't interleave
        /// between threads.
        /// </summary>
        private object threadLocker = new object();

        private void log(string message, ConsoleColor color)
        {
            try
            {
                var s = string.Format("[{0:H:mm:ss.fff}] {1}", DateTime.Now, message);
                // After every 131 characters this inserts a newline and 28 spaces, matching the
                // 25-character name column plus " | ". A 300-character line therefore breaks after
                // characters 131 and 262. Only the console copy is wrapped; the file gets s.
                var s2 = System.Text.RegularExpressions.Regex.Replace(s, ".{131}", "$&" + Environment.NewLine + new string(' ', 28));

                lock (threadLocker)
                {
                    
                    // The root is reassigned on every call, so any value set elsewhere is replaced
                    // before it is used.
                    LogToPath = @"C:\GARVETRO\";

                    if(!string.IsNullOrEmpty(LogToPath))
                    {
                        // create folder with yy-MM-dd -> universally formatting day
                        var path = LogToPath + string.Format(@"{0:yy-MM-dd}\", DateTime.Now);
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }

                        // Opens in append mode, giving one file per logger name per day.
                        using (StreamWriter sw = new StreamWriter(path + Name + ".log", true))
                        {
                            sw.WriteLine(s);
                        }
                    }

                    // Colour and line are set under the same lock so another message can't change
                    // the colour in between.
                    Console.ForegroundColor = color;
                    Console.WriteLine(string.Format("{0,25} | ", Name) + s2);
                }
            }
            catch
            {
                // no failures for logging!
            }
        }

        public string GetLog()
        {
            lock (threadLocker)
            {
                try
                {
                    // Uses the same folder and file layout as log, so it returns only the current
                    // day's entries for this logger name.
                    using (StreamReader sr = new StreamReader(@"C:\GARVETRO\" + string.Format(@"{0:yy-MM-dd}\", DateTime.Now) + Name + ".log", true))
                    {
                        return sr.ReadToEnd();
                    }
                }
                catch
                {
                    // A missing file or any read error yields an empty string.
                    return "";
                }
            }
        }

        internal void SetLevel(Level logLevel)
        {
            this.LogLevel = logLevel;
        }
        #endregion
    }
}
