/*
 * Filters messages by a minimum level and formats each one as the logger's name, the time and a
 * level prefix. It then writes the line to the console and passes it to the optional callback.
 */
using System;
using System.Text;

namespace TaldaDor.Common
{
    /// <summary>
    /// Writes leveled lines to the console and hands each line to newLine when it is set.
    /// </summary>
    public class Logger
    {
        public enum Level
        {
            Debug,
            Info,
            Warning,
            Error
        }

        /// <summary>
        /// The shared logger has no callback, so its lines only reach the console.
        /// </summary>
        public static Logger GLOBAL { get; private set; } = new Logger("GLOBAL", null, Level.Debug);

        private readonly string _name;
        private readonly Action<string> _newLine;
        private Level _level;

        public Logger(string name, Action<string> newLine, Level level = Level.Debug)
        {
            _name = name;
            _newLine = newLine;
            _level = level;
        }

        public void SetLevel(Level level)
        {
            _level = level;
        }

        public void Debug(string message)
        {
            // The prefixes are padded to one width so the messages line up.
            log(Level.Debug, "Debug:   " + message);
        }

        public void Info(string message)
        {
            log(Level.Info, "Info:    " + message);
        }

        public void Warning(string message)
        {
            log(Level.Warning, "Warning: " + message);
        }

        public void Error(string message)
        {
            log(Level.Error, "Error:   " + message);
        }

        public void Error(string message, Exception ex)
        {
            var exLog = new StringBuilder(message);
            for (var e = ex; e != null; e = e.InnerException)
            {
                // Each exception in the inner chain is appended as message@stack trace, directly
                // after the given text with no separator.
                exLog.Append(e.Message + "@" + e.StackTrace);
            }
            Error(exLog.ToString());
        }

        private void log(Level level, string message)
        {
            // The comparison follows the enum order, so at Warning the Debug and Info lines are
            // dropped.
            if (level < _level)
                return;
            var line = string.Format("{0,25} | [{1:H:mm:ss.fff}] {2}", _name, DateTime.Now, message);
            Console.WriteLine(line);
            _newLine?.Invoke(line);
        }
    }
}
