using System;

namespace LabBench.Interface
{
    /// <summary>
    /// The global log. Entries below Level are dropped, the rest go to the logger set with
    /// SetLogger; until one is set they are dropped too.
    /// </summary>
    public static class Log
    {
        private static ILogger logger;

        public static LogLevel Level { get; set; } = LogLevel.Debug;

        public static void SetLogger(ILogger log) => logger = log;

        public static void Debug(string format, params object[] args) => Add(LogLevel.Debug, format, args);

        public static void Status(string format, params object[] args) => Add(LogLevel.Status, format, args);

        public static void Error(string format, params object[] args) => Add(LogLevel.Error, format, args);

        private static void Add(LogLevel level, string format, object[] args)
        {
            var target = logger;

            if (target == null || level < Level)
                return;

            // A bare message is not a format string: it may hold braces, e.g. an exception message.
            target.Add(DateTime.Now, level, args == null || args.Length == 0 ? format : string.Format(format, args));
        }
    }
}
