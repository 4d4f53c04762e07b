/*
 * Logs to the console with the local time to the millisecond and the level's name; there is no
 * level 2.
 */
using System;
using MIRIVO.Cross.Logging;

namespace MIRIVO.Cross.Logging
{
    public enum LoggingLevel { Level0, Level1, Level3 = 3 }
}

namespace MIRIVO.Bg.CommonLib
{
    public static class BgLoggingHelper
    {
        public static void Log(string message, LoggingLevel level)
        {
            Console.WriteLine("{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
        }
    }
}
